/*
 * Reads a site definition file into grab settings, extraction rules and an ordered list of
 * operation lines, then uses that state to build index page URLs and to check robots rules. The
 * file constructor scans each line once: site lines set general values, plain element lines
 * replace string arrays, .scrub lines add to integer-keyed dictionaries, and .modify, loop and
 * scope lines are appended to m_operations in file order. After the scan, scope ranges are spread
 * onto the operations that follow them, 'end' loop counts are computed, scope values are checked,
 * clear commands are rewritten and the marker lines are dropped. UrlBuilder keeps subpage and
 * date-list state in fields between calls, and CheckRobots caches each host's robots file on disk.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Web;
using System.Globalization;
using System.Collections.Generic;


namespace LorveTro
{
    /// <summary>
    /// Per-site configuration built from one site file. Element rules come in three families that
    /// mirror the file's prefixes: index_* fields for the listing page, plain or detail_* fields
    /// for the show detail page, and subdetail_* fields for a further page. Any field whose line
    /// never appears in the file stays null, so code reading the properties must test for null
    /// before use.
    /// </summary>
    class SiteIni
    {
        #region internal class attributes

        float m_minswversion;
        /// <summary>
        /// Values to put in the subpage slot of the index URL, one per page number starting at page
        /// 1. UrlBuilder fills it on page 1 when a list-type subpage.format is used; the public
        /// setter lets other code replace it.
        /// </summary>
        string[] m_subpagelist;

        /// <summary>
        /// Subpage type, leading text and start value copied out of m_pageformat by UrlBuilder on
        /// page 1 and then reused, unchanged, for every later page of the same run.
        /// </summary>
        string SubPageLeadString, SubPageFormat, SubPageFormatType;
        public bool SubPageVar = false;

        #endregion

        #region public properties

        public float MinSWversion { get { return m_minswversion; } }
        public string[] SubPageList { get { return m_subpagelist; } set { m_subpagelist = value; } }

        #endregion

        /// <summary>
        /// Timezone strings in ' +HH00' or ' -HH00' form derived from the site timezone setting.
        /// The Utc string adds one hour when the local machine is in daylight saving time at parse
        /// time, Std never adds it and Dst always does; for example an offset of -5 outside
        /// daylight saving gives ' -0500', ' -0500' and ' -0400'.
        /// </summary>
        string m_siteurl, m_timeoffsetutc, m_timeoffsetstd, m_timeoffsetdst;
        /// <summary>
        /// True when the local machine, not the site, was in daylight saving time at the moment the
        /// file was read.
        /// </summary>
        bool m_dst;
        /// <summary>
        /// Minus the effective site offset in whole hours. Code that needs site time adds -m_offset
        /// to DateTime.Now, so an effective offset of +2 is stored here as -2 h and moves the clock
        /// forward by 2 h.
        /// </summary>
        TimeSpan m_offset;
        CultureInfo m_cultureinfo;
        /// <summary>
        /// Three encodings taken from charset=; a single value is copied into all three slots. The
        /// file constructor replaces this array with a fresh one before parsing, so earlier
        /// contents never carry over.
        /// </summary>
        Encoding[] m_encoder = new Encoding[3];
        /// <summary>
        /// Number of days to grab. A weekday-based urldate.format line can lower it to the number
        /// of days left before the site's last listed day.
        /// </summary>
        int m_maxdays;
        /// <summary>
        /// Number of index pages, taken from the part after '.' in maxdays= or equal to MaxDays
        /// when there is none. Only the weekday date checks cap it at MaxDays.
        /// </summary>
        int m_maxpages;
        /// <summary>
        /// Defaults to 90 in both constructors; a titlematchfactor= item on the site line overrides
        /// it.
        /// </summary>
        int m_titlematch;
        /// <summary>
        /// Parsed integer from firstshow=, or -1 when the item is exactly 'firstshow=now'.
        /// </summary>
        int m_firstshow;
        /// <summary>
        /// Either one digit used for every day or, from a seven-digit value, the digit for today's
        /// weekday.
        /// </summary>
        int m_firstday;
        string m_ratingsystem;
        string m_episodenumsystem;
        string m_subtitlestype;
        bool m_keeptabs;
        /// <summary>
        /// Retry count and the time-out and delay values below all come from one XML-like retry=
        /// item on the site line; a piece that fails to parse writes 0 into its field.
        /// </summary>
        int m_retry;
        int m_timeout;
        int m_chandelay;
        int m_indexdelay;
        int m_showdelay;
        /// <summary>
        /// Skip settings, set by any site item containing 'skip'. SkipOverrule becomes true
        /// whenever such an item is seen; HourSkip and MinuteSkip fall back to 12 h and 0 min;
        /// NoSkip is true only for the noskip value or when building the spans throws.
        /// </summary>
        bool m_skipoverrule;
        TimeSpan m_hourskip;
        TimeSpan m_minuteskip;
        bool m_noskip;
        string m_grabengine;
        /// <summary>
        /// Cookie file name from loadcookie=, the cookies read from it for the site URL and the
        /// extra domains, and those extra domains. Cookies keeps its earlier value, null by
        /// default, when the file cannot be loaded.
        /// </summary>
        string m_loadcookie;
        CookieCollection m_cookies;
        string[] m_cookiedomains;
        bool m_keepindexpage;
        bool m_nopageoverlap;
        string m_compression;
        /// <summary>
        /// Date settings for the index URL. They are worked out by UrlBuilder from m_dateformat on
        /// each call that evaluates the format, not by the constructor.
        /// </summary>
        string m_datestring;
        string m_dateformattype;
        CultureInfo m_datecultureinfo;
        string m_datenumbertype;
        TimeSpan m_datenumberoffset;
        /// <summary>
        /// Set once a list date format has entered a '{' sublist; from then on UrlBuilder stops
        /// re-reading the type from the first field, so the sublist's type stays in force for later
        /// days.
        /// </summary>
        bool m_dateformatlistswitch;
        /// <summary>
        /// Index of the sublist's first entry in m_dateformat; the datestring and weekdayname cases
        /// add it to their field positions so they read from inside the sublist.
        /// </summary>
        int m_listoffset;

        public string SiteUrl { get { return m_siteurl; } }
        /// <summary>
        /// Public setters let other code replace these parsed values after construction; the parse
        /// itself never reads them back.
        /// </summary>
        public string TimeOffsetUtc { get { return m_timeoffsetutc; } set { m_timeoffsetutc = value; } }
        public string TimeOffsetStd { get { return m_timeoffsetstd; } set { m_timeoffsetstd = value; } }
        public string TimeOffsetDst { get { return m_timeoffsetdst; } set { m_timeoffsetdst = value; } }
        public bool Dst { get { return m_dst; } set { m_dst = value; } }
        public TimeSpan Offset { get { return m_offset; } }
        public CultureInfo CultureInfo { get { return m_cultureinfo; } set { m_cultureinfo = value; } }
        public Encoding[] Encoder { get { return m_encoder; } set { m_encoder = value; } }
        public int MaxDays { get { return m_maxdays; } }
        public int MaxPages { get { return m_maxpages; } }
        public int TitleMatch { get { return m_titlematch; } set { m_titlematch = value; } }
        public int FirstShow { get { return m_firstshow; } }
        public int FirstDay { get { return m_firstday; } }
        public string RatingSystem { get { return m_ratingsystem; } }
        public string EpisodeNumSystem { get { return m_episodenumsystem; } }
        public string SubtitlesType { get { return m_subtitlestype; } }
        public bool KeepTabs { get { return m_keeptabs; } }
        public int Retry { get { return m_retry; } }
        public int TimeOut { get { return m_timeout; } }
        public int ChanDelay { get { return m_chandelay; } }
        public int IndexDelay { get { return m_indexdelay; } }
        public int ShowDelay { get { return m_showdelay; } }
        public bool SkipOverrule { get { return m_skipoverrule; } }
        public TimeSpan HourSkip { get { return m_hourskip; } }
        public TimeSpan MinuteSkip { get { return m_minuteskip; } }
        public bool NoSkip { get { return m_noskip; } }
        public string GrabEngine { get { return m_grabengine; } }
        public string LoadCookie { get { return m_loadcookie; } }
        public CookieCollection Cookies { get { return m_cookies; } }
        public string[] CookieDomains { get { return m_cookiedomains; } }
        public bool KeepIndexPage { get { return m_keepindexpage; } }
        public bool NoPageOverlap { get { return m_nopageoverlap; } }
        public string Compression { get { return m_compression; } }
        public CultureInfo DateCultureInfo { get { return m_datecultureinfo; } }
        public string DateString { get { return m_datestring; } }
        public string DateFormatType { get { return m_dateformattype; } }
        public string DateNumberType { get { return m_datenumbertype; } }
        public TimeSpan DateNumberOffset { get { return m_datenumberoffset; } }
        public bool DateFormatTypeListSwitch { get { return m_dateformatlistswitch; } }
        public int ListOffset { get { return m_listoffset; } }

        #region index parsing

        /// <summary>
        /// Fields of the url_index line. UrlBuilder does not copy element 0 and replaces the words
        /// channel, urldate and subpage with the site id, the date text and the page text.
        /// </summary>
        string[] m_urlindex;
        /// <summary>
        /// Fields of urldate.format: element 0 names the date style and the remaining elements are
        /// its parameters, read both by the constructor's weekday checks and by UrlBuilder.
        /// </summary>
        string[] m_dateformat;
        /// <summary>
        /// Fields of subpage.format, interpreted by UrlBuilder only when page 1 is built.
        /// </summary>
        string[] m_pageformat;
        /// <summary>
        /// Header parts gathered from every url_index.headers line, with empty fields dropped.
        /// </summary>
        string[] m_urlindexheaders;
        string m_urlindexpostdata;

        string[] m_indexurlshow;
        string[] m_indexurlshowheaders;
        string m_indexurlshowpostdata;

        string[] m_indexurlsubdetail;
        string[] m_indexurlsubdetailheaders;
        string m_indexurlsubdetailpostdata;

        /// <summary>
        /// Default is a single '|' element, reset to the same value by the file constructor; any
        /// index_urlchannellogo line other than .modify replaces it.
        /// </summary>
        string[] m_indexurlchannellogo = { "|" };
        /// <summary>
        /// Scrub dictionaries such as this one are keyed 0, 1, 2 in the order their .scrub lines
        /// appear, each value being the '|' fields of one line. A dictionary stays null when the
        /// file has no scrub line for it.
        /// </summary>
        Dictionary<int, string[]> m_indexshowsplit;
        Dictionary<int, string[]> m_sort_by;
        /// <summary>
        /// Single-array index elements: for each name the last non-modify line wins, replacing
        /// whatever an earlier line stored.
        /// </summary>
        string[] m_indexdate;
        string[] m_indexstart;
        string[] m_indexstop;
        string[] m_indexduration;
        string[] m_indextitle;
        string[] m_indextitleoriginal;
        string[] m_indexvariableelement;

        Dictionary<int, string[]> m_indexsubtitle;
        Dictionary<int, string[]> m_indexdescription;
        Dictionary<int, string[]> m_indexdirector;
        Dictionary<int, string[]> m_indexactor;
        Dictionary<int, string[]> m_indexpresenter;
        Dictionary<int, string[]> m_indexproducer;
        Dictionary<int, string[]> m_indexwriter;
        Dictionary<int, string[]> m_indexcomposer;
        Dictionary<int, string[]> m_indexcommentator;
        Dictionary<int, string[]> m_indexrating;
        Dictionary<int, string[]> m_indexratingicon;
        Dictionary<int, string[]> m_indexcategory;
        Dictionary<int, string[]> m_indexproductiondate;
        Dictionary<int, string[]> m_indexstarrating;
        Dictionary<int, string[]> m_indexepisodenum;
        Dictionary<int, string[]> m_indexshowicon;
        Dictionary<int, string[]> m_indexvideoaspect;
        Dictionary<int, string[]> m_indexvideoquality;
        Dictionary<int, string[]> m_indexsubtitles;
        Dictionary<int, string[]> m_indexpremiere;
        Dictionary<int, string[]> m_indexpreviousshown;
        Dictionary<int, string[]> m_indextemp_1;
        Dictionary<int, string[]> m_indextemp_2;
        Dictionary<int, string[]> m_indextemp_3;
        Dictionary<int, string[]> m_indextemp_4;
        Dictionary<int, string[]> m_indextemp_5;
        Dictionary<int, string[]> m_indextemp_6;
        Dictionary<int, string[]> m_indexsitechannel;
        Dictionary<int, string[]> m_indexsiteid;

        /// <summary>
        /// Default allocation names. The first index_site_id.scrub or index_site_channel.scrub line
        /// can replace them through an alloc= list in its first field.
        /// </summary>
        string[] m_indexsiteidallocs = { "site_id" };
        string[] m_indexsitechannelallocs = { "xmltv_id", "channel_name" };

        public string[] UrlIndex { get { return m_urlindex; } set { m_urlindex = value; } }
        public string[] UrlIndexHeaders { get { return m_urlindexheaders; } }
        public string UrlIndexPostData { get { return m_urlindexpostdata; } set { m_urlindexpostdata = value; } }

        public string[] DateFormat { get { return m_dateformat; } }
        public string[] PageFormat { get { return m_pageformat; } }
        public string[] ShowUrl { get { return m_indexurlshow; } }
        public string[] ShowUrlHeaders { get { return m_indexurlshowheaders; } }
        public string ShowUrlPostData { get { return m_indexurlshowpostdata; } set { m_indexurlshowpostdata = value; } }
        public string[] IndexSubdetailUrl { get { return m_indexurlsubdetail; } }
        public string[] IndexSubdetailUrlHeaders { get { return m_indexurlsubdetailheaders; } }
        public string IndexSubdetailUrlPostData { get { return m_indexurlsubdetailpostdata; } set { m_indexurlsubdetailpostdata = value; } }

        public string[] UrlChannelLogo { get { return m_indexurlchannellogo; } }


        public Dictionary<int, string[]> IndexShowSplit { get { return m_indexshowsplit; } }
        public Dictionary<int, string[]> Sort_By { get { return m_sort_by; } }
        public string[] IndexDate { get { return m_indexdate; } }
        public string[] IndexStart { get { return m_indexstart; } }
        public string[] IndexStop { get { return m_indexstop; } }
        public string[] IndexDuration { get { return m_indexduration; } }
        public string[] IndexTitle { get { return m_indextitle; } }
        public string[] IndexTitleOriginal { get { return m_indextitleoriginal; } }
        public string[] IndexVariableElement { get { return m_indexvariableelement; } }

        public Dictionary<int, string[]> IndexSubTitle { get { return m_indexsubtitle; } }
        public Dictionary<int, string[]> IndexDescription { get { return m_indexdescription; } }
        public Dictionary<int, string[]> IndexDirector { get { return m_indexdirector; } }
        public Dictionary<int, string[]> IndexActor { get { return m_indexactor; } }
        public Dictionary<int, string[]> IndexPresenter { get { return m_indexpresenter; } }
        public Dictionary<int, string[]> IndexProducer { get { return m_indexproducer; } }
        public Dictionary<int, string[]> IndexWriter { get { return m_indexwriter; } }
        public Dictionary<int, string[]> IndexComposer { get { return m_indexcomposer; } }
        public Dictionary<int, string[]> IndexCommentator { get { return m_indexcommentator; } }
        public Dictionary<int, string[]> IndexRating { get { return m_indexrating; } }
        public Dictionary<int, string[]> IndexRatingIcon { get { return m_indexratingicon; } }
        public Dictionary<int, string[]> IndexCategory { get { return m_indexcategory; } }
        public Dictionary<int, string[]> IndexProductionDate { get { return m_indexproductiondate; } }
        public Dictionary<int, string[]> IndexStarRating { get { return m_indexstarrating; } }
        public Dictionary<int, string[]> IndexEpisodeNum { get { return m_indexepisodenum; } }
        public Dictionary<int, string[]> IndexShowIcon { get { return m_indexshowicon; } }
        public Dictionary<int, string[]> IndexVideoAspect { get { return m_indexvideoaspect; } }
        public Dictionary<int, string[]> IndexVideoQuality { get { return m_indexvideoquality; } }
        public Dictionary<int, string[]> IndexSubtitles { get { return m_indexsubtitles; } }
        public Dictionary<int, string[]> IndexPremiere { get { return m_indexpremiere; } }
        public Dictionary<int, string[]> IndexPreviousShown { get { return m_indexpreviousshown; } }
        public Dictionary<int, string[]> IndexTemp_1 { get { return m_indextemp_1; } }
        public Dictionary<int, string[]> IndexTemp_2 { get { return m_indextemp_2; } }
        public Dictionary<int, string[]> IndexTemp_3 { get { return m_indextemp_3; } }
        public Dictionary<int, string[]> IndexTemp_4 { get { return m_indextemp_4; } }
        public Dictionary<int, string[]> IndexTemp_5 { get { return m_indextemp_5; } }
        public Dictionary<int, string[]> IndexTemp_6 { get { return m_indextemp_6; } }
        public Dictionary<int, string[]> IndexSiteChannel { get { return m_indexsitechannel; } }
        public Dictionary<int, string[]> IndexSiteId { get { return m_indexsiteid; } }
        public string[] IndexSiteChannelAllocs { get { return m_indexsitechannelallocs; } }
        public string[] IndexSiteIdAllocs { get { return m_indexsiteidallocs; } }

        #endregion

        #region showdetail parsing

        /// <summary>
        /// Detail-page stop and duration rules. When index_urlshow is also set, either one makes
        /// HasDetailStop true once parsing ends.
        /// </summary>
        string[] m_stop;
        string[] m_duration;
        bool m_hasdetailstop;

        /// <summary>
        /// URL parts and headers for the further detail page. The headers hold only the fields of
        /// the latest urlsubdetail.headers line, because the header text is cleared for every
        /// urlsubdetail line.
        /// </summary>
        string[] m_urlsubdetail;
        string[] m_urlsubdetailheaders;
        string m_urlsubdetailpostdata;

        /// <summary>
        /// Detail scrub dictionaries, filled from both the plain element names and their detail_
        /// aliases.
        /// </summary>
        Dictionary<int, string[]> m_title;
        Dictionary<int, string[]> m_titleoriginal;
        Dictionary<int, string[]> m_subtitle;
        Dictionary<int, string[]> m_description;
        Dictionary<int, string[]> m_director;
        Dictionary<int, string[]> m_actor;
        Dictionary<int, string[]> m_presenter;
        Dictionary<int, string[]> m_producer;
        Dictionary<int, string[]> m_writer;
        Dictionary<int, string[]> m_composer;
        Dictionary<int, string[]> m_commentator;
        Dictionary<int, string[]> m_rating;
        Dictionary<int, string[]> m_ratingicon;
        Dictionary<int, string[]> m_category;
        Dictionary<int, string[]> m_productiondate;
        Dictionary<int, string[]> m_starrating;
        Dictionary<int, string[]> m_episodenum;
        Dictionary<int, string[]> m_showicon;
        Dictionary<int, string[]> m_videoaspect;
        Dictionary<int, string[]> m_videoquality;
        Dictionary<int, string[]> m_subtitles;
        Dictionary<int, string[]> m_premiere;
        Dictionary<int, string[]> m_previousshown;
        Dictionary<int, string[]> m_temp_1;
        Dictionary<int, string[]> m_temp_2;
        Dictionary<int, string[]> m_temp_3;
        Dictionary<int, string[]> m_temp_4;
        Dictionary<int, string[]> m_temp_5;
        Dictionary<int, string[]> m_temp_6;

        public string[] Stop { get { return m_stop; } }
        public string[] Duration { get { return m_duration; } }
        public bool HasDetailStop { get { return m_hasdetailstop; } }
        public Dictionary<int, string[]> Title { get { return m_title; } }
        public Dictionary<int, string[]> TitleOriginal { get { return m_titleoriginal; } }
        public Dictionary<int, string[]> SubTitle { get { return m_subtitle; } }
        public Dictionary<int, string[]> Description { get { return m_description; } }
        public Dictionary<int, string[]> Director { get { return m_director; } }
        public Dictionary<int, string[]> Actor { get { return m_actor; } }
        public Dictionary<int, string[]> Presenter { get { return m_presenter; } }
        public Dictionary<int, string[]> Producer { get { return m_producer; } }
        public Dictionary<int, string[]> Writer { get { return m_writer; } }
        public Dictionary<int, string[]> Composer { get { return m_composer; } }
        public Dictionary<int, string[]> Commentator { get { return m_commentator; } }
        public Dictionary<int, string[]> Rating { get { return m_rating; } }
        public Dictionary<int, string[]> RatingIcon { get { return m_ratingicon; } }
        public Dictionary<int, string[]> Category { get { return m_category; } }
        public Dictionary<int, string[]> ProductionDate { get { return m_productiondate; } }
        public Dictionary<int, string[]> StarRating { get { return m_starrating; } }
        public Dictionary<int, string[]> EpisodeNum { get { return m_episodenum; } }
        public Dictionary<int, string[]> ShowIcon { get { return m_showicon; } }
        public Dictionary<int, string[]> VideoAspect { get { return m_videoaspect; } }
        public Dictionary<int, string[]> VideoQuality { get { return m_videoquality; } }
        public Dictionary<int, string[]> Subtitles { get { return m_subtitles; } }
        public Dictionary<int, string[]> Premiere { get { return m_premiere; } }
        public Dictionary<int, string[]> PreviousShown { get { return m_previousshown; } }
        public Dictionary<int, string[]> Temp_1 { get { return m_temp_1; } }
        public Dictionary<int, string[]> Temp_2 { get { return m_temp_2; } }
        public Dictionary<int, string[]> Temp_3 { get { return m_temp_3; } }
        public Dictionary<int, string[]> Temp_4 { get { return m_temp_4; } }
        public Dictionary<int, string[]> Temp_5 { get { return m_temp_5; } }
        public Dictionary<int, string[]> Temp_6 { get { return m_temp_6; } }

        public string[] SubdetailUrl { get { return m_urlsubdetail; } }
        public string[] SubdetailUrlHeaders { get { return m_urlsubdetailheaders; } }
        public string SubdetailUrlPostData { get { return m_urlsubdetailpostdata; } set { m_urlsubdetailpostdata = value; } }

        /// <summary>
        /// Subdetail scrub dictionaries, filled only from lines with the subdetail_ prefix.
        /// </summary>
        Dictionary<int, string[]> m_subdetailtitle;
        Dictionary<int, string[]> m_subdetailtitleoriginal;
        Dictionary<int, string[]> m_subdetailsubtitle;
        Dictionary<int, string[]> m_subdetaildescription;
        Dictionary<int, string[]> m_subdetaildirector;
        Dictionary<int, string[]> m_subdetailactor;
        Dictionary<int, string[]> m_subdetailpresenter;
        Dictionary<int, string[]> m_subdetailproducer;
        Dictionary<int, string[]> m_subdetailwriter;
        Dictionary<int, string[]> m_subdetailcomposer;
        Dictionary<int, string[]> m_subdetailcommentator;
        Dictionary<int, string[]> m_subdetailrating;
        Dictionary<int, string[]> m_subdetailratingicon;
        Dictionary<int, string[]> m_subdetailcategory;
        Dictionary<int, string[]> m_subdetailproductiondate;
        Dictionary<int, string[]> m_subdetailstarrating;
        Dictionary<int, string[]> m_subdetailepisodenum;
        Dictionary<int, string[]> m_subdetailshowicon;
        Dictionary<int, string[]> m_subdetailvideoaspect;
        Dictionary<int, string[]> m_subdetailvideoquality;
        Dictionary<int, string[]> m_subdetailsubtitles;
        Dictionary<int, string[]> m_subdetailpremiere;
        Dictionary<int, string[]> m_subdetailpreviousshown;
        Dictionary<int, string[]> m_subdetailtemp_1;
        Dictionary<int, string[]> m_subdetailtemp_2;
        Dictionary<int, string[]> m_subdetailtemp_3;
        Dictionary<int, string[]> m_subdetailtemp_4;
        Dictionary<int, string[]> m_subdetailtemp_5;
        Dictionary<int, string[]> m_subdetailtemp_6;

        public Dictionary<int, string[]> SubdetailTitle { get { return m_subdetailtitle; } }
        public Dictionary<int, string[]> SubdetailTitleOriginal { get { return m_subdetailtitleoriginal; } }
        public Dictionary<int, string[]> SubdetailSubTitle { get { return m_subdetailsubtitle; } }
        public Dictionary<int, string[]> SubdetailDescription { get { return m_subdetaildescription; } }
        public Dictionary<int, string[]> SubdetailDirector { get { return m_subdetaildirector; } }
        public Dictionary<int, string[]> SubdetailActor { get { return m_subdetailactor; } }
        public Dictionary<int, string[]> SubdetailPresenter { get { return m_subdetailpresenter; } }
        public Dictionary<int, string[]> SubdetailProducer { get { return m_subdetailproducer; } }
        public Dictionary<int, string[]> SubdetailWriter { get { return m_subdetailwriter; } }
        public Dictionary<int, string[]> SubdetailComposer { get { return m_subdetailcomposer; } }
        public Dictionary<int, string[]> SubdetailCommentator { get { return m_subdetailcommentator; } }
        public Dictionary<int, string[]> SubdetailRating { get { return m_subdetailrating; } }
        public Dictionary<int, string[]> SubdetailRatingIcon { get { return m_subdetailratingicon; } }
        public Dictionary<int, string[]> SubdetailCategory { get { return m_subdetailcategory; } }
        public Dictionary<int, string[]> SubdetailProductionDate { get { return m_subdetailproductiondate; } }
        public Dictionary<int, string[]> SubdetailStarRating { get { return m_subdetailstarrating; } }
        public Dictionary<int, string[]> SubdetailEpisodeNum { get { return m_subdetailepisodenum; } }
        public Dictionary<int, string[]> SubdetailShowIcon { get { return m_subdetailshowicon; } }
        public Dictionary<int, string[]> SubdetailVideoAspect { get { return m_subdetailvideoaspect; } }
        public Dictionary<int, string[]> SubdetailVideoQuality { get { return m_subdetailvideoquality; } }
        public Dictionary<int, string[]> SubdetailSubtitles { get { return m_subdetailsubtitles; } }
        public Dictionary<int, string[]> SubdetailPremiere { get { return m_subdetailpremiere; } }
        public Dictionary<int, string[]> SubdetailPreviousShown { get { return m_subdetailpreviousshown; } }
        public Dictionary<int, string[]> SubdetailTemp_1 { get { return m_subdetailtemp_1; } }
        public Dictionary<int, string[]> SubdetailTemp_2 { get { return m_subdetailtemp_2; } }
        public Dictionary<int, string[]> SubdetailTemp_3 { get { return m_subdetailtemp_3; } }
        public Dictionary<int, string[]> SubdetailTemp_4 { get { return m_subdetailtemp_4; } }
        public Dictionary<int, string[]> SubdetailTemp_5 { get { return m_subdetailtemp_5; } }
        public Dictionary<int, string[]> SubdetailTemp_6 { get { return m_subdetailtemp_6; } }

        #endregion

        /// <summary>
        /// Recognised .modify, loop, end_loop, scope and end_scope lines in file order, keyed by
        /// position. New entries use the current Count as key and every later pass indexes keys 0
        /// to Count-1, so the keys must stay contiguous; the constructor ends by renumbering after
        /// dropping the end_ and scope.range markers.
        /// </summary>
        Dictionary<int, string> m_operations;
        /// <summary>
        /// True unless a detail or subdetail scrub line other than showicon was read. The default
        /// constructor leaves it false, the file constructor starts it at true.
        /// </summary>
        bool m_indexpageonly;

        public Dictionary<int, string> Operations { get { return m_operations; } }
        public bool IndexPageOnly { get { return m_indexpageonly; } }

        string m_indexpage;

        public string IndexPage { get { return m_indexpage; } set { m_indexpage = value; } }

        /// <summary>
        /// Exception texts from failed site items, one 'element site: ...' line each; null when
        /// every item parsed.
        /// </summary>
        string m_status;

        public string Status { get { return m_status; } }

        /// <summary>
        /// Creates an instance with default numbers only. Element fields and m_operations stay
        /// null; UrlBuilder copes with a missing urldate.format by using a day counter starting at
        /// 0.
        /// </summary>
        public SiteIni()
        {
            m_titlematch = 90;
            m_firstshow = 0;
            m_firstday = 0;
            m_retry = 0;
            m_timeout = 0;
            m_indexdelay = 0;
            m_showdelay = 0;
            m_listoffset = 0;
            m_cookies = null;

        }

        /// <summary>
        /// Reads ini_file line by line and fills the fields above. Each line is cut at its last
        /// '}', '*' lines are only checked for the revision and version entries, and every other
        /// line is split after its first '{' into '|' fields. A line can pass several prefix tests
        /// and the blocks run in the order written; m_maxdays must already be set when
        /// urldate.format is read, and url= must precede loadcookie= on the site line, for the
        /// dependent steps to see those values.
        /// </summary>
        public SiteIni(string ini_file, Utils u)
        {
            m_encoder = new Encoding[3];
            // header, showheader and subheader carry header text from one line to the next so that
            // several headers lines for the same URL add up.
            string line, header, showheader, subheader;

            // Flags set during the scan and acted on after it: scope lines require AddScope, and
            // loop lines ending in '|end' require CalcLoopEnd.
            bool sites_scope = false;
            bool has_loop = false;
            // Ensures only the first revision line found is logged.
            bool has_revision = false;

            //Init default values for lists
            m_indexurlchannellogo = new string[] { "|" };
            m_indexsiteidallocs = new string[] { "site_id" };
            m_indexsitechannelallocs = new string[] { "xmltv_id", "channel_name" };

            m_titlematch = 90;
            // Index-only is assumed until a detail or subdetail scrub line turns it off.
            m_indexpageonly = true;

            // The whole file is read at once; line first holds the full text and is then reused as
            // the current line.
            line = File.ReadAllText(ini_file);
            header = "";
            showheader = "";
            subheader = "";

            // Started empty here so the first recognised operation line gets key 0.
            m_operations = new Dictionary<int, string>();

            StringReader sr1 = new StringReader(line);
            while ((line = sr1.ReadLine()) != null)
            {
                // Cuts from the last '}' to the end, so 'x.scrub {a|b}' becomes 'x.scrub {a|b' and
                // the final field carries no brace. A line without '}' is kept whole.
                int i = line.LastIndexOf("}");
                if (i != -1)
                {
                    line = line.Substring(0, i);
                }
                if (!has_revision)
                { 
                    if (line.StartsWith("* @Revision") || line.StartsWith("*@Revision"))
                    {
                        has_revision = true;
                        // Logs the text before the first '-' with '*' and '@' removed; for example
                        // '* @Revision 3 - notes' is logged as 'Revision 3'.
                        u.Log("reading " + ini_file + " -- " + line.Split('-')[0].Replace("*", "").Replace("@","").Trim());
                    }
                }
                // Four spellings of the version line are accepted. This test runs on every line,
                // so a file with several version lines is checked once per line.
                if (line.StartsWith("* @MinSWversion") || line.StartsWith("*@MinSWversion") || line.StartsWith("* @MinVersion") || line.StartsWith("*@MinVersion"))
                {
                    string minsw = "";
                    string iniminsw = "0";
                    if (line.Contains(":"))
                    {
                        // Only the text between the first and second ':' is used. Without ':' the
                        // value stays '0', which skips padding, parses to 0 and never triggers the
                        // warning.
                        iniminsw = line.Split(':')[1];
                    }
                    if (iniminsw == "")
                        m_minswversion = 0;
                    else
                    {
                        // Version text is flattened: 'V', 'v' and dots are dropped and '/' becomes
                        // the decimal point. Results shorter than three characters are padded with
                        // zeros, so '1.8' becomes '18' then '180' and '2' becomes '200', while
                        // 'V1.8/3' becomes '18.3' and is left unpadded.
                        minsw = iniminsw.Replace("V", "").Replace("v", "").Replace(".", "").Replace("/", ".").Trim();
                        if ((minsw != "0") && (minsw.Length < 3))
                        {
                            if (minsw.Length == 1) {minsw = minsw + "00"; }
                            if (minsw.Length == 2) {minsw = minsw + "0"; }
                       }
                        // An unparsable value counts as no minimum.
                        if (!float.TryParse(minsw, out m_minswversion))
                            m_minswversion = 0;
                        // The running program's version is the part of Program.NameVersion after
                        // '--', flattened the same way with 'version', dots, 'pre' and 'p'
                        // removed, so a part such as ' version 1.8.5 ' becomes 185. When it does
                        // not parse, 1000 is used and no warning follows.
                        string nminsw = Program.NameVersion.Split(new string[] { "--" }, StringSplitOptions.None)[1];
                        nminsw = nminsw.Replace("version", "").Replace(".", "").Replace("/", ".").Replace("pre","").Replace("p","").Trim();
                        float fnminsw;
                        if (!float.TryParse(nminsw, out fnminsw))
                            fnminsw = 1000;
                        // Both numbers use the same scale, so a file needing '1.8' (180) against a
                        // program at 185 gives no warning. The file is parsed in full either way;
                        // the mismatch is only reported.
                        if (fnminsw < m_minswversion)
                        {
                            u.Log("\nWARNING !! Incompatible version of " + ini_file);
                            u.Log("Upgrade your Lorvetro+Plus version to " + iniminsw + " or higher!!");
                            u.Log("@ http://www.grabber-downloads.example/download");
                            Console.Write("\nWARNING !! Incompatible version of " + ini_file);
                            Console.Write("\n          see logfile for details!!\n\n");
                        }
                    }
                }

                // Lines starting with '*' are comments; every other line is an element, setting or
                // operation line.
                if (!line.StartsWith("*"))
                {
                    // An escaped '\|' is swapped for '!??!' so the Split below keeps it inside one
                    // field instead of treating it as a separator.
                    line = line.Replace(@"\|", "!??!");
                    // Text after the first '{'; with no '{' IndexOf gives -1, the Substring starts
                    // at 0 and sub is the whole line.
                    string sub = line.Substring(line.IndexOf("{") + 1);
                    string[] sub1 = sub.Split('|');
                    // Skips lines that leave nothing after the '{', such as blank lines, because
                    // those split into a single empty field.
                    if ((sub1.Length > 1) || (sub != ""))
                    {
                        // The site line holds general settings as name=value items. Each item is
                        // tested against every key with a lower-cased Contains, so one item can
                        // trigger more than one branch, and the order of items matters where one
                        // reads another's result.
                        if (line.StartsWith("site"))
                        {
                            foreach (string s in sub1)
                            {
                                // A failing item is recorded through status and the loop moves on
                                // to the next item; the rest of the file is parsed as usual.
                                try
                                {
                                    if (s.ToLower().Contains("url="))
                                        { m_siteurl = s.Split('=')[1]; }
                                    // The length test needs at least one character after
                                    // 'timezone='. Only whole hours are read, from characters 3 to
                                    // 5 of the value, so 'UTC+01:00' gives +1 and 'UTC-05:00'
                                    // gives -5; the minutes are not used.
                                    if (s.ToLower().Contains("timezone=") && (s.Length > 9))
                                    {
                                        //set fixed offsets
                                        string offset = s.Split('=')[1];
                                        int off = int.Parse(offset.Substring(3, 3));
                                        int offdst = off;

                                        //auto-detect DST
                                        TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
                                        TimeSpan currentTimeZoneOffset = currentTimeZone.GetUtcOffset(DateTime.Now);
                                        //check if we are at Daylight Saving time 
                                        if (currentTimeZone.IsDaylightSavingTime(DateTime.Now))
                                        {
                                            m_dst = true;
                                            offdst++;
                                        }
                                        else
                                        {
                                            m_dst = false;
                                        }
                                        // ToString("00") keeps the sign for negatives, so -5 gives
                                        // '-05' and only non-negative values need an explicit '+'.
                                        if (offdst < 0)
                                            { m_timeoffsetutc = " " + offdst.ToString("00") + "00"; }
                                        else
                                            { m_timeoffsetutc = " +" + offdst.ToString("00") + "00"; }

                                        if (off < 0)
                                            { m_timeoffsetstd = " " + off.ToString("00") + "00"; }
                                        else
                                            { m_timeoffsetstd = " +" + off.ToString("00") + "00"; }

                                        // The Dst string is always the standard offset plus one,
                                        // whatever the current daylight saving state.
                                        off = off + 1;
                                        if (off < 0)
                                            { m_timeoffsetdst = " " + off.ToString("00") + "00"; }
                                        else
                                            { m_timeoffsetdst = " +" + off.ToString("00") + "00"; }

                                        m_offset = TimeSpan.FromHours(-offdst);
                                    }
                                    if (s.ToLower().Contains("maxdays="))
                                    {
                                        // 'maxdays=7.2' gives 7 days and 2 pages. With 'maxdays=7'
                                        // the second part after '.' is missing, the index throws,
                                        // and the catch sets pages equal to days.
                                        m_maxdays = int.Parse(s.Split('=')[1].Split('.')[0]);
                                        try { m_maxpages = int.Parse(s.Split('=')[1].Split('.')[1]); }
                                        catch { m_maxpages = m_maxdays; }
                                    }
                                    if (s.ToLower().Contains("cultureinfo="))
                                        { m_cultureinfo = new CultureInfo(s.Split('=')[1]); }
                                    if (s.ToLower().Contains("charset="))
                                    {
                                        // Up to three comma-separated names fill the slots in
                                        // order; a fourth would index past the array and the item
                                        // fails into status. Two names leave the third slot as it
                                        // was, null after construction.
                                        string[] charset = s.Split('=')[1].Split(',');
                                        for (int k = 0; k < charset.Length; k++)
                                        {
                                            m_encoder[k] = Encoding.GetEncoding(charset[k]);
                                        }
                                        if (charset.Length == 1)
                                        {
                                            // if only one charset value was given then assign the value to all char set values
                                            m_encoder[1] = m_encoder[0];
                                            m_encoder[2] = m_encoder[0];
                                        }
                                    }
                                    if (s.ToLower().Contains("titlematchfactor="))
                                        { m_titlematch = int.Parse(s.Split('=')[1]); }
                                    // A failed TryParse leaves 0 in m_firstshow, so only the exact
                                    // lowercase item 'firstshow=now' gives -1 and any other text
                                    // gives 0.
                                    if (s.ToLower().Contains("firstshow="))
                                    {
                                        if (!int.TryParse(s.Split('=')[1], out m_firstshow))
                                        {
                                            if (s == "firstshow=now") { m_firstshow = -1; }
                                        }
                                    }
                                    if (s.ToLower().Contains("firstday="))
                                    {
                                        string firstday = s.Split('=')[1];
                                        // Seven digits give one value per weekday, Monday first;
                                        // Sunday, 0 in DayOfWeek, is mapped to 7 so it picks the
                                        // seventh digit. For '0000001' the result is 1 on a Sunday
                                        // and 0 on other days. A value whose length is neither 1
                                        // nor 7 leaves the previous value.
                                        if (firstday.Length == 7)
                                        {
                                            int day = (int)DateTime.Today.DayOfWeek;
                                            if (day == 0) day = 7;
                                            m_firstday = int.Parse(firstday.ToCharArray()[day - 1].ToString());
                                        }
                                        else if (firstday.Length == 1)
                                        {
                                            m_firstday = int.Parse(firstday);
                                        }
                                    }
                                    if (s.ToLower().Contains("ratingsystem="))
                                        { m_ratingsystem = s.Split('=')[1]; }
                                    if (s.ToLower().Contains("episodesystem="))
                                        { m_episodenumsystem = s.Split('=')[1]; }
                                    if (s.ToLower().Contains("subtitlestype="))
                                        { m_subtitlestype = s.Split('=')[1]; }
                                    if (s.ToLower().Contains("keeptabs"))
                                        { m_keeptabs = true; }
                                    // added change to make the use of spaces allowed in partial sites.xml configuration files(v1.8.5 1.17)
                                    if (s.ToLower().Contains("retry="))
                                    {
                                        // The item may be an XML fragment such as 'retry=<retry
                                        // time-out="10" channel-delay="2">4</retry>'. Splitting on
                                        // spaces and '>' gives 'retry=<retry', 'time-out="10"',
                                        // 'channel-delay="2"' and '4</retry'. The first piece sets
                                        // m_retry to 0 because 'retry=' does not parse, the last
                                        // sets it to 4, so the last matching piece wins; quotes
                                        // are removed before the other values are parsed.
                                        char[] delimiterChar = { ' ', '>' };
                                        string[] subsubs = s.Split(delimiterChar);
                                        foreach (string subsub in subsubs)
                                        {
                                            if (subsub.Contains("retry")) { int.TryParse(subsub.Split('<')[0], out m_retry); }
                                            if (subsub.Contains("time-out")) { int.TryParse(subsub.Split('=')[1].Replace("\"", ""), out m_timeout); }
                                            if (subsub.Contains("channel-delay")) { int.TryParse(subsub.Split('=')[1].Replace("\"", ""), out m_chandelay); }
                                            if (subsub.Contains("index-delay")) { int.TryParse(subsub.Split('=')[1].Replace("\"", ""), out m_indexdelay); }
                                            if (subsub.Contains("show-delay")) { int.TryParse(subsub.Split('=')[1].Replace("\"", ""), out m_showdelay); }
                                        }
                                    }
                                    if (s.ToLower().Contains("keepindexpage"))
                                        { m_keepindexpage = true; }
                                    if (s.ToLower().Contains("grabengine="))
                                        { m_grabengine = s.Split('=')[1]; }
                                    if (s.ToLower().Contains("loadcookie="))
                                    {
                                        // Splits on '=' and ',': 'loadcookie=name.txt,d1,d2' gives
                                        // the file 'name.txt' and the extra domains 'd1' and 'd2'.
                                        // With no comma the domain list stays null.
                                        char[] delimiterChar = { '=', ',' };
                                        m_loadcookie = s.Split(delimiterChar)[1];
                                        int domains = s.Split(delimiterChar).Length;
                                        if (domains > 2)
                                        {
                                            m_cookiedomains = new string[domains - 2];
                                            for (int k = 2; k < domains; k++)
                                            {
                                                m_cookiedomains[k - 2] = s.Split(delimiterChar)[k].Trim();
                                            }
                                        }
                                        string line_cookies = "";
                                        try
                                        {
                                            // The cookie file is read from the
                                            // Program.ConfigIniLogPath folder as UTF-8.
                                            // ReadCookies matches its lines against m_siteurl, so
                                            // url= has to be read earlier; any failure, including
                                            // a missing file, is only logged.
                                            line_cookies = File.ReadAllText(Program.ConfigIniLogPath + m_loadcookie, Encoding.GetEncoding("UTF-8"));
                                            m_cookies = ReadCookies(line_cookies, m_siteurl, u);
                                        }
                                        catch (Exception f)
                                        {
                                            u.Log("Warning : Load Cookie fails for " + m_siteurl + "!");
                                            u.Log(f.Message + "\n");
                                        }
                                    }
                                    if (s.ToLower().Contains("nopageoverlap"))
                                        { m_nopageoverlap = true; }
                                    // Matches any item containing 'skip'. 'skip=<skip>2,30</skip>'
                                    // gives 2 h and 30 min; a non-number in either part falls back
                                    // to 12 h or 0 min; a single value gives 12 h and 0 min and
                                    // sets NoSkip only when that value is 'noskip'.
                                    if (s.ToLower().Contains("skip"))
                                    {
                                        m_noskip = false;
                                        m_skipoverrule = true;
                                        string[] vals = s.Replace("skip=<skip>", "").Replace("</skip>", "").Split(',');
                                        try
                                        {
                                            if (vals.Length != 2)
                                            {
                                                m_hourskip = TimeSpan.FromHours(12);
                                                m_minuteskip = TimeSpan.FromMinutes(0);
                                                if (vals[0] == "noskip") { m_noskip = true; }
                                            }
                                            else
                                            {
                                                // TryParse writes into i, the '}' position from the
                                                // top of the loop; i is recomputed for the next
                                                // line, so the reuse reaches no further than this
                                                // item.
                                                if (int.TryParse(vals[0], out i))
                                                {
                                                    m_hourskip = TimeSpan.FromHours(i);
                                                }
                                                else
                                                {
                                                    m_hourskip = TimeSpan.FromHours(12);
                                                }
                                                if (int.TryParse(vals[1], out i))
                                                {
                                                    m_minuteskip = TimeSpan.FromMinutes(i);
                                                }
                                                else
                                                {
                                                    m_minuteskip = TimeSpan.FromMinutes(0);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Fallback when building the spans throws: skipping
                                            // turned off with the default 12 h and 0 min.
                                            m_noskip = true;
                                            m_hourskip = TimeSpan.FromHours(12);
                                            m_minuteskip = TimeSpan.FromMinutes(0);
                                        }
                                    }
                                    if (s.ToLower().Contains("compression="))
                                        { m_compression = s.Split('=')[1]; }

                                }
                                catch (Exception x)
                                {
                                    // Collects the exception text; parsing of the remaining items
                                    // and lines continues.
                                    status(x, "site");
                                }
                            }
                        }
                        // ** MAIN INDEX URL PARSING **
                        if (line.StartsWith("url_index"))
                        {
                            if ((line.StartsWith("url_index.modify")) || (line.StartsWith("url_index.headers")))
                            {
                                if (line.StartsWith("url_index.modify"))
                                {
                                    // Appending with Count as key keeps the keys contiguous from
                                    // 0, which every later pass over m_operations relies on.
                                    m_operations[m_operations.Count] = line;
                                }
                                if (line.StartsWith("url_index.headers"))
                                {
                                    foreach (string s in sub1)
                                    {
                                        // Header text accumulates across all url_index.headers
                                        // lines and the array is re-split after each field, so it
                                        // ends up holding every non-empty header field seen so
                                        // far.
                                        header = (header + s + "|");
                                        m_urlindexheaders = header.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                }
                            } // url_index.modify + url_index.headers
                            else
                            {
                                m_urlindex = sub1;
                            }
                        } // end main index url

                        // Weekday date styles can lower MaxDays and MaxPages here, using the
                        // m_maxdays value read from the site line, which therefore has to appear
                        // earlier in the file.
                        if (line.StartsWith("urldate.format"))
                        {
                            m_dateformat = sub1;
                            switch (m_dateformat[0])
                            {
                                case "weekdaynumber":
                                    // With three fields, the third holds the last listed weekday
                                    // number before '='.
                                    if (m_dateformat.Length == 3)
                                    {
                                        int dayenddate;
                                        dayenddate = int.Parse(m_dateformat[2].Split('=')[0]);
                                        // Example: fields 'weekdaynumber|0|5=x' on a Wednesday
                                        // (3): today is 3, remaining is 5 - 3 + 1 = 3, so a
                                        // MaxDays of 7 becomes 3 and MaxPages is capped at 3. The
                                        // offset in field 1 shifts today's number, wrapping past 6
                                        // back to 0.
                                        int todaydate = (int)(DateTime.Today.DayOfWeek) + int.Parse(m_dateformat[1]);
                                        if (todaydate > 6) { todaydate = todaydate - 7; }
                                        int remaining = dayenddate - todaydate + 1;
                                        if (m_maxdays > remaining) { m_maxdays = remaining; }
                                        if (m_maxpages > m_maxdays) { m_maxpages = m_maxdays; }
                                    }
                                    break;
                                case "weekdayname":
                                    // Nine fields: the format name, seven day names from Monday to
                                    // Sunday, and the last listed day's name before '='.
                                    if (m_dateformat.Length == 9)
                                    {
                                        string dayend = m_dateformat[8].Split('=')[0];
                                        // Monday is 1 and Sunday 7, the positions of the names.
                                        int today = ((int)DateTime.Today.DayOfWeek + 6) % 7 + 1;
                                        string dayoffset = m_dateformat[today];
                                        // The names are copied twice in a row so counting forward
                                        // from today can pass Sunday without wrapping the index.
                                        string[] listday = new string[14];
                                        for (int k = 1; k < 8; k++)
                                            listday[k - 1] = m_dateformat[k];
                                        for (int k = 1; k < 8; k++)
                                            listday[k + 6] = m_dateformat[k];
                                        int days = 0;
                                        string listd = "";
                                        // Counts days from today up to and including the end name.
                                        // With names mon to sun, end 'fri' and today Wednesday
                                        // (3), it reads wed, thu, fri and stops with days = 3,
                                        // which then caps MaxDays and MaxPages.
                                        while (listd != dayend)
                                        {
                                            listd = listday[(today - 1) + (days)];
                                            days++;
                                        }
                                        if (m_maxdays > days)
                                        { m_maxdays = days; }
                                        if (m_maxpages > m_maxdays)
                                        { m_maxpages = m_maxdays; }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (line.StartsWith("subpage.format"))
                        {
                            // Stored as is; UrlBuilder interprets these fields when page 1 is
                            // requested.
                            m_pageformat = sub1;
                        }

                        // ** DETAIL URL INDEX PARSING **
                        if (line.StartsWith("index_urlshow"))
                        {
                            // Same handling as url_index, with its own accumulated header text in
                            // showheader.
                            if ((line.StartsWith("index_urlshow.modify")) || (line.StartsWith("index_urlshow.headers")))
                            {
                                if (line.StartsWith("index_urlshow.modify"))
                                {
                                    m_operations[m_operations.Count] = line;
                                }
                                if (line.StartsWith("index_urlshow.headers"))
                                {
                                    foreach (string s in sub1)
                                    {
                                        showheader = (showheader + s + "|");
                                        m_indexurlshowheaders = showheader.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                }
                            } //show headers
                            else
                            {
                                m_indexurlshow = sub1;
                            }
                        } // for showdetails

                        if (line.StartsWith("index_urlsubdetail"))
                        {
                            // Same handling again; subheader is shared with the urlsubdetail group
                            // further down, which clears it.
                            if ((line.StartsWith("index_urlsubdetail.modify")) || (line.StartsWith("index_urlsubdetail.headers")))
                            {
                                if (line.StartsWith("index_urlsubdetail.modify"))
                                {
                                    m_operations[m_operations.Count] = line;
                                }
                                if (line.StartsWith("index_urlsubdetail.headers"))
                                {
                                    foreach (string s in sub1)
                                    {
                                        subheader = subheader + s + "|";
                                        m_indexurlsubdetailheaders = subheader.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                }
                            } // for headers
                            else
                            {
                                m_indexurlsubdetail = sub1;
                            }
                        } // index_urlsubdetail

                        if (line.StartsWith("index_urlchannellogo"))
                        {
                            if (!line.StartsWith("index_urlchannellogo.modify"))
                            {
                                m_indexurlchannellogo = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_urlchannellogo

                        // Single-array elements follow one pattern: a .modify line becomes an
                        // operation and any other line of that name, .scrub included, replaces the
                        // stored fields, so only the last such line counts.
                        if (line.StartsWith("index_date"))
                        {
                            if (!line.StartsWith("index_date.modify"))
                            {
                                m_indexdate = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_date

                        if (line.StartsWith("index_start"))
                        {
                            if (!line.StartsWith("index_start.modify"))
                            {
                                m_indexstart = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_start

                        if (line.StartsWith("index_stop"))
                        {
                            if (!line.StartsWith("index_stop.modify"))
                            {
                                m_indexstop = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_stop

                        if (line.StartsWith("index_duration"))
                        {
                            if (!line.StartsWith("index_duration.modify"))
                            {
                                m_indexduration = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_duration

                        // index_titleoriginal also starts with 'index_title' and would otherwise
                        // reach the else branch and overwrite the title fields, so it is excluded
                        // here and handled by the next block.
                        if ((line.StartsWith("index_title")) && (!line.StartsWith("index_titleoriginal")))
                        {
                            if (!line.StartsWith("index_title.modify"))
                            {
                                m_indextitle = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_title

                        if (line.StartsWith("index_titleoriginal"))
                        {
                            if (!line.StartsWith("index_titleoriginal.modify"))
                            {
                                m_indextitleoriginal = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_titleoriginal

                        if (line.StartsWith("index_variable_element"))
                        {
                            if (!line.StartsWith("index_variable_element.modify"))
                            {
                                m_indexvariableelement = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // for index_variable_element

                        #region scrub & modify, index

                        // Scrub groups: each .scrub line adds its fields under the next key,
                        // creating the dictionary on the first one, and each .modify line becomes
                        // an operation; other lines of the same name are ignored. A second
                        // sort_by.scrub line, for example, lands under key 1.
                        if (line.StartsWith("sort_by"))
                        {
                            if (line.StartsWith("sort_by.scrub"))
                            {
                                if (m_sort_by == null)
                                {
                                    m_sort_by = new Dictionary<int, string[]>();
                                    m_sort_by[0] = sub1;
                                }
                                else
                                {
                                    m_sort_by[m_sort_by.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("sort_by.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }

                        if (line.StartsWith("index_showsplit"))
                        {
                            if (line.StartsWith("index_showsplit.scrub"))
                            {
                                if (m_indexshowsplit == null)
                                {
                                    m_indexshowsplit = new Dictionary<int, string[]>();
                                    m_indexshowsplit[0] = sub1;
                                }
                                else
                                {
                                    m_indexshowsplit[m_indexshowsplit.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_showsplit.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        // This prefix also matches index_subtitles lines, but the inner tests
                        // include the dot, so those lines are left to the index_subtitles block.
                        if (line.StartsWith("index_subtitle"))
                        {
                            if (line.StartsWith("index_subtitle.scrub"))
                            {
                                if (m_indexsubtitle == null)
                                {
                                    m_indexsubtitle = new Dictionary<int, string[]>();
                                    m_indexsubtitle[0] = sub1;
                                }
                                else
                                {
                                    m_indexsubtitle[m_indexsubtitle.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_subtitle.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_description"))
                        {
                            if (line.StartsWith("index_description.scrub"))
                            {
                                if (m_indexdescription == null)
                                {
                                    m_indexdescription = new Dictionary<int, string[]>();
                                    m_indexdescription[0] = sub1;
                                }
                                else
                                {
                                    m_indexdescription[m_indexdescription.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_description.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_director"))
                        {
                            if (line.StartsWith("index_director.scrub"))
                            {
                                if (m_indexdirector == null)
                                {
                                    m_indexdirector = new Dictionary<int, string[]>();
                                    m_indexdirector[0] = sub1;
                                }
                                else
                                {
                                    m_indexdirector[m_indexdirector.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_director.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_actor"))
                        {
                            if (line.StartsWith("index_actor.scrub"))
                            {
                                if (m_indexactor == null)
                                {
                                    m_indexactor = new Dictionary<int, string[]>();
                                    m_indexactor[0] = sub1;
                                }
                                else
                                {
                                    m_indexactor[m_indexactor.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_actor.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_presenter"))
                        {
                            if (line.StartsWith("index_presenter.scrub"))
                            {
                                if (m_indexpresenter == null)
                                {
                                    m_indexpresenter = new Dictionary<int, string[]>();
                                    m_indexpresenter[0] = sub1;
                                }
                                else
                                {
                                    m_indexpresenter[m_indexpresenter.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_presenter.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_producer"))
                        {
                            if (line.StartsWith("index_producer.scrub"))
                            {
                                if (m_indexproducer == null)
                                {
                                    m_indexproducer = new Dictionary<int, string[]>();
                                    m_indexproducer[0] = sub1;
                                }
                                else
                                {
                                    m_indexproducer[m_indexproducer.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_producer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_writer"))
                        {
                            if (line.StartsWith("index_writer.scrub"))
                            {
                                if (m_indexwriter == null)
                                {
                                    m_indexwriter = new Dictionary<int, string[]>();
                                    m_indexwriter[0] = sub1;
                                }
                                else
                                {
                                    m_indexwriter[m_indexwriter.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_writer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_composer"))
                        {
                            if (line.StartsWith("index_composer.scrub"))
                            {
                                if (m_indexcomposer == null)
                                {
                                    m_indexcomposer = new Dictionary<int, string[]>();
                                    m_indexcomposer[0] = sub1;
                                }
                                else
                                {
                                    m_indexcomposer[m_indexcomposer.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_composer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_commentator"))
                        {
                            if (line.StartsWith("index_commentator.scrub"))
                            {
                                if (m_indexcommentator == null)
                                {
                                    m_indexcommentator = new Dictionary<int, string[]>();
                                    m_indexcommentator[0] = sub1;
                                }
                                else
                                {
                                    m_indexcommentator[m_indexcommentator.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_commentator.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        // The explicit exclusion keeps index_ratingicon lines out of this block;
                        // the ratingicon block below handles them.
                        if ((line.StartsWith("index_rating")) && (!line.StartsWith("index_ratingicon")))
                        {
                            if (line.StartsWith("index_rating.scrub"))
                            {
                                if (m_indexrating == null)
                                {
                                    m_indexrating = new Dictionary<int, string[]>();
                                    m_indexrating[0] = sub1;
                                }
                                else
                                {
                                    m_indexrating[m_indexrating.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_rating.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_ratingicon"))
                        {
                            if (line.StartsWith("index_ratingicon.scrub"))
                            {
                                if (m_indexratingicon == null)
                                {
                                    m_indexratingicon = new Dictionary<int, string[]>();
                                    m_indexratingicon[0] = sub1;
                                }
                                else
                                {
                                    m_indexratingicon[m_indexratingicon.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_ratingicon.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_category"))
                        {
                            if (line.StartsWith("index_category.scrub"))
                            {
                                if (m_indexcategory == null)
                                {
                                    m_indexcategory = new Dictionary<int, string[]>();
                                    m_indexcategory[0] = sub1;
                                }
                                else
                                {
                                    m_indexcategory[m_indexcategory.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_category.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_productiondate"))
                        {
                            if (line.StartsWith("index_productiondate.scrub"))
                            {
                                if (m_indexproductiondate == null)
                                {
                                    m_indexproductiondate = new Dictionary<int, string[]>();
                                    m_indexproductiondate[0] = sub1;
                                }
                                else
                                {
                                    m_indexproductiondate[m_indexproductiondate.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_productiondate.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_starrating"))
                        {
                            if (line.StartsWith("index_starrating.scrub"))
                            {
                                if (m_indexstarrating == null)
                                {
                                    m_indexstarrating = new Dictionary<int, string[]>();
                                    m_indexstarrating[0] = sub1;
                                }
                                else
                                {
                                    m_indexstarrating[m_indexstarrating.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_starrating.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        // Lines named index_episode fill the episode-number dictionary.
                        if (line.StartsWith("index_episode"))
                        {
                            if (line.StartsWith("index_episode.scrub"))
                            {
                                if (m_indexepisodenum == null)
                                {
                                    m_indexepisodenum = new Dictionary<int, string[]>();
                                    m_indexepisodenum[0] = sub1;
                                }
                                else
                                {
                                    m_indexepisodenum[m_indexepisodenum.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_episode.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_showicon"))
                        {
                            if (line.StartsWith("index_showicon.scrub"))
                            {
                                if (m_indexshowicon == null)
                                {
                                    m_indexshowicon = new Dictionary<int, string[]>();
                                    m_indexshowicon[0] = sub1;
                                }
                                else
                                {
                                    m_indexshowicon[m_indexshowicon.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_showicon.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_videoaspect"))
                        {
                            if (line.StartsWith("index_videoaspect.scrub"))
                            {
                                if (m_indexvideoaspect == null)
                                {
                                    m_indexvideoaspect = new Dictionary<int, string[]>();
                                    m_indexvideoaspect[0] = sub1;
                                }
                                else
                                {
                                    m_indexvideoaspect[m_indexvideoaspect.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_videoaspect.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_videoquality"))
                        {
                            if (line.StartsWith("index_videoquality.scrub"))
                            {
                                if (m_indexvideoquality == null)
                                {
                                    m_indexvideoquality = new Dictionary<int, string[]>();
                                    m_indexvideoquality[0] = sub1;
                                }
                                else
                                {
                                    m_indexvideoquality[m_indexvideoquality.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_videoquality.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_subtitles"))
                        {
                            if (line.StartsWith("index_subtitles.scrub"))
                            {
                                if (m_indexsubtitles == null)
                                {
                                    m_indexsubtitles = new Dictionary<int, string[]>();
                                    m_indexsubtitles[0] = sub1;
                                }
                                else
                                {
                                    m_indexsubtitles[m_indexsubtitles.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_subtitles.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_premiere"))
                        {
                            if (line.StartsWith("index_premiere.scrub"))
                            {
                                if (m_indexpremiere == null)
                                {
                                    m_indexpremiere = new Dictionary<int, string[]>();
                                    m_indexpremiere[0] = sub1;
                                }
                                else
                                {
                                    m_indexpremiere[m_indexpremiere.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_premiere.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_previousshown"))
                        {
                            if (line.StartsWith("index_previousshown.scrub"))
                            {
                                if (m_indexpreviousshown == null)
                                {
                                    m_indexpreviousshown = new Dictionary<int, string[]>();
                                    m_indexpreviousshown[0] = sub1;
                                }
                                else
                                {
                                    m_indexpreviousshown[m_indexpreviousshown.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_previousshown.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_1"))
                        {
                            if (line.StartsWith("index_temp_1.scrub"))
                            {
                                if (m_indextemp_1 == null)
                                {
                                    m_indextemp_1 = new Dictionary<int, string[]>();
                                    m_indextemp_1[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_1[m_indextemp_1.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_temp_1.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_2"))
                        {
                            if (line.StartsWith("index_temp_2.scrub"))
                            {
                                if (m_indextemp_2 == null)
                                {
                                    m_indextemp_2 = new Dictionary<int, string[]>();
                                    m_indextemp_2[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_2[m_indextemp_2.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_temp_2.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_3"))
                        {
                            if (line.StartsWith("index_temp_3.scrub"))
                            {
                                if (m_indextemp_3 == null)
                                {
                                    m_indextemp_3 = new Dictionary<int, string[]>();
                                    m_indextemp_3[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_3[m_indextemp_3.Count] = sub1;
                                }

                            }
                            if (line.StartsWith("index_temp_3.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_4"))
                        {
                            if (line.StartsWith("index_temp_4.scrub"))
                            {
                                if (m_indextemp_4 == null)
                                {
                                    m_indextemp_4 = new Dictionary<int, string[]>();
                                    m_indextemp_4[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_4[m_indextemp_4.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_temp_4.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_5"))
                        {
                            if (line.StartsWith("index_temp_5.scrub"))
                            {
                                if (m_indextemp_5 == null)
                                {
                                    m_indextemp_5 = new Dictionary<int, string[]>();
                                    m_indextemp_5[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_5[m_indextemp_5.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_temp_5.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_temp_6"))
                        {
                            if (line.StartsWith("index_temp_6.scrub"))
                            {
                                if (m_indextemp_6 == null)
                                {
                                    m_indextemp_6 = new Dictionary<int, string[]>();
                                    m_indextemp_6[0] = sub1;
                                }
                                else
                                {
                                    m_indextemp_6[m_indextemp_6.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_temp_6.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("index_site_channel"))
                        {
                            if (line.StartsWith("index_site_channel.scrub"))
                            {
                                if (m_indexsitechannel == null)
                                {
                                    m_indexsitechannel = new Dictionary<int, string[]>();
                                    m_indexsitechannel[0] = sub1;
                                    // Only the first scrub line is checked for an alloc= list. The
                                    // text between 'alloc=' and the next ')' is split on commas,
                                    // so a first field like 'x(alloc=name,id)' gives the names
                                    // 'name' and 'id'.
                                    if (sub1[0].Contains("alloc="))
                                    {
                                        string alloc = sub1[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                        m_indexsitechannelallocs = alloc.Split(',');
                                    }

                                }
                                else
                                {
                                    m_indexsitechannel[m_indexsitechannel.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_site_channel.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }

                        if (line.StartsWith("index_site_id"))
                        {
                            if (line.StartsWith("index_site_id.scrub"))
                            {
                                if (m_indexsiteid == null)
                                {
                                    m_indexsiteid = new Dictionary<int, string[]>();
                                    m_indexsiteid[0] = sub1;
                                    // Same alloc= handling, applied to the site id rules and their
                                    // allocation names.
                                    if (sub1[0].Contains("alloc="))
                                    {
                                        string alloc = sub1[0].Split(new string[] { "alloc=", ")" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                        m_indexsiteidallocs = alloc.Split(',');
                                    }

                                }
                                else
                                {
                                    m_indexsiteid[m_indexsiteid.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("index_site_id.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        #endregion
                        #region scrub & modify, detail

                        // ** SHOW DETAIL PARSING **
                        if (line.StartsWith("stop"))
                        {
                            if (!line.StartsWith("stop.modify"))
                            {
                                m_stop = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // stop

                        if (line.StartsWith("duration"))
                        {
                            if (!line.StartsWith("duration.modify"))
                            {
                                m_duration = sub1;
                            }
                            else
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        } // duration

                        // subheader is cleared for every line of this group, so urlsubdetail
                        // headers hold only the latest headers line, and a later
                        // index_urlsubdetail.headers line also starts from empty. Only plain
                        // urlsubdetail.modify and .headers are special; every other line of the
                        // group, detail_urlsubdetail lines included, replaces the URL parts.
                        if ((line.StartsWith("urlsubdetail")) || (line.StartsWith("detail_urlsubdetail")))
                        {
                            subheader = "";
                            if ((line.StartsWith("urlsubdetail.modify")) || (line.StartsWith("urlsubdetail.headers")))
                            {
                                if (line.StartsWith("urlsubdetail.modify"))
                                {
                                    m_operations[m_operations.Count] = line;
                                }
                                if (line.StartsWith("urlsubdetail.headers"))
                                {
                                    foreach (string s in sub1)
                                    {
                                        subheader = (subheader + s + "|");
                                        m_urlsubdetailheaders = subheader.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                    }
                                }
                            } // urlsubdetail.modify + urlsubdetail.headers
                            else
                            {
                                m_urlsubdetail = sub1;
                            }
                        } // for urlsubdetail

                        // Detail elements accept a plain name or a detail_ prefix. Scrub lines of
                        // either form feed one dictionary and mark the file as needing detail
                        // pages; modify lines are stored under the plain name so later code sees
                        // one spelling.
                        if ((line.StartsWith("title")) || (line.StartsWith("detail_title")))
                        {
                            // titleoriginal lines also pass the outer test, so they are excluded
                            // before the scrub and modify checks.
                            if ((!line.StartsWith("titleoriginal")) && (!line.StartsWith("detail_titleoriginal")))
                            {
                                if ((line.StartsWith("title.scrub")) || (line.StartsWith("detail_title.scrub")))
                                {
                                    m_indexpageonly = false;
                                    if (m_title == null)
                                    {
                                        m_title = new Dictionary<int, string[]>();
                                        m_title[0] = sub1;
                                    }
                                    else
                                    {
                                        m_title[m_title.Count] = sub1;
                                    }
                                }
                                if ((line.StartsWith("title.modify")) || (line.StartsWith("detail_title.modify")))
                                {
                                    // 'detail_title.modify {...' is stored as 'title.modify {...',
                                    // the same form a plain title modify line has.
                                    m_operations[m_operations.Count] = line.Replace("detail_title.modify", "title.modify");
                                }
                            }
                        }

                        if ((line.StartsWith("titleoriginal"))  || (line.StartsWith("detail_titleoriginal")))
                        {
                            if ((line.StartsWith("titleoriginal.scrub")) || (line.StartsWith("detail_titleoriginal.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_titleoriginal == null)
                                {
                                    m_titleoriginal = new Dictionary<int, string[]>();
                                    m_titleoriginal[0] = sub1;
                                }
                                else
                                {
                                    m_titleoriginal[m_titleoriginal.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("titleoriginal.modify")) || (line.StartsWith("detail_titleoriginal.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_titleoriginal.modify", "titleoriginal.modify");
                            }
                        }
                        // subtitles lines pass this outer test too, but the inner prefixes include
                        // the dot, so they are only acted on by the subtitles block.
                        if ((line.StartsWith("subtitle")) || (line.StartsWith("detail_subtitle")))
                        {
                            if ((line.StartsWith("subtitle.scrub")) || (line.StartsWith("detail_subtitle.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_subtitle == null)
                                {
                                    m_subtitle = new Dictionary<int, string[]>();
                                    m_subtitle[0] = sub1;
                                }
                                else
                                {
                                    m_subtitle[m_subtitle.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("subtitle.modify")) || (line.StartsWith("detail_subtitle.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_subtitle.modify", "subtitle.modify");
                            }
                        }
                        if ((line.StartsWith("description")) || (line.StartsWith("detail_description")))
                        {
                            if ((line.StartsWith("description.scrub")) || (line.StartsWith("detail_description.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_description == null)
                                {
                                    m_description = new Dictionary<int, string[]>();
                                    m_description[0] = sub1;
                                }
                                else
                                {
                                    m_description[m_description.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("description.modify")) || (line.StartsWith("detail_description.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_description.modify", "description.modify");
                            }
                        }
                        if ((line.StartsWith("director")) || (line.StartsWith("detail_director")))
                        {
                            if ((line.StartsWith("director.scrub")) || (line.StartsWith("detail_director.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_director == null)
                                {
                                    m_director = new Dictionary<int, string[]>();
                                    m_director[0] = sub1;
                                }
                                else
                                {
                                    m_director[m_director.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("director.modify")) || (line.StartsWith("detail_director.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_director.modify", "director.modify");
                            }
                        }
                        if ((line.StartsWith("actor")) || (line.StartsWith("detail_actor")))
                        {
                            if ((line.StartsWith("actor.scrub")) || (line.StartsWith("detail_actor.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_actor == null)
                                {
                                    m_actor = new Dictionary<int, string[]>();
                                    m_actor[0] = sub1;
                                }
                                else
                                {
                                    m_actor[m_actor.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("actor.modify")) || (line.StartsWith("detail_actor.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_actor.modify", "actor.modify");
                            }
                        }
                        if ((line.StartsWith("presenter")) || (line.StartsWith("detail_presenter")))
                        {
                            if ((line.StartsWith("presenter.scrub")) || (line.StartsWith("detail_presenter.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_presenter == null)
                                {
                                    m_presenter = new Dictionary<int, string[]>();
                                    m_presenter[0] = sub1;
                                }
                                else
                                {
                                    m_presenter[m_presenter.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("presenter.modify")) || (line.StartsWith("detail_presenter.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_presenter.modify", "presenter.modify");
                            }
                        }
                        if ((line.StartsWith("producer")) || (line.StartsWith("detail_producer")))
                        {
                            if ((line.StartsWith("producer.scrub")) || (line.StartsWith("detail_producer.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_producer == null)
                                {
                                    m_producer = new Dictionary<int, string[]>();
                                    m_producer[0] = sub1;
                                }
                                else
                                {
                                    m_producer[m_producer.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("producer.modify")) || (line.StartsWith("detail_producer.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_producer.modify", "producer.modify");
                            }
                        }
                        if ((line.StartsWith("writer")) || (line.StartsWith("detail_writer")))
                        {
                            if ((line.StartsWith("writer.scrub")) || (line.StartsWith("detail_writer.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_writer == null)
                                {
                                    m_writer = new Dictionary<int, string[]>();
                                    m_writer[0] = sub1;
                                }
                                else
                                {
                                    m_writer[m_writer.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("writer.modify")) || (line.StartsWith("detail_writer.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_writer.modify", "writer.modify");
                            }
                        }
                        if ((line.StartsWith("composer")) || (line.StartsWith("detail_composer")))
                        {
                            if ((line.StartsWith("composer.scrub")) || (line.StartsWith("detail_composer.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_composer == null)
                                {
                                    m_composer = new Dictionary<int, string[]>();
                                    m_composer[0] = sub1;
                                }
                                else
                                {
                                    m_composer[m_composer.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("composer.modify")) || (line.StartsWith("detail_composer.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_composer.modify", "composer.modify");
                            }
                        }
                        if ((line.StartsWith("commentator")) || (line.StartsWith("detail_commentator")))
                        {
                            if ((line.StartsWith("commentator.scrub")) || (line.StartsWith("detail_commentator.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_commentator == null)
                                {
                                    m_commentator = new Dictionary<int, string[]>();
                                    m_commentator[0] = sub1;
                                }
                                else
                                {
                                    m_commentator[m_commentator.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("commentator.modify")) || (line.StartsWith("detail_commentator.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_commentator.modify", "commentator.modify");
                            }
                        }
                        // ratingicon lines pass the outer test, but the inner prefixes include the
                        // dot, so 'ratingicon.scrub' does not start with 'rating.scrub' and is
                        // handled only by the next block.
                        if ((line.StartsWith("rating")) || (line.StartsWith("detail_rating")))
                        {
                            if ((!line.StartsWith("ratingicon")) || (!line.StartsWith("detail_ratingicon")))
                            {
                                if ((line.StartsWith("rating.scrub")) || (line.StartsWith("detail_rating.scrub")))
                                {
                                    m_indexpageonly = false;
                                    if (m_rating == null)
                                    {
                                        m_rating = new Dictionary<int, string[]>();
                                        m_rating[0] = sub1;
                                    }
                                    else
                                    {
                                        m_rating[m_rating.Count] = sub1;
                                    }
                                }
                                if ((line.StartsWith("rating.modify")) || (line.StartsWith("detail_rating.modify")))
                                {
                                    m_operations[m_operations.Count] = line.Replace("detail_rating.modify", "rating.modify");
                                }
                            }
                        }
                        if ((line.StartsWith("ratingicon")) || (line.StartsWith("detail_ratingicon")))
                        {
                            if ((line.StartsWith("ratingicon.scrub")) || (line.StartsWith("detail_ratingicon.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_ratingicon == null)
                                {
                                    m_ratingicon = new Dictionary<int, string[]>();
                                    m_ratingicon[0] = sub1;
                                }
                                else
                                {
                                    m_ratingicon[m_ratingicon.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("ratingicon.modify")) || (line.StartsWith("detail_ratingicon.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_ratingicon.modify", "ratingicon.modify");
                            }
                        }
                        if ((line.StartsWith("category")) || (line.StartsWith("detail_category")))
                        {
                            if ((line.StartsWith("category.scrub")) || (line.StartsWith("detail_category.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_category == null)
                                {
                                    m_category = new Dictionary<int, string[]>();
                                    m_category[0] = sub1;
                                }
                                else
                                {
                                    m_category[m_category.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("category.modify")) || (line.StartsWith("detail_category.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_category.modify", "category.modify");
                            }
                        }
                        if ((line.StartsWith("productiondate")) || (line.StartsWith("detail_productiondate")))
                        {
                            if ((line.StartsWith("productiondate.scrub")) || (line.StartsWith("detail_productiondate.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_productiondate == null)
                                {
                                    m_productiondate = new Dictionary<int, string[]>();
                                    m_productiondate[0] = sub1;
                                }
                                else
                                {
                                    m_productiondate[m_productiondate.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("productiondate.modify")) || (line.StartsWith("detail_productiondate.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_productiondate.modify", "productiondate.modify");
                            }
                        }
                        if ((line.StartsWith("starrating")) || (line.StartsWith("detail_starrating")))
                        {
                            if ((line.StartsWith("starrating.scrub")) || (line.StartsWith("detail_starrating.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_starrating == null)
                                {
                                    m_starrating = new Dictionary<int, string[]>();
                                    m_starrating[0] = sub1;
                                }
                                else
                                {
                                    m_starrating[m_starrating.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("starrating.modify")) || (line.StartsWith("detail_starrating.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_starrating.modify", "starrating.modify");
                            }
                        }
                        if ((line.StartsWith("episode")) || (line.StartsWith("detail_episode")))
                        {
                            if ((line.StartsWith("episode.scrub")) || (line.StartsWith("detail_episode.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_episodenum == null)
                                {
                                    m_episodenum = new Dictionary<int, string[]>();
                                    m_episodenum[0] = sub1;
                                }
                                else
                                {
                                    m_episodenum[m_episodenum.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("episode.modify")) || (line.StartsWith("detail_episode.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_episode.modify", "episode.modify");
                            }
                        }
                        // Unlike the other detail scrubs, a showicon scrub does not clear
                        // m_indexpageonly.
                        if ((line.StartsWith("showicon")) || (line.StartsWith("detail_showicon")))
                        {
                            if ((line.StartsWith("showicon.scrub")) || (line.StartsWith("detail_showicon.scrub")))
                            {
                                if (m_showicon == null)
                                {
                                    m_showicon = new Dictionary<int, string[]>();
                                    m_showicon[0] = sub1;
                                }
                                else
                                {
                                    m_showicon[m_showicon.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("showicon.modify")) || (line.StartsWith("detail_showicon.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_showicon.modify", "showicon.modify");
                            }
                        }
                        if ((line.StartsWith("videoaspect")) || (line.StartsWith("detail_videoaspect")))
                        {
                            if ((line.StartsWith("videoaspect.scrub")) || (line.StartsWith("detail_videoaspect.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_videoaspect == null)
                                {
                                    m_videoaspect = new Dictionary<int, string[]>();
                                    m_videoaspect[0] = sub1;
                                }
                                else
                                {
                                    m_videoaspect[m_videoaspect.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("videoaspect.modify")) || (line.StartsWith("detail_videoaspect.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_videoaspect.modify", "videoaspect.modify");
                            }
                        }
                        if ((line.StartsWith("videoquality")) || (line.StartsWith("detail_videoquality")))
                        {
                            if ((line.StartsWith("videoquality.scrub")) || (line.StartsWith("detail_videoquality.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_videoquality == null)
                                {
                                    m_videoquality = new Dictionary<int, string[]>();
                                    m_videoquality[0] = sub1;
                                }
                                else
                                {
                                    m_videoquality[m_videoquality.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("videoquality.modify")) || (line.StartsWith("detail_videoquality.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_videoquality.modify", "videoquality.modify");
                            }
                        }
                        if ((line.StartsWith("subtitles")) || (line.StartsWith("detail_subtitles")))
                        {
                            if ((line.StartsWith("subtitles.scrub")) || (line.StartsWith("detail_subtitles.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_subtitles == null)
                                {
                                    m_subtitles = new Dictionary<int, string[]>();
                                    m_subtitles[0] = sub1;
                                }
                                else
                                {
                                    m_subtitles[m_subtitles.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("subtitles.modify")) || (line.StartsWith("detail_subtitles.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_subtitles.modify", "subtitles.modify");
                            }
                        }
                        if ((line.StartsWith("premiere")) || (line.StartsWith("detail_premiere")))
                        {
                            if ((line.StartsWith("premiere.scrub")) || (line.StartsWith("detail_premiere.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_premiere == null)
                                {
                                    m_premiere = new Dictionary<int, string[]>();
                                    m_premiere[0] = sub1;
                                }
                                else
                                {
                                    m_premiere[m_premiere.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("premiere.modify")) || (line.StartsWith("detail_premiere.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_premiere.modify", "premiere.modify");
                            }
                        }
                        if ((line.StartsWith("previousshown")) || (line.StartsWith("detail_previousshown")))
                        {
                            if ((line.StartsWith("previousshown.scrub")) || (line.StartsWith("detail_previousshown.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_previousshown == null)
                                {
                                    m_previousshown = new Dictionary<int, string[]>();
                                    m_previousshown[0] = sub1;
                                }
                                else
                                {
                                    m_previousshown[m_previousshown.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("previousshown.modify")) || (line.StartsWith("detail_previousshown.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_previousshown.modify", "previousshown.modify");
                            }
                        }
                        if ((line.StartsWith("temp_1")) || (line.StartsWith("detail_temp_1")))
                        {
                            if ((line.StartsWith("temp_1.scrub")) || (line.StartsWith("detail_temp_1.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_1 == null)
                                {
                                    m_temp_1 = new Dictionary<int, string[]>();
                                    m_temp_1[0] = sub1;
                                }
                                else
                                {
                                    m_temp_1[m_temp_1.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_1.modify")) || (line.StartsWith("detail_temp_1.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_1.modify", "temp_1.modify");
                            }
                        }
                        if ((line.StartsWith("temp_2")) || (line.StartsWith("detail_temp_2")))
                        {
                            if ((line.StartsWith("temp_2.scrub")) || (line.StartsWith("detail_temp_2.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_2 == null)
                                {
                                    m_temp_2 = new Dictionary<int, string[]>();
                                    m_temp_2[0] = sub1;
                                }
                                else
                                {
                                    m_temp_2[m_temp_2.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_2.modify")) || (line.StartsWith("detail_temp_2.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_2.modify", "temp_2.modify");
                            }
                        }
                        if ((line.StartsWith("temp_3")) || (line.StartsWith("detail_temp_3")))
                        {
                            if ((line.StartsWith("temp_3.scrub")) || (line.StartsWith("detail_temp_3.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_3 == null)
                                {
                                    m_temp_3 = new Dictionary<int, string[]>();
                                    m_temp_3[0] = sub1;
                                }
                                else
                                {
                                    m_temp_3[m_temp_3.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_3.modify")) || (line.StartsWith("detail_temp_3.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_3.modify", "temp_3.modify");
                            }
                        }
                        if ((line.StartsWith("temp_4")) || (line.StartsWith("detail_temp_4")))
                        {
                            if ((line.StartsWith("temp_4.scrub")) || (line.StartsWith("detail_temp_4.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_4 == null)
                                {
                                    m_temp_4 = new Dictionary<int, string[]>();
                                    m_temp_4[0] = sub1;
                                }
                                else
                                {
                                    m_temp_4[m_temp_4.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_4.modify")) || (line.StartsWith("detail_temp_4.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_4.modify", "temp_4.modify");
                            }
                        }
                        if ((line.StartsWith("temp_5")) || (line.StartsWith("detail_temp_5")))
                        {
                            if ((line.StartsWith("temp_5.scrub")) || (line.StartsWith("detail_temp_5.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_5 == null)
                                {
                                    m_temp_5 = new Dictionary<int, string[]>();
                                    m_temp_5[0] = sub1;
                                }
                                else
                                {
                                    m_temp_5[m_temp_5.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_5.modify")) || (line.StartsWith("detail_temp_5.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_5.modify", "temp_5.modify");
                            }
                        }
                        if ((line.StartsWith("temp_6")) || (line.StartsWith("detail_temp_6")))
                        {
                            if ((line.StartsWith("temp_6.scrub")) || (line.StartsWith("detail_temp_6.scrub")))
                            {
                                m_indexpageonly = false;
                                if (m_temp_6 == null)
                                {
                                    m_temp_6 = new Dictionary<int, string[]>();
                                    m_temp_6[0] = sub1;
                                }
                                else
                                {
                                    m_temp_6[m_temp_6.Count] = sub1;
                                }
                            }
                            if ((line.StartsWith("temp_6.modify")) || (line.StartsWith("detail_temp_6.modify")))
                            {
                                m_operations[m_operations.Count] = line.Replace("detail_temp_6.modify", "temp_6.modify");
                            }
                        }
                        // Subdetail elements have no alias: their modify lines are stored
                        // unchanged, and their scrub lines also clear m_indexpageonly. The
                        // titleoriginal exclusion works as for the index title.
                        if ((line.StartsWith("subdetail_title")) && (!line.StartsWith("subdetail_titleoriginal")))
                        {
                            if (line.StartsWith("subdetail_title.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtitle == null)
                                {
                                    m_subdetailtitle = new Dictionary<int, string[]>();
                                    m_subdetailtitle[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtitle[m_subdetailtitle.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_title.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_titleoriginal"))
                        {
                            if (line.StartsWith("subdetail_titleoriginal.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtitleoriginal == null)
                                {
                                    m_subdetailtitleoriginal = new Dictionary<int, string[]>();
                                    m_subdetailtitleoriginal[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtitleoriginal[m_subdetailtitleoriginal.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_titleoriginal.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_subtitle"))
                        {
                            if (line.StartsWith("subdetail_subtitle.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailsubtitle == null)
                                {
                                    m_subdetailsubtitle = new Dictionary<int, string[]>();
                                    m_subdetailsubtitle[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailsubtitle[m_subdetailsubtitle.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_subtitle.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_description"))
                        {
                            if (line.StartsWith("subdetail_description.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetaildescription == null)
                                {
                                    m_subdetaildescription = new Dictionary<int, string[]>();
                                    m_subdetaildescription[0] = sub1;
                                }
                                else
                                {
                                    m_subdetaildescription[m_subdetaildescription.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_description.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_director"))
                        {
                            if (line.StartsWith("subdetail_director.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetaildirector == null)
                                {
                                    m_subdetaildirector = new Dictionary<int, string[]>();
                                    m_subdetaildirector[0] = sub1;
                                }
                                else
                                {
                                    m_subdetaildirector[m_subdetaildirector.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_director.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_actor"))
                        {
                            if (line.StartsWith("subdetail_actor.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailactor == null)
                                {
                                    m_subdetailactor = new Dictionary<int, string[]>();
                                    m_subdetailactor[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailactor[m_subdetailactor.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_actor.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_presenter"))
                        {
                            if (line.StartsWith("subdetail_presenter.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailpresenter == null)
                                {
                                    m_subdetailpresenter = new Dictionary<int, string[]>();
                                    m_subdetailpresenter[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailpresenter[m_subdetailpresenter.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_presenter.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_producer"))
                        {
                            if (line.StartsWith("subdetail_producer.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailproducer == null)
                                {
                                    m_subdetailproducer = new Dictionary<int, string[]>();
                                    m_subdetailproducer[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailproducer[m_subdetailproducer.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_producer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_writer"))
                        {
                            if (line.StartsWith("subdetail_writer.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailwriter == null)
                                {
                                    m_subdetailwriter = new Dictionary<int, string[]>();
                                    m_subdetailwriter[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailwriter[m_subdetailwriter.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_writer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_composer"))
                        {
                            if (line.StartsWith("subdetail_composer.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailcomposer == null)
                                {
                                    m_subdetailcomposer = new Dictionary<int, string[]>();
                                    m_subdetailcomposer[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailcomposer[m_subdetailcomposer.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_composer.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_commentator"))
                        {
                            if (line.StartsWith("subdetail_commentator.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailcommentator == null)
                                {
                                    m_subdetailcommentator = new Dictionary<int, string[]>();
                                    m_subdetailcommentator[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailcommentator[m_subdetailcommentator.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_commentator.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        // subdetail_ratingicon lines are kept out here and handled by their own
                        // block.
                        if ((line.StartsWith("subdetail_rating")) && (!line.StartsWith("subdetail_ratingicon")))
                        {
                            if (line.StartsWith("subdetail_rating.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailrating == null)
                                {
                                    m_subdetailrating = new Dictionary<int, string[]>();
                                    m_subdetailrating[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailrating[m_subdetailrating.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_rating.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_ratingicon"))
                        {
                            if (line.StartsWith("subdetail_ratingicon.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailratingicon == null)
                                {
                                    m_subdetailratingicon = new Dictionary<int, string[]>();
                                    m_subdetailratingicon[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailratingicon[m_subdetailratingicon.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_ratingicon.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_category"))
                        {
                            if (line.StartsWith("subdetail_category.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailcategory == null)
                                {
                                    m_subdetailcategory = new Dictionary<int, string[]>();
                                    m_subdetailcategory[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailcategory[m_subdetailcategory.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_category.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_productiondate"))
                        {
                            if (line.StartsWith("subdetail_productiondate.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailproductiondate == null)
                                {
                                    m_subdetailproductiondate = new Dictionary<int, string[]>();
                                    m_subdetailproductiondate[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailproductiondate[m_subdetailproductiondate.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_productiondate.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_starrating"))
                        {
                            if (line.StartsWith("subdetail_starrating.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailstarrating == null)
                                {
                                    m_subdetailstarrating = new Dictionary<int, string[]>();
                                    m_subdetailstarrating[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailstarrating[m_subdetailstarrating.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_starrating.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_episode"))
                        {
                            if (line.StartsWith("subdetail_episode.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailepisodenum == null)
                                {
                                    m_subdetailepisodenum = new Dictionary<int, string[]>();
                                    m_subdetailepisodenum[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailepisodenum[m_subdetailepisodenum.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_episode.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        // subdetail_showicon scrubs, like showicon, leave m_indexpageonly as it
                        // is.
                        if (line.StartsWith("subdetail_showicon"))
                        {
                            if (line.StartsWith("subdetail_showicon.scrub"))
                            {
                                if (m_subdetailshowicon == null)
                                {
                                    m_subdetailshowicon = new Dictionary<int, string[]>();
                                    m_subdetailshowicon[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailshowicon[m_subdetailshowicon.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_showicon.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_videoaspect"))
                        {
                            if (line.StartsWith("subdetail_videoaspect.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailvideoaspect == null)
                                {
                                    m_subdetailvideoaspect = new Dictionary<int, string[]>();
                                    m_subdetailvideoaspect[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailvideoaspect[m_subdetailvideoaspect.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_videoaspect.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_videoquality"))
                        {
                            if (line.StartsWith("subdetail_videoquality.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailvideoquality == null)
                                {
                                    m_subdetailvideoquality = new Dictionary<int, string[]>();
                                    m_subdetailvideoquality[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailvideoquality[m_subdetailvideoquality.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_videoquality.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_subtitles"))
                        {
                            if (line.StartsWith("subdetail_subtitles.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailsubtitles == null)
                                {
                                    m_subdetailsubtitles = new Dictionary<int, string[]>();
                                    m_subdetailsubtitles[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailsubtitles[m_subdetailsubtitles.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_subtitles.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_premiere"))
                        {
                            if (line.StartsWith("subdetail_premiere.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailpremiere == null)
                                {
                                    m_subdetailpremiere = new Dictionary<int, string[]>();
                                    m_subdetailpremiere[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailpremiere[m_subdetailpremiere.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_premiere.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_previousshown"))
                        {
                            if (line.StartsWith("subdetail_previousshown.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailpreviousshown == null)
                                {
                                    m_subdetailpreviousshown = new Dictionary<int, string[]>();
                                    m_subdetailpreviousshown[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailpreviousshown[m_subdetailpreviousshown.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_previousshown.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_1"))
                        {
                            if (line.StartsWith("subdetail_temp_1.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_1 == null)
                                {
                                    m_subdetailtemp_1 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_1[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_1[m_subdetailtemp_1.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_1.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_2"))
                        {
                            if (line.StartsWith("subdetail_temp_2.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_2 == null)
                                {
                                    m_subdetailtemp_2 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_2[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_2[m_subdetailtemp_2.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_2.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_3"))
                        {
                            if (line.StartsWith("subdetail_temp_3.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_3 == null)
                                {
                                    m_subdetailtemp_3 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_3[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_3[m_subdetailtemp_3.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_3.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_4"))
                        {
                            if (line.StartsWith("subdetail_temp_4.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_4 == null)
                                {
                                    m_subdetailtemp_4 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_4[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_4[m_subdetailtemp_4.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_4.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_5"))
                        {
                            if (line.StartsWith("subdetail_temp_5.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_5 == null)
                                {
                                    m_subdetailtemp_5 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_5[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_5[m_subdetailtemp_5.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_5.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        if (line.StartsWith("subdetail_temp_6"))
                        {
                            if (line.StartsWith("subdetail_temp_6.scrub"))
                            {
                                m_indexpageonly = false;
                                if (m_subdetailtemp_6 == null)
                                {
                                    m_subdetailtemp_6 = new Dictionary<int, string[]>();
                                    m_subdetailtemp_6[0] = sub1;
                                }
                                else
                                {
                                    m_subdetailtemp_6[m_subdetailtemp_6.Count] = sub1;
                                }
                            }
                            if (line.StartsWith("subdetail_temp_6.modify"))
                            {
                                m_operations[m_operations.Count] = line;
                            }
                        }
                        #endregion

                        #region loops & scope
                        // Loop lines are stored in order. Because the '}' was cut off, a line
                        // written '...|end}' now ends with '|end', which marks a count CalcLoopEnd
                        // must work out.
                        if (line.StartsWith("loop"))
                        {
                            m_operations[m_operations.Count] = line;
                            if (line.EndsWith("|end"))
                            {
                                has_loop = true;
                            }
                        }
                        // end_loop markers stay in place until CalcLoopEnd has used them as count
                        // limits.
                        if (line.StartsWith("end_loop"))
                        {
                            m_operations[m_operations.Count] = line;
                        }
                        // Both 'scope' and 'scope.range' lines start with 'scope', and either one
                        // makes AddScope run after the scan; end_scope lines do not match this
                        // prefix.
                        if (line.StartsWith("scope"))
                        {
                            m_operations[m_operations.Count] = line;
                            sites_scope = true;
                        }
                        // end_scope markers bound an 'end' range for AddScope and are removed at
                        // the end of construction.
                        if (line.StartsWith("end_scope"))
                        {
                            m_operations[m_operations.Count] = line;
                        }
                        #endregion
                    } // not empty
                } // line not comment
            } // end while line!=null loop

            // adding scopes after parsing is required
            if (m_stop != null || m_duration != null)
            { if (m_indexurlshow != null) m_hasdetailstop = true; }

            // The order of these steps matters: AddScope and CalcLoopEnd need the marker lines
            // that the last step removes, VerifyIni checks scope values including the ones
            // AddScope inserted, and ConvertIniCommands sees clear commands after scopes were
            // added. Just before this, HasDetailStop is set when a stop or duration rule exists
            // together with index_urlshow.
            if (sites_scope) { AddScope(ini_file,u); }
            // determine correct number count for loop
            if (has_loop) { CalcLoopEnd(m_operations,ini_file,u); }
            VerifyIni("scope", ini_file, u);
            m_operations = ConvertIniCommands(m_operations, u);
            { Dictionary<int, string> ops = m_operations; m_operations = new Dictionary<int, string>(); 
                {
                    // Copies the operations into a new dictionary with keys 0, 1, 2 and onward,
                    // leaving out end_ markers and scope.range lines. For example a scope.range
                    // line, one modify line and end_scope become a single entry 0 holding the
                    // modify line with its scope inserted.
                    int j = 0; foreach (string op in ops.Values) { if (!op.StartsWith("end_") && !op.StartsWith("scope.range")) { m_operations.Add(j, op); j++; } }
                } 
            }
        }

 		/// <summary>
 		/// Rewrites each clear command as a remove command on the element: 'x.modify {clear("a")'
 		/// becomes 'x.modify {remove("a" type=element)|0', and a bare 'x.modify {clear' becomes
 		/// 'x.modify {remove(type=element)|0'. ops is changed in place and returned; its keys must
 		/// run from 0 to Count-1.
 		/// </summary>
 		public Dictionary<int, string> ConvertIniCommands(Dictionary<int, string> ops , Utils u)
		{
			for(int i = 0; i < ops.Keys.Count ;i++)
             {
                string op = ops[i];
                 if (op.Contains("{clear"))
                 {
                     op = op.Replace("{clear","{remove");
                    // Since AddScope runs first, a bare clear may already carry '(scope=...)', and
                    // then ' type=element' goes inside that group, before the last ')' of the
                    // line.
                    if (op.Contains("("))
                        op = op.Insert(op.LastIndexOf(")")," type=element") + "|0";
                    else
                        op = op + "(type=element)|0";
                    ops[i] = op;
                 }
			}
			return ops;
		}

		 /// <summary>
		 /// Checks operation lines for a known scope value and only writes warnings through u.Log;
		 /// m_operations is not changed here. 'scope' is the only check handled.
		 /// </summary>
		 private void VerifyIni(string what, string ini_file, Utils u)
		{
			int i;
			string op, scope;
            switch (what)
            {
                case "scope":
                    for (i = 0; i < m_operations.Keys.Count; i++)
                    {
                        op = m_operations[i];
                        if (op.Contains("scope="))
                        {
                            // Adding a space before every ')' gives the value an end marker:
                            // '(scope=splitindex)' becomes '(scope=splitindex )', so the text from
                            // 'scope=' up to the next space is 'scope=splitindex' and the value is
                            // 'splitindex'.
                            scope = op.Replace(")", " )");
                            int start = scope.IndexOf("scope=");
                            scope = scope.Substring(start, scope.IndexOf(" ", start) - start).Split('=')[1];
                            // Seven scope names are accepted; any other is logged together with
                            // the file name and the operation line.
                            if (scope != "urlindex" & scope != "datelogo" &
                                    scope != "splitindex" & scope != "indexshowdetails" &
                                    scope != "showdetails" & scope != "showsubdetails" &
                                    scope != "channellist")
                            {
                                u.Log("\nWarning! Invalid scope setting -- " + scope + " -- detected in :");
                                u.Log("\t" + ini_file);
                                u.Log("\t" + op + "}");
                                u.Log("This Scope setting will be ignored!");
                            }
                        }
                    }
                    break;
            }
        }

		/// <summary>
		/// Spreads the scope of each scope.range line onto the .modify and loop operations that
		/// follow it. The range is either a number or 'end', which counts those operations up to
		/// the next end_scope. An operation with no scope gets one inserted, one with a different
		/// scope= has it replaced and a warning logged, and one with the same scope is left alone;
		/// each of these uses up one unit of range.
		/// </summary>
		private void AddScope(string ini_file, Utils u)
		{
			int range = 0;
			bool range_flag = false;
			string scope = "";

            // Walks the operations once in key order; each scope.range line starts a new range and
            // replaces the scope text, even if the previous range was not used up.
            for (int i = 0; i < m_operations.Keys.Count; i++)
            {
                string op = m_operations[i];
                if (op.StartsWith("scope.range"))
                {
                    range_flag = true;

                    string range_s = "";
                    //check range (x / end)
                    if (!int.TryParse(op.Split('|')[1], out range))
                    { 
                        //if not an integer ==> it is 'end' or a 'mistake'
                        range_s = op.Split('|')[1];
                        // For 'end' the range is the number of .modify and loop lines between this
                        // line and the next end_scope. TryParse has already set range to 0, so
                        // counting starts from zero.
                        if (range_s == "end")
                        {
                            // "end" ==> calculate range is up to end_scope!
                            string opz;
                            int z = i + 1;
                            do
                            {
                                opz = m_operations[z];
                                if (opz.Contains(".modify") || opz.StartsWith("loop"))
                                    { range++; }
                                z++;
                            }
                            while (!opz.StartsWith("end_scope"));
                        }
                    }
                    
                    // For 'scope.range {(splitindex)|end' the text after '{' is '(splitindex)|end'
                    // and the part between '(' and ')' is 'splitindex', giving 'scope=splitindex'.
                    // With no parentheses the Split index throws and the scope is left empty.
                    try { scope = op.Split('{')[1]; scope = scope.Split('(', ')')[1]; } catch { scope = ""; }
                    
                    if (scope != "") { scope = "scope=" + scope; }
                }
                // A count of 0 or an unreadable count still gives the next one operation the
                // scope, because the test allows range 0; range then drops to -1 and this test
                // blocks further changes until another scope.range line.
                if (range_flag && (range >= 0))
                {
                    // Lines other than .modify and loop lines, including end_scope and end_loop,
                    // pass through without using up range.
                    if (op.Contains(".modify") || op.StartsWith("loop"))
                    {
                        if (op.Contains("scope="))
                        {
                            string oscope = op.Replace(")", " )");
                            int start = oscope.IndexOf("scope=");
                            oscope = oscope.Substring(start, oscope.IndexOf(" ", start) - start);
                            range--;
                            if (oscope != scope)
                            {
                                m_operations[i] = op.Replace(oscope, scope);
                                u.Log("\nWarning! Conflicting scope setting detected in :");
                                u.Log("\t" + ini_file);
                                u.Log("\t" + op + "}");
                                u.Log("Replaced by " + scope);
                            }
                        }
                        else
                        {
                            int pos = op.IndexOf("(");
                            if (pos != -1)
                            {
                                // When 'debug' follows the '(', the scope goes after it, so
                                // '(debug type=x)' becomes '(debug scope=s type=x)'. Otherwise it
                                // goes right after the '(' followed by a space.
                                if (op.IndexOf("debug") > pos) { pos = op.IndexOf("debug") + 5;}
                                m_operations[i] = op.Insert(pos + 1, scope + " ");
                                range--;
                            }
                            else
                            {
                                // Without '(' the scope is added as its own group before the first
                                // '|', or at the end of the line: 'x.modify {clear|a' becomes
                                // 'x.modify {clear(scope=s)|a'.
                                pos = op.IndexOf("|");
                                if (pos == -1) { pos = op.Length; }
                                m_operations[i] = op.Insert(pos, "(" + scope + ")");
                                range--;
                            }
                        }
                        if (range == 0) { range_flag = false; }
                    }
                }
           }
        }

		/// <summary>
		/// Turns loop lines that end in '|end' into a fixed count of the .modify lines up to the
		/// next end_loop; numeric counts are left alone. It works on the dictionary passed in,
		/// which the constructor passes as m_operations, and runs after AddScope.
		/// </summary>
		public void CalcLoopEnd(Dictionary<int, string> ops, string ini_file , Utils u)
        {
            int i = 0;
            int j = -1;
            // Each loop line is handled in its own pass, and its computed count is written back in
            // that same pass.
            for (int k = 0; k < ops.Keys.Count; k++)
            {
                string op = ops[k];
                if (op.StartsWith("loop"))
                {
                    string loop_s = "";
                    // A numeric count is left as it stands. i holds that parsed value, but j stays
                    // -1, so nothing is rewritten.
                    if (!int.TryParse(op.Split('|')[1], out i))
                    {
                        //if not an integer ==> it is 'end' or a 'mistake'
                        j = k;
                        loop_s = op.Split('|')[1];
                        // TryParse failure has already set i to 0, so the count starts at zero.
                        // With two .modify lines before end_loop, '|end' becomes '|2'.
                        if (loop_s == "end")
                        {
                            // "end" ==> calculate number of loops up to the "end_loop" command!
                            string opz;
                            int z = k + 1;
                            do
                            {
                                // Scanning starts just after the loop line; loop lines inside are
                                // not counted, but .modify lines are, and the first end_loop met
                                // ends the count.
                                opz = ops[z];
                                if (opz.Contains(".modify"))
                                    { i++; }
                                z++;
                            }
                            while (!opz.StartsWith("end_loop") && z < ops.Keys.Count);
                            // Running out of operations without an end_loop logs an error and sets
                            // the count to 0, which the replace below writes as '|0'.
                            if (!opz.StartsWith("end_loop") && z == ops.Keys.Count)
                            {
                                Console.WriteLine("\nError in " + ini_file);
                                Console.WriteLine("see logfile for details\n\n");
                                u.Log("\nError! loop without 'end_loop' on found in :");
                                u.Log("\t" + ini_file);
                                u.Log("\tLoop statement disabled!!\n");
                                i = 0;
                            }
                        }
                    }
                }
                // j marks a loop line whose count was just computed.
                if (j >= 0)
                {
                    ops[j] = ops[j].Replace("|end", "|" + i.ToString());
                    j = -1;
                }
            }
        }

		/// <summary>
		/// Reads cookie text in the tab- or space-separated cookie file layout, where fields 0, 2,
		/// 3, 4, 5 and 6 are domain, path, secure flag, expiry in epoch seconds, name and value.
		/// Only lines whose domain contains the site URL or one of the extra domains become
		/// cookies. When a line is dropped or an expiry is moved, the file is rewritten from the
		/// kept lines after being copied to '.old'.
		/// </summary>
		private CookieCollection ReadCookies(string cookies, string site, Utils u)
		{
			CookieCollection ccfull = new CookieCollection();
			string sline = "";
			bool fileneedsupdate = false;
			char[] delimiters = {'\t', ' '};
		
			StringReader sr = new StringReader(cookies);
			//refresh the cookie if encountered old file
			StringWriter strwr = new StringWriter();
			// The rewritten text starts with these header lines, then each kept cookie line
			// followed by a blank line.
			strwr.WriteLine("#  Internet Explorer cookie file, exported for Netscape browsers.");
			strwr.WriteLine("#  Updated by WG++ " + DateTime.Now.ToShortDateString());
			strwr.WriteLine();

			while ((sline = sr.ReadLine()) != null) 
			{
				// Comment and empty lines are skipped and are not copied into the rewritten text.
				if( !sline.StartsWith("#") && sline != "" ) 
				{
					string[] explodedcookie = sline.Split(delimiters);

					bool foundcookie = false;
					// Contains is a substring test, so any domain field containing the site URL or
					// an extra domain matches.
					if (explodedcookie[0].Contains(m_siteurl))
						foundcookie = true;
					if (m_cookiedomains != null)
					{
						foreach (string cookiedomain in m_cookiedomains)
						{
							if (explodedcookie[0].Contains(cookiedomain))
								foundcookie = true;
						}
					}

					if (foundcookie) 
					{
						Cookie c = new Cookie();
						c.Name = explodedcookie[5].Trim();
						c.Domain = explodedcookie[0].Trim();
						c.Path = explodedcookie[2].Trim();
						
						// Only the exact strings TRUE and FALSE set Secure; any other text leaves
						// the Cookie default.
						if (explodedcookie[3] == "TRUE")
							c.Secure = true;
						if (explodedcookie[3] == "FALSE")
							c.Secure = false;

						// Expiry seconds, with any fraction after '.' dropped, are turned into
						// ticks by multiplying by 10,000,000 and adding the tick count at the
						// epoch.
						DateTime dt = DateTime.FromBinary(System.Convert.ToInt64(explodedcookie[4].Split('.')[0])*10000000+621355968000000000);
						DateTime now =  DateTime.Now;
						// The expiry is compared with the clock shifted by the site offset, the
						// same shift applied elsewhere through m_offset.
						DateTime timenow = now.Add(-m_offset);

						// An expiry of '0' is never treated as expired and sets no Expires. An
						// expired cookie is kept with an expiry one day from now in memory, while
						// its line in the file gets a value seven days from now.
						if ((explodedcookie[4] != "0" ) && (dt < timenow))
						{
							dt = DateTime.Now.Add(TimeSpan.FromDays(1));
							u.Log("Warning : a Cookie from " + m_siteurl + " is expired!");
							u.Log("The program will attempt to correct this.");
							u.Log("In case of remaining problems, refresh the cookiefile " + m_loadcookie);
							DateTime future = dt.Add(TimeSpan.FromDays(6));
							// Converts back to epoch seconds for the rewritten line, the inverse
							// of the read formula.
							long longfuture = (future.Ticks - 621355968000000000) /10000000;
							// Both replacements run so the new value is written whichever
							// separator surrounds the expiry field.
							sline = sline.Replace("\t" + explodedcookie[4] + "\t", "\t" + longfuture.ToString() + "\t");
							sline = sline.Replace(" " + explodedcookie[4] + " ", " " + longfuture.ToString() + " ");
							fileneedsupdate = true;
						}

						if (explodedcookie[4] != "0") { c.Expires = dt; }
						c.Value = explodedcookie[6].Trim();
					
						ccfull.Add(c);
						strwr.WriteLine(sline);
						strwr.WriteLine();
					}
					else
					{
						// A line for another domain is left out of the rewritten text, which
						// forces the rewrite.
						fileneedsupdate = true;
					}
				}
			}
			if (fileneedsupdate)
			{
				string newcookies = strwr.ToString();
				// The previous file is kept as '.old', overwriting any earlier copy, before the
				// new text replaces it.
				File.Copy(Program.ConfigIniLogPath + m_loadcookie, Program.ConfigIniLogPath + m_loadcookie + ".old", true);
				File.WriteAllText(Program.ConfigIniLogPath + m_loadcookie, newcookies);
			}
			return ccfull;
		}

		/// <summary>
		/// Appends one 'element ...' line per failure to m_status and returns the whole accumulated
		/// text.
		/// </summary>
		private string status(Exception e, string element)
		{
			if (m_status == null) 
				m_status = "element " + element + ": " + e.ToString();
			else 
				m_status = m_status + "\nelement " + element + ": " + e.ToString();
			
			return m_status;
		}

		/// <summary>
		/// Decides whether url may be fetched under the host's robots rules. The host part is cut
		/// from url, its robots file is cached in a 'robots' folder under the configuration path
		/// and fetched again when older than 30 days, and CheckRobotsFile then tests the path.
		/// </summary>
		public bool  CheckRobots (string url , Config config)
        {
            string robots = "";
            string usep = Path.DirectorySeparatorChar.ToString();
            string robotsPath = Program.ConfigIniLogPath + "robots";
            // The cache folder is created on first use.
            if (!Directory.Exists(robotsPath)) { Directory.CreateDirectory(robotsPath); }

            string[] exurl = url.Split(new string[] {"//"},StringSplitOptions.RemoveEmptyEntries); 
            if (exurl.Length > 2)
			{
				url = "";
				for (int j = 0; j < exurl.Length; j++)
				{
					if (j != 0)
						url = url + exurl[j] + "/";
					else
						url = url + exurl[j] + "//";
				}
			}
			url = url.Replace("//","$$");
			if (!url.EndsWith("/"))
                url = url + "/";
            
			string robotsurl = url.Substring(0,url.IndexOf("/")).Replace("$$","//");
			string robotsfile = robotsPath + usep + robotsurl.Substring(robotsurl.IndexOf("//") + 2) + ".robots";
			bool getfile = false;
			
			if (File.Exists(robotsfile)) 
			{ getfile = true; }

			// update robots file if file is older that 30 days
			if (getfile) 
			{
				// Age is measured from the file's creation time; older than 30 days means delete
				// and fetch again.
				DateTime robotsfiletimestamp = File.GetCreationTime(robotsfile);
				if ((DateTime.Now - robotsfiletimestamp) > TimeSpan.FromDays(30))
				{
					File.Delete(robotsfile);
					getfile = false;
				}
			}
			
			if (!getfile) 
			{
                Grab r = new Grab();
                // The fetched text is cached as is when it contains 'disallow:'. Otherwise a small
                // default with one empty Disallow for every agent is written, which
                // CheckRobotsFile reads as allowing everything.
                robots = r.FetchHtmlPage(new string[] { robotsurl + "/robots.txt" }, "robots", this,"", config, new Utils(config, true));
                if (robots == "" || !robots.ToLower().Contains("disallow:"))
                { robots = "# No data!\n# Dummy robots-data created by LorveTro+Plus:\n\nUser-agent: *\nDisallow:"; }
                
                // Written as UTF-8 with replacement fallbacks, so characters that cannot be
                // encoded become '(?)' instead of throwing. The file is opened for append, but at
                // this point it is either absent or was just deleted.
                using (StreamWriter sw = new StreamWriter(robotsfile, true, Encoding.GetEncoding("UTF-8", new EncoderReplacementFallback("(?)"), new DecoderReplacementFallback("(error)"))))
                {
                    sw.WriteLine(robots);
                    sw.Flush();
                    sw.Close();
                }
			}
			
			// The URL passed on has its '//' restored and ends in '/'.
			return CheckRobotsFile(robotsfile,url.Replace("$$","//"),robotsurl,config);
		}

		/// <summary>
		/// Scans the robots text block by block, split on 'user-agent'. Blocks for '*' or the
		/// configured agent are read for disallow rules; any matching rule makes the result false
		/// and nothing turns it back to true.
		/// </summary>
		private bool CheckRobotsFile (string robotsfile, string url, string robotsurl, Config config)
		{
			bool urlfree = true;
			Encoding fileEncoding = Encoding.GetEncoding("utf-8");
			
			// Lowercasing lets 'User-agent' and 'Disallow' match whatever their case in the file.
			string robots = File.ReadAllText(robotsfile, fileEncoding).ToLower();
			string[] robotsbots = robots.Split(new string[] { "user-agent"}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string robotsbot in robotsbots)
			{
				// A block starting with '#', such as the comment header ahead of the first
				// user-agent in the default text, is skipped.
				if (! robotsbot.StartsWith("#"))
				{
					// The first line of the block, with ':' removed and trimmed, is the agent
					// name.
					string useragent = robotsbot.Split('\n')[0].Replace(":","").Trim();
					if (useragent == "*" || useragent == config.UserAgent)
					{
						// Splitting on 'disallow' and newlines leaves each rule value as a piece
						// starting with ':'. Piece 0 is the rest of the agent line, and other
						// lines that do not start with ':' are passed over.
						string[] spider = robotsbot.Split(new string[] { "disallow", "\n"}, StringSplitOptions.RemoveEmptyEntries);

						for (int i =1 ; i < spider.Length; i++)
						{
							// TrimStart with an empty array removes leading white space.
							if (spider[i].TrimStart(new char[] {}).StartsWith(":"))
							{
								// Text after '#' is dropped, a trailing '*' is removed, and a
								// remaining single '*' splits the rule into a prefix and a part
								// that must also appear. Rules with more than one inner '*' match
								// nothing here.
								string disallow = spider[i].Split('#')[0].Replace(":","").Trim();
								if (disallow.EndsWith("*"))
								    disallow = disallow.Substring(0,disallow.Length-1);
								string[] disallowz = disallow.Split('*');
								// The path is url with the robots URL removed, for example
								// '/private/page/'. A rule '/private/' blocks any path starting
								// with it; '/search*q=' blocks paths starting with '/search' that
								// also contain 'q='. An empty rule blocks nothing.
								if ( disallowz.Length == 1)
								{
									//check if the url is completelly free
									if ( disallow != "" && url.Replace(robotsurl,"").StartsWith(disallow))
										urlfree = false;
								}
								else if (disallowz.Length == 2)
								{
								    //check if the url is free, specified by a * url string
									if ( disallow != ""  
									    && url.Replace(robotsurl,"").StartsWith(disallowz[0]) 
									    && url.Replace(robotsurl,"").Contains(disallowz[1]))
										urlfree = false;
								}
							} //end disallow line
						} //end for each line of command
					} //end if useragent = current or * robots-type
				} //end if robotsbot not comment
			} //end for foreach robot found
			
			return urlfree;
		}

		/// <summary>
		/// Builds the index page URL for one channel, day and page. It first works out the date
		/// style from urldate.format and, on page 1, the subpage values from subpage.format, then
		/// produces the date text and page text and joins them with the url_index parts. Much of
		/// this is kept in fields between calls, so page 1 must be built before later pages, and
		/// list date formats rely on day 0 being built first.
		/// </summary>
		public string UrlBuilder(ChannelToUpdate chan, int day, int pagenbr, bool subpage, Scrub scrub)
		{
			string eindurl = "";
			string eindurldate = "";

                Utils u = new Utils();
                // Without urldate.format a day counter starting at 0 is used, so the date text is
                // the day number itself.
                if (m_dateformat == null)
					m_dateformat = new string[] {"daycounter","0"};

			// Once a list format has switched to a sublist, this block is skipped so the sublist's
			// type and culture stay in force for later days.
			if ( !m_dateformatlistswitch || day == 0) //if urldate.format = list, evaluate first day always!
			{
				m_dateformattype = m_dateformat[0].Split('(')[0].Trim();
				m_datestring = m_dateformat[1];
				// datenumber: the second field names the number style (vba, unix, java or ticks)
				// and an optional third field shifts the date by hours; an unreadable shift counts
				// as 0.
				if ( m_dateformattype == "datenumber")
				{
					m_datenumberoffset = TimeSpan.FromHours(0);
					m_datenumbertype = m_dateformat[1].ToLower();
					if (m_dateformat.Length == 3)
					{
						double doff;
						if (!double.TryParse(m_dateformat[2], out doff))
						{
							doff = 0;
						}
						m_datenumberoffset = TimeSpan.FromHours(doff);
					}
				}
				m_datecultureinfo = m_cultureinfo;
				// A third field is otherwise a culture name, except for list and datenumber
				// formats and weekday end markers containing '=last'.
				if (m_dateformat.Length == 3 && m_dateformat[0] != "list" && m_dateformat[0] != "datenumber" && ! m_dateformat[2].Contains("=last"))
				{
					// set the culture to be used based on the dateformat value given
					m_datecultureinfo = new CultureInfo(m_dateformat[2]);
				}
			}
			string subpagedate = "";

			// Subpage settings are read only on page 1 and kept for the following pages.
			if (subpage && pagenbr == 1)
			{
				SubPageFormatType = m_pageformat[0].Trim();
				// number and letter formats take a leading text from field 1 and a start value
				// from field 2.
				if (!SubPageFormatType.StartsWith("list"))
				{
					SubPageLeadString = m_pageformat[1];
					SubPageFormat = m_pageformat[2];
				}
                else
                {
                    SubPageFormatType = "list";
                    int count = 0;
                    // A generated list needs step= before count= in field 0: 'list(step=20
                    // count=3)' splits into 'list(', '20 ', '3' and gives count 3, step 20. With a
                    // start of 0 from field 1 the values are 0, 20 and 40. A start that does not
                    // compose to an integer is logged and treated as 0.
                    if (m_pageformat[0].Contains("step=") && m_pageformat[0].Contains("count="))
                    {
                        string[] delstep = { "step=", "count=", ")" };
                        count = int.Parse(m_pageformat[0].Split(delstep, StringSplitOptions.None)[2]);
                        m_subpagelist = new string[count];
                        int step = int.Parse(m_pageformat[0].Split(delstep, StringSplitOptions.None)[1]);
                        int s;
                        if (!int.TryParse(scrub.Compose(m_pageformat[1], false), out s))
                        {
                            u.Log("Subpage string composer:"); u.Log("Warning : Cannot parse " + m_pageformat[1] + " to an integer value"); s = 0;
                        }
                        for (int z = 0; z < count; z++)
                        {
                            m_subpagelist[z] = (s + z * step).ToString();
                        }
                    }
                    else
                    {
                        // Otherwise each later field, passed through scrub.Compose, is one page's
                        // value in order.
                        count = m_pageformat.Length - 1;
                        m_subpagelist = new string[count];
                        for (int z = 1; z < m_pageformat.Length; z++)
                        {
                            m_subpagelist[z - 1] = scrub.Compose(m_pageformat[z], false);
                        }
                    }
                }
			}
			
			bool repeatdate = false;
			switch (SubPageFormatType)
			{
				case "number":
					// number: page n gets start + n - 1 after the leading text, so lead 'p=' and
					// start '0' give 'p=0' on page 1 and 'p=2' on page 3.
					int number = pagenbr + int.Parse(SubPageFormat) - 1;
					subpagedate = SubPageLeadString + number.ToString();
					repeatdate = false;
					break;
				case "letter":
					// letter: the start letter moves on by one per page, so start 'a' gives 'c' on
					// page 3.
					char letter = SubPageFormat.ToCharArray()[0];
					int l = 1;
					while (l < pagenbr)
					{
						letter++;
						l++;
					}
					subpagedate = SubPageLeadString + letter.ToString();
					repeatdate = false;
					break;
				case "list":
					// list: page n takes entry n - 1 of the list built on page 1; a page past the
					// end of the list throws.
					subpagedate = m_subpagelist[pagenbr-1];
					                   break;
				default:
					break;
			}
			
			do
			{
				// The date switch repeats only when a list entry opens a '{' sublist; the repeat
				// pass runs the case named by the new type, and the daycounter, datestring,
				// weekdaynumber and weekdayname cases clear the flag.
				switch (DateFormatType)
				{
					case "daycounter":
                        // Day counter: start value plus day, so start '1' on day 2 gives '3'.
                        int date = day + int.Parse(DateString);
						eindurldate = date.ToString();
						repeatdate = false;
						break;
					case "datestring":
						// The format comes from field 1 plus the list offset, with '/' escaped so
						// it stays a literal slash instead of the culture's date separator. Inside
						// a list the last entry may still carry a '}', which is cut off.
						m_datestring = m_dateformat[1 + m_listoffset].Replace("/", @"\/");
						if (m_dateformat[0] == "list") 
						{ 
							if (m_datestring.EndsWith("}")) m_datestring = m_datestring.Substring(0,m_datestring.LastIndexOf("}"));
						}
						// The date is today plus day, formatted with the date culture.
						eindurldate = DateTime.Today.AddDays(day).ToString(DateString, DateCultureInfo);
						repeatdate = false;
						break;
					case "datenumber":
						// ticks since 01/01/0001
						long days = ((DateTime.Now.Add(-m_offset)).Date.Add(DateNumberOffset).Add(TimeSpan.FromDays(day))).Ticks;
						// ticks at 01/01/1970
						long edays = 621355968000000000;
						// days holds ticks for the site-adjusted date at midnight plus
						// DateNumberOffset and day whole days. unix divides the ticks since the
						// epoch by 10,000,000 for seconds and java by 10,000 for milliseconds, so
						// a date one day after the epoch gives 86400 and 86400000; ticks uses the
						// raw count. An unknown style leaves the date text empty.
						switch (m_datenumbertype)
						{
							case "vba":
								// vba counts whole days from the base date in the expression, adds
								// 2 and then day, so a site date ten days after that base gives 12
								// on day 0. It does not use DateNumberOffset.
								long vbadays = ((DateTime.Now.Add(-m_offset)).Date - new DateTime(1900, 1, 1) + TimeSpan.FromDays(2)).Days + day;
								eindurldate = vbadays.ToString();
								break;
							case "unix":
								eindurldate = (((days - edays) / 10000000)).ToString();
								break;
							case "java":
								eindurldate = ((days - edays) / 10000).ToString();
								break;
							case "ticks":
								eindurldate = days.ToString();
								break;
							default:
								break;
						}
						break;
					case "weekdaynumber":
						// Weekday number of the target day plus the offset in field 1, wrapped
						// past 6: offset 1 on a Saturday (6) gives 7, which wraps to 0.
						int dayofweek = (int)(DateTime.Today.AddDays(day).DayOfWeek) + int.Parse(DateString);
						if (dayofweek > 6) { dayofweek = dayofweek - 7; }
						eindurldate = dayofweek.ToString();
						repeatdate = false;
						break;
					case "weekdayname":
						// Sunday is mapped to 7 so Monday to Sunday read fields 1 to 7, shifted by
						// the list offset inside a list; the Sunday name in a list may carry the
						// closing '}', which is cut off.
						dayofweek = (int)(DateTime.Today.AddDays(day).DayOfWeek);
						if (dayofweek == 0) { dayofweek = 7; }
						eindurldate = m_dateformat[dayofweek + m_listoffset];
						if (m_dateformat[0] == "list" && dayofweek == 7) 
						{ 
							if (eindurldate.EndsWith("}")) eindurldate = eindurldate.Substring(0,eindurldate.LastIndexOf("}"));
						}
						repeatdate = false;
						break;
					case "list":
						// Each day takes its own list entry, field day + 1. An entry starting a
						// '{' sublist switches the type to its text without '{', takes the next
						// entry as the date string and the one after as an optional culture,
						// records day + 1 as the offset and repeats the switch. For fields
						// 'list|{datestring|dd.MM|de-DE}' on day 0 the type becomes datestring
						// with format 'dd.MM' and culture 'de-DE'.
						if (m_dateformat[day + 1].Contains("{"))
						{
							m_dateformattype = m_dateformat[day + 1].Replace("{", "");
							m_dateformatlistswitch = true;
							m_datestring = m_dateformat[day + 2].Replace("/", @"\/").Replace("}", "");
							// A missing entry or an unknown culture name is ignored and the
							// earlier date culture is kept.
							try { m_datecultureinfo = new CultureInfo(m_dateformat[day + 3].Replace("}", "")); }
							catch { ; }
							m_listoffset = day + 1;
							repeatdate = true;
						}
						else
						{
							eindurldate = m_dateformat[day + 1];
						}
						break;
					default:
						break;
				}
			} while (repeatdate);

			if (! repeatdate)
			{
				// Joins url_index fields from element 1 on; channel, urldate and subpage are
				// replaced by the channel's site id, the date text and the page text, and every
				// other field is copied as it is. Fields 'u|base/|channel|/|urldate' with site id
				// '7' and date '3' give 'base/7/3'.
				for (int j = 1; j < m_urlindex.Length; j++)
				{
					if (m_urlindex[j] != "channel" && m_urlindex[j] != "urldate" && m_urlindex[j] != "subpage")
					{
						eindurl = eindurl + m_urlindex[j];
					}
					else if (m_urlindex[j] == "channel")
					{
						eindurl = eindurl + chan.Site_Id;
					}
					else if (m_urlindex[j] == "urldate")
					{
						eindurl = eindurl + eindurldate;
					}
					else if (m_urlindex[j] == "subpage")
					{
						eindurl = eindurl + subpagedate;
					}
				}
			}

			// Stores this day's date text in the channel's UrlDate under the day index, even when
			// the URL itself does not use it.
			chan.UrlDate[day] = eindurldate;
			return eindurl;
		}
	}
}
