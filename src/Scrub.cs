/*
 * Holds every value scraped for one program at three levels (the index listing, the show-details
 * page and the subdetail page) and fills the two detail levels from page text. ScrubShowDetails
 * and ScrubSubDetails first store the page in Page. For each field they then set ElementName and
 * pass the page and that field's scrub strings to GetMultiElement, which joins the matches of
 * several pattern sets with "|". Once every field is filled, the operations configured for that
 * level run over the results. Encoding, culture, time offset and Config sit in static fields, so
 * each new Scrub replaces them for every instance.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Globalization;

namespace LorveTro
{
  /// <summary>
  /// The Scrub object contains all scrubbed info for a program
  /// </summary>
  partial class Scrub
    {
    #region Constructors

    /// <summary>
      /// Standard constructor
      /// </summary>
    public Scrub() { }

    /// <summary>
    /// Alternative constructor
    /// </summary>
    public Scrub(Config cnf, ChannelToUpdate ctu, Encoding e, CultureInfo c)
      {
        // Config is static, so this assignment changes the value seen by every Scrub instance, not
        // only this one.
        config = cnf;
        // This is plain concatenation and adds no path separator, so ConfigIniLogPath must already
        // end with one for the file name to land inside that folder.
        HtmlSource = cnf.ConfigIniLogPath + "html.source.htm";
        // Wraps the single given encoding in a one-element array, so it has the same Encoding[]
        // type as the list the other constructor takes from the channel's scrub strings.
        encoder = new Encoding[1];
        encoder[0] = e;

        // Like encoder, cultinfo is static. This constructor sets neither timeoffset nor m_silent.
        // timeoffset keeps whatever an earlier construction stored, or TimeSpan.Zero if none did,
        // and m_silent stays false.
        cultinfo = c;

        // Replaces the empty ChannelToUpdate created by the field initializer.
        m_channeltoupdate = ctu;
      }

    /// <summary>
    /// Used by the main LorveTro engin to store all scrubbed values from a program
    /// </summary>
    /// <param name="ctu">ChanneltoUpdate object</param>
    /// <param name="Silent">show status or not</param>
    public Scrub(Config cnf,ChannelToUpdate ctu, bool Silent)
      {
        // Builds m_urlindex as the "|"-joined list of the channel's index URLs. The field starts
        // as "", so each += prepends a separator: {"a","b"} gives "|a|b", which is trimmed below
        // to "a|b". A null UrlIndex leaves it as "".
        if (ctu.UrlIndex != null)
          foreach (string url in ctu.UrlIndex)
            {
              m_urlindex += "|" + url;
            }
        // Strips one leading separator, and the next line strips one trailing separator, which
        // covers an empty last entry: {"a",""} gives "|a|", then "a|", then "a". Only one
        // character is removed at each end, so an empty entry in the middle still leaves "||".
        if (m_urlindex.StartsWith("|")) m_urlindex = m_urlindex.Substring(1);
        if (m_urlindex.EndsWith("|")) m_urlindex = m_urlindex.Substring(0, m_urlindex.Length - 1);

        m_silent = Silent;
        // Same concatenation as in the other constructor: ConfigIniLogPath needs its own trailing
        // separator.
        HtmlSource = cnf.ConfigIniLogPath + "html.source.htm";
        config = cnf;
        // Encoder, culture and offset come from the channel's scrub strings. They are written to
        // static fields and stay shared by all Scrub instances until the next constructor call
        // replaces them.
        encoder = ctu.ScrubStrings.Encoder;
        cultinfo = ctu.ScrubStrings.CultureInfo;
        timeoffset = ctu.ScrubStrings.Offset;

        m_channeltoupdate = ctu;

        // Seeds the Previous values before the first program is handled. The times become "0:00"
        // and the temp slots a single space rather than "", so none of them is empty from the
        // start.
        PreviousStart = "0:00";
        PreviousStop = "0:00";
        PreviousDuration = "0:00";
        PreviousIndexTemp_1 = " ";
        PreviousIndexTemp_2 = " ";
        PreviousIndexTemp_3 = " ";
        PreviousIndexTemp_4 = " ";
        PreviousIndexTemp_5 = " ";
        PreviousIndexTemp_6 = " ";

        PreviousTemp_1 = " ";
        PreviousTemp_2 = " ";
        PreviousTemp_3 = " ";
        PreviousTemp_4 = " ";
        PreviousTemp_5 = " ";
        PreviousTemp_6 = " ";
        PreviousSubdetailTemp_1 = " ";
        PreviousSubdetailTemp_2 = " ";
        PreviousSubdetailTemp_3 = " ";
        PreviousSubdetailTemp_4 = " ";
        PreviousSubdetailTemp_5 = " ";
        PreviousSubdetailTemp_6 = " ";
      }
    #endregion

    #region Public Methods

    /// <summary>
    /// Clears the individual details of a program on the details level (bot not the generic ones)
    /// </summary>
    public void ClearDetails()
      {
        // Resets the per-program fields from the details and subdetail pages, plus the alternative
        // stop and duration. It leaves the index fields, m_urlsubdetail, Date, UrlIndex and every
        // Previous value untouched, so those survive into the next program.
        m_stopalternative = "";
        m_durationalternative = "";
        m_title = "";
        m_titleoriginal = "";
        m_titlelanguage = "";
        m_subtitle = "";
        m_description = "";
        m_director = "";
        m_actor = "";
        m_presenter = "";
        m_producer = "";
        m_writer = "";
        m_composer = "";
        m_commentator = "";
        m_category = "";
        m_rating = "";
        m_ratingicon = "";
        m_productiondate = "";
        m_starrating = "";
        m_episodenum = "";
        m_showicon = "";
        m_videoaspect = "";
        m_videoquality = "";
        m_subtitles = "";
        m_premiere = "";
        m_previousshown = "";
        m_temp_1 = "";
        m_temp_2 = "";
        m_temp_3 = "";
        m_temp_4 = "";
        m_temp_5 = "";
        m_temp_6 = "";
        m_subdetailtitle = "";
        m_subdetailtitleoriginal = "";
        m_subdetailtitlelanguage = "";
        m_subdetailsubtitle = "";
        m_subdetaildescription = "";
        m_subdetaildirector = "";
        m_subdetailactor = "";
        m_subdetailpresenter = "";
        m_subdetailproducer = "";
        m_subdetailwriter = "";
        m_subdetailcomposer = "";
        m_subdetailcommentator = "";
        m_subdetailcategory = "";
        m_subdetailrating = "";
        m_subdetailratingicon = "";
        m_subdetailproductiondate = "";
        m_subdetailstarrating = "";
        m_subdetailepisodenum = "";
        m_subdetailshowicon = "";
        m_subdetailvideoaspect = "";
        m_subdetailvideoquality = "";
        m_subdetailsubtitles = "";
        m_subdetailpremiere = "";
        m_subdetailpreviousshown = "";
        m_subdetailtemp_1 = "";
        m_subdetailtemp_2 = "";
        m_subdetailtemp_3 = "";
        m_subdetailtemp_4 = "";
        m_subdetailtemp_5 = "";
        m_subdetailtemp_6 = "";
      }

    /// <summary>
    /// returns the combined values of a list of items
    /// </summary>
    public string GetMultiElement(string show, Dictionary<int, string[]> s)
      {
        // Combines the results of several pattern sets. Each entry of s goes to GetElements with
        // the same page, empty results are dropped and the rest are joined with "|". Example:
        // results "News", "" and "Sport" give "News|Sport". A null s, or one where no set matches,
        // returns "".
        string rv = "";
        string tmp;

        if (s != null)
          for (int i = 0; i < s.Count; i++)
            {
              tmp = GetElements(show, s[i], true);
              if (tmp != "")
                {
                  if (rv == "")
                    rv = tmp;
                  else
                    rv += "|" + tmp;
                }
            }
        // Removes a leading "|", which can only occur when the first non-empty result itself began
        // with one; separators added in the loop never come first.
        if (rv.StartsWith("|")) rv = rv.Substring(1);
        return rv;
      }

    /// <summary>
    /// Scrubs the subdetails web page
    /// </summary>
    public void ScrubSubDetails(string show, SiteIni scrubstrings)
      {
        // Page is set to the subdetail page before any field is read, so it refers to this page
        // for everything called below.
        SubdetailPage = show;
        Page = SubdetailPage;

        // ElementName is set before each GetMultiElement call and names the field being scrubbed.
        // Keep each assignment paired with its call, because the value is current only until the
        // next assignment.
        ElementName = "subdetail_title";
        m_subdetailtitle = GetMultiElement(show, scrubstrings.SubdetailTitle);

        ElementName = "subdetail_titleoriginal";
        m_subdetailtitleoriginal = GetMultiElement(show, scrubstrings.SubdetailTitleOriginal);

        // The language code is looked up only when an original title was found. It defaults to
        // "xx" when the first pattern of the first set has no "lang=" marker.
        if (m_subdetailtitleoriginal != "")
          {
            m_subdetailtitlelanguage = "xx";
            // Reads the first string of key 0. If it contains "lang=", the two characters after
            // the marker become the code, so "lang=de" gives "de". If fewer than two characters
            // follow the marker, Substring throws ArgumentOutOfRangeException.
            string s = scrubstrings.SubdetailTitleOriginal[0][0];
            if (s.Contains("lang="))
              m_subdetailtitlelanguage = s.Substring(s.IndexOf("lang=") + "lang=".Length, 2);
          }

        ElementName = "subdetail_subtitle";
        m_subdetailsubtitle = GetMultiElement(show, scrubstrings.SubdetailSubTitle);

        ElementName = "subdetail_description";
        m_subdetaildescription = GetMultiElement(show, scrubstrings.SubdetailDescription);

        ElementName = "subdetail_director";
        m_subdetaildirector = GetMultiElement(show, scrubstrings.SubdetailDirector);

        ElementName = "subdetail_actor";
        m_subdetailactor = GetMultiElement(show, scrubstrings.SubdetailActor);

        ElementName = "subdetail_presenter";
        m_subdetailpresenter = GetMultiElement(show, scrubstrings.SubdetailPresenter);

        ElementName = "subdetail_producer";
        m_subdetailproducer = GetMultiElement(show, scrubstrings.SubdetailProducer);

        ElementName = "subdetail_writer";
        m_subdetailwriter = GetMultiElement(show, scrubstrings.SubdetailWriter);

        ElementName = "subdetail_composer";
        m_subdetailcomposer = GetMultiElement(show, scrubstrings.SubdetailComposer);

        ElementName = "subdetail_commentator";
        m_subdetailcommentator = GetMultiElement(show, scrubstrings.SubdetailCommentator);

        ElementName = "subdetail_category";
        m_subdetailcategory = GetMultiElement(show, scrubstrings.SubdetailCategory);

        ElementName = "subdetail_rating";
        m_subdetailrating = GetMultiElement(show, scrubstrings.SubdetailRating);

        ElementName = "subdetail_ratingicon";
        m_subdetailratingicon = GetMultiElement(show, scrubstrings.SubdetailRatingIcon);

        ElementName = "subdetail_productiondate";
        // Kept in a local so an empty match can skip ExtractProductionDate and store "" directly.
        string dato = GetMultiElement(show, scrubstrings.SubdetailProductionDate);

        if (dato != "")
          {
            m_subdetailproductiondate = ExtractProductionDate(dato);
          }
        else
          m_subdetailproductiondate = "";

        ElementName = "subdetail_starrating";
        m_subdetailstarrating = GetMultiElement(show, scrubstrings.SubdetailStarRating);

        ElementName = "subdetail_episodenum";
        m_subdetailepisodenum = GetMultiElement(show, scrubstrings.SubdetailEpisodeNum);

        ElementName = "subdetail_showicon";
        m_subdetailshowicon = GetMultiElement(show, scrubstrings.SubdetailShowIcon);

        ElementName = "subdetail_videoaspect";
        m_subdetailvideoaspect = GetMultiElement(show, scrubstrings.SubdetailVideoAspect);

        ElementName = "subdetail_videoquality";
        m_subdetailvideoquality = GetMultiElement(show, scrubstrings.SubdetailVideoQuality);

        ElementName = "subdetail_subtitles";
        m_subdetailsubtitles = GetMultiElement(show, scrubstrings.SubdetailSubtitles);

        ElementName = "subdetail_premiere";
        m_subdetailpremiere = GetMultiElement(show, scrubstrings.SubdetailPremiere);

        ElementName = "previousshown";
        m_subdetailpreviousshown = GetMultiElement(show, scrubstrings.SubdetailPreviousShown);

        ElementName = "subdetail_temp_1";
        m_subdetailtemp_1 = GetMultiElement(show, scrubstrings.SubdetailTemp_1);

        ElementName = "subdetail_temp_2";
        m_subdetailtemp_2 = GetMultiElement(show, scrubstrings.SubdetailTemp_2);

        ElementName = "subdetail_temp_3";
        m_subdetailtemp_3 = GetMultiElement(show, scrubstrings.SubdetailTemp_3);

        ElementName = "subdetail_temp_4";
        m_subdetailtemp_4 = GetMultiElement(show, scrubstrings.SubdetailTemp_4);

        ElementName = "subdetail_temp_5";
        m_subdetailtemp_5 = GetMultiElement(show, scrubstrings.SubdetailTemp_5);

        ElementName = "subdetail_temp_6";
        m_subdetailtemp_6 = GetMultiElement(show, scrubstrings.SubdetailTemp_6);

        // Operations run only after every subdetail field is filled, so they work on the finished
        // values. SelectedOperations picks the "showsubdetails" entries, and ScrubOperations
        // applies them at the "subdetail" level.
        if (scrubstrings.Operations.Count > 0)
          {
            Dictionary<int, string> ops = SelectedOperations("showsubdetails", scrubstrings.Operations);

            ScrubOperations(ops, "subdetail", false, false);
          }
      }

    /// <summary>
    /// Scrubs the showdetails web page
    /// </summary>
    public void ScrubShowDetails(string show, SiteIni scrubstrings)
      {
        // Follows the same flow as ScrubSubDetails but writes the detail fields, and reads three
        // single-pattern values first.
        ShowPage = show;
        Page = ShowPage;

        ElementName = "urlsubdetail";
        // These three values call GetElements directly with one pattern set instead of looping
        // over several sets through GetMultiElement.
        m_urlsubdetail = GetElements(show, scrubstrings.SubdetailUrl, true);

        ElementName = "stopalternative";
        m_stopalternative = GetElements(show, scrubstrings.Stop, true);

        ElementName = "durationalternative";
        m_durationalternative = GetElements(show, scrubstrings.Duration, true);

        ElementName = "title";
        m_title = GetMultiElement(show, scrubstrings.Title);

        ElementName = "titleoriginal";
        m_titleoriginal = GetMultiElement(show, scrubstrings.TitleOriginal);

        // Same language rule as for the subdetail title: "xx" unless the first pattern carries
        // "lang=" followed by two characters.
        if (m_titleoriginal != "")
          {
            m_titlelanguage = "xx";
            string s = scrubstrings.TitleOriginal[0][0];
            if (s.Contains("lang="))
              m_titlelanguage = s.Substring(s.IndexOf("lang=") + "lang=".Length, 2);
          }

        ElementName = "subtitle";
        m_subtitle = GetMultiElement(show, scrubstrings.SubTitle);

        ElementName = "description";
        m_description = GetMultiElement(show, scrubstrings.Description);

        ElementName = "director";
        m_director = GetMultiElement(show, scrubstrings.Director);

        ElementName = "actor";
        m_actor = GetMultiElement(show, scrubstrings.Actor);

        ElementName = "presenter";
        m_presenter = GetMultiElement(show, scrubstrings.Presenter);

        ElementName = "producer";
        m_producer = GetMultiElement(show, scrubstrings.Producer);

        ElementName = "writer";
        m_writer = GetMultiElement(show, scrubstrings.Writer);

        ElementName = "composer";
        m_composer = GetMultiElement(show, scrubstrings.Composer);

        ElementName = "commentator";
        m_commentator = GetMultiElement(show, scrubstrings.Commentator);

        ElementName = "category";
        m_category = GetMultiElement(show, scrubstrings.Category);

        ElementName = "rating";
        m_rating = GetMultiElement(show, scrubstrings.Rating);

        ElementName = "ratingicon";
        m_ratingicon = GetMultiElement(show, scrubstrings.RatingIcon);

        ElementName = "productiondate";
        string dato = GetMultiElement(show, scrubstrings.ProductionDate);

        // An empty production-date match bypasses ExtractProductionDate and clears the field.
        if (dato != "")
          {
            m_productiondate = ExtractProductionDate(dato);
          }
        else
          m_productiondate = "";

        ElementName = "starrating";
        m_starrating = GetMultiElement(show, scrubstrings.StarRating);

        ElementName = "episodenum";
        m_episodenum = GetMultiElement(show, scrubstrings.EpisodeNum);

        ElementName = "showicon";
        m_showicon = GetMultiElement(show, scrubstrings.ShowIcon);

        ElementName = "videoaspect";
        m_videoaspect = GetMultiElement(show, scrubstrings.VideoAspect);

        ElementName = "videoquality";
        m_videoquality = GetMultiElement(show, scrubstrings.VideoQuality);

        ElementName = "subtitles";
        m_subtitles = GetMultiElement(show, scrubstrings.Subtitles);

        ElementName = "premiere";
        m_premiere = GetMultiElement(show, scrubstrings.Premiere);

        ElementName = "previousshown";
        m_previousshown = GetMultiElement(show, scrubstrings.PreviousShown);

        ElementName = "temp_1";
        m_temp_1 = GetMultiElement(show, scrubstrings.Temp_1);

        ElementName = "temp_2";
        m_temp_2 = GetMultiElement(show, scrubstrings.Temp_2);

        ElementName = "temp_3";
        m_temp_3 = GetMultiElement(show, scrubstrings.Temp_3);

        ElementName = "temp_4";
        m_temp_4 = GetMultiElement(show, scrubstrings.Temp_4);

        ElementName = "temp_5";
        m_temp_5 = GetMultiElement(show, scrubstrings.Temp_5);

        ElementName = "temp_6";
        m_temp_6 = GetMultiElement(show, scrubstrings.Temp_6);

        // Runs last so the operations see every detail field. Entries filtered by "showdetails"
        // are applied at the "detail" level.
        if (scrubstrings.Operations.Count > 0)
          {
            Dictionary<int, string> ops = SelectedOperations("showdetails", scrubstrings.Operations);

            ScrubOperations(ops, "detail", false, false);
          }
      }

    #endregion Public Methods

    #region Public Attributes

    /// <summary>
    /// Read-only. Only the constructor that takes the Silent flag sets it, so it is false for
    /// instances built by the other constructors.
    /// </summary>
    public bool Silent
      {
        get { return m_silent; }
      }

    /// <summary>
    /// The channel whose scrub strings were used to build this instance. The setter swaps it
    /// without touching the static encoder, culture or offset already taken from it.
    /// </summary>
    public ChannelToUpdate ChannelToUpdate
      {
        get { return m_channeltoupdate; }
        set { m_channeltoupdate = value; }
      }

    /// <summary>
    /// Holds the "|"-joined index URLs built in the constructor. The setter replaces the whole
    /// joined string.
    /// </summary>
    public string UrlIndex
      {
        get { return m_urlindex; }
        set { m_urlindex = value; }
      }

    public string SubPageVar
      {
        get { return m_subpagevar; }
        set { m_subpagevar = value; }
      }

    public string IndexShowsplit
      {
        get { return m_indexshowsplit; }
      }

    public string UrlShow
      {
        get { return m_urlshow; }
      }

    public string IndexUrlSub
      {
        get { return m_indexurlsubdetail; }
      }

    public string UrlChannelLogo
      {
        get { return m_urlchannellogo; }
      }

    /// <summary>
    /// Index-level values. Their getters are read-only from outside, so only code inside Scrub
    /// writes the backing fields; Date is the one exception with a setter.
    /// </summary>
    public string Date { get { return m_date; } set { m_date = value; } }
    public string Start { get { return m_start; } }
    public string Stop { get { return m_stop; } }
    public string Duration { get { return m_duration; } }
    public string IndexTitle { get { return m_indextitle; } }
    public string IndexTitleOriginal { get { return m_indextitleoriginal; } }
    public string IndexTitleLanguage { get { return m_indextitlelanguage; } }
    public string IndexVariableElement { get { return m_indexvariableelement; } }
    public string IndexSubTitle { get { return m_indexsubtitle; } }
    public string IndexDescription { get { return m_indexdescription; } }
    public string IndexDirector { get { return m_indexdirector; } }
    public string IndexActor { get { return m_indexactor; } }
    public string IndexPresenter { get { return m_indexpresenter; } }
    public string IndexProducer { get { return m_indexproducer; } }
    public string IndexWriter { get { return m_indexwriter; } }
    public string IndexComposer { get { return m_indexcomposer; } }
    public string IndexCommentator { get { return m_indexcommentator; } }
    public string IndexCategory { get { return m_indexcategory; } }
    public string IndexRating { get { return m_indexrating; } }
    public string IndexRatingIcon { get { return m_indexratingicon; } }
    public string IndexProductionDate { get { return m_indexproductiondate; } }
    public string IndexStarRating { get { return m_indexstarrating; } }
    public string IndexEpisodeNum { get { return m_indexepisodenum; } }
    public string IndexShowIcon { get { return m_indexshowicon; } }
    public string IndexVideoAspect { get { return m_indexvideoaspect; } }
    public string IndexVideoQuality { get { return m_indexvideoquality; } }
    public string IndexSubtitles { get { return m_indexsubtitles; } }
    public string IndexPremiere { get { return m_indexpremiere; } }
    public string IndexPreviousShown { get { return m_indexpreviousshown; } }
    public string IndexTemp_1 { get { return m_indextemp_1; } }
    public string IndexTemp_2 { get { return m_indextemp_2; } }
    public string IndexTemp_3 { get { return m_indextemp_3; } }
    public string IndexTemp_4 { get { return m_indextemp_4; } }
    public string IndexTemp_5 { get { return m_indextemp_5; } }
    public string IndexTemp_6 { get { return m_indextemp_6; } }
    public string IndexSiteChannel { get { return m_indexsitechannel; } }
    public string IndexSiteId { get { return m_indexsiteid; } }

    /// <summary>
    /// Show-details values filled by ScrubShowDetails. All of them except UrlSub are reset to "" by
    /// ClearDetails.
    /// </summary>
    public string StopAlternative { get { return m_stopalternative; } }
    public string DurationAlternative { get { return m_durationalternative; } }
    public string UrlSub { get { return m_urlsubdetail; } }
    public string Title { get { return m_title; } }
    public string TitleOriginal { get { return m_titleoriginal; } }
    public string TitleLanguage { get { return m_titlelanguage; } }
    public string SubTitle { get { return m_subtitle; } }
    public string Description { get { return m_description; } }
    public string Director { get { return m_director; } }
    public string Actor { get { return m_actor; } }
    public string Presenter { get { return m_presenter; } }
    public string Producer { get { return m_producer; } }
    public string Writer { get { return m_writer; } }
    public string Composer { get { return m_composer; } }
    public string Commentator { get { return m_commentator; } }
    public string Category { get { return m_category; } }
    public string Rating { get { return m_rating; } }
    public string RatingIcon { get { return m_ratingicon; } }
    public string ProductionDate { get { return m_productiondate; } }
    public string StarRating { get { return m_starrating; } }
    public string EpisodeNum { get { return m_episodenum; } }
    public string ShowIcon { get { return m_showicon; } }
    public string VideoAspect { get { return m_videoaspect; } }
    public string VideoQuality { get { return m_videoquality; } }
    public string Subtitles { get { return m_subtitles; } }
    public string Premiere { get { return m_premiere; } }
    public string PreviousShown { get { return m_previousshown; } }
    public string Temp_1 { get { return m_temp_1; } }
    public string Temp_2 { get { return m_temp_2; } }
    public string Temp_3 { get { return m_temp_3; } }
    public string Temp_4 { get { return m_temp_4; } }
    public string Temp_5 { get { return m_temp_5; } }
    public string Temp_6 { get { return m_temp_6; } }

    /// <summary>
    /// Subdetail values filled by ScrubSubDetails and reset to "" by ClearDetails.
    /// </summary>
    public string SubdetailTitle { get { return m_subdetailtitle; } }
    public string SubdetailTitleOriginal { get { return m_subdetailtitleoriginal; } }
    public string SubdetailTitleLanguage { get { return m_subdetailtitlelanguage; } }
    public string SubdetailSubTitle { get { return m_subdetailsubtitle; } }
    public string SubdetailDescription { get { return m_subdetaildescription; } }
    public string SubdetailDirector { get { return m_subdetaildirector; } }
    public string SubdetailActor { get { return m_subdetailactor; } }
    public string SubdetailPresenter { get { return m_subdetailpresenter; } }
    public string SubdetailProducer { get { return m_subdetailproducer; } }
    public string SubdetailWriter { get { return m_subdetailwriter; } }
    public string SubdetailComposer { get { return m_subdetailcomposer; } }
    public string SubdetailCommentator { get { return m_subdetailcommentator; } }
    public string SubdetailCategory { get { return m_subdetailcategory; } }
    public string SubdetailRating { get { return m_subdetailrating; } }
    public string SubdetailRatingIcon { get { return m_subdetailratingicon; } }
    public string SubdetailProductionDate { get { return m_subdetailproductiondate; } }
    public string SubdetailStarRating { get { return m_subdetailstarrating; } }
    public string SubdetailEpisodeNum { get { return m_subdetailepisodenum; } }
    public string SubdetailShowIcon { get { return m_subdetailshowicon; } }
    public string SubdetailVideoAspect { get { return m_subdetailvideoaspect; } }
    public string SubdetailVideoQuality { get { return m_subdetailvideoquality; } }
    public string SubdetailSubtitles { get { return m_subdetailsubtitles; } }
    public string SubdetailPremiere { get { return m_subdetailpremiere; } }
    public string SubdetailPreviousShown { get { return m_subdetailpreviousshown; } }
    public string SubdetailTemp_1 { get { return m_subdetailtemp_1; } }
    public string SubdetailTemp_2 { get { return m_subdetailtemp_2; } }
    public string SubdetailTemp_3 { get { return m_subdetailtemp_3; } }
    public string SubdetailTemp_4 { get { return m_subdetailtemp_4; } }
    public string SubdetailTemp_5 { get { return m_subdetailtemp_5; } }
    public string SubdetailTemp_6 { get { return m_subdetailtemp_6; } }

    /// <summary>
    /// Values kept from one program to the next and readable and writable by callers. The
    /// Silent-flag constructor seeds them, and ClearDetails never changes them.
    /// </summary>
    public string PreviousStart { get { return m_previousstart; } set { m_previousstart = value; } }
    public string PreviousStop { get { return m_previousstop; } set { m_previousstop = value; } }
    public string PreviousDuration { get { return m_previousduration; } set { m_previousduration = value; } }
    public string PreviousIndexTemp_1 { get { return m_previousindextemp_1; } set { m_previousindextemp_1 = value; } }
    public string PreviousIndexTemp_2 { get { return m_previousindextemp_2; } set { m_previousindextemp_2 = value; } }
    public string PreviousIndexTemp_3 { get { return m_previousindextemp_3; } set { m_previousindextemp_3 = value; } }
    public string PreviousIndexTemp_4 { get { return m_previousindextemp_4; } set { m_previousindextemp_4 = value; } }
    public string PreviousIndexTemp_5 { get { return m_previousindextemp_5; } set { m_previousindextemp_5 = value; } }
    public string PreviousIndexTemp_6 { get { return m_previousindextemp_6; } set { m_previousindextemp_6 = value; } }

    public string PreviousTemp_1 { get { return m_previoustemp_1; } set { m_previoustemp_1 = value; } }
    public string PreviousTemp_2 { get { return m_previoustemp_2; } set { m_previoustemp_2 = value; } }
    public string PreviousTemp_3 { get { return m_previoustemp_3; } set { m_previoustemp_3 = value; } }
    public string PreviousTemp_4 { get { return m_previoustemp_4; } set { m_previoustemp_4 = value; } }
    public string PreviousTemp_5 { get { return m_previoustemp_5; } set { m_previoustemp_5 = value; } }
    public string PreviousTemp_6 { get { return m_previoustemp_6; } set { m_previoustemp_6 = value; } }
    public string PreviousSubdetailTemp_1 { get { return m_previoussubdetailtemp_1; } set { m_previoussubdetailtemp_1 = value; } }
    public string PreviousSubdetailTemp_2 { get { return m_previoussubdetailtemp_2; } set { m_previoussubdetailtemp_2 = value; } }
    public string PreviousSubdetailTemp_3 { get { return m_previoussubdetailtemp_3; } set { m_previoussubdetailtemp_3 = value; } }
    public string PreviousSubdetailTemp_4 { get { return m_previoussubdetailtemp_4; } set { m_previoussubdetailtemp_4 = value; } }
    public string PreviousSubdetailTemp_5 { get { return m_previoussubdetailtemp_5; } set { m_previoussubdetailtemp_5 = value; } }
    public string PreviousSubdetailTemp_6 { get { return m_previoussubdetailtemp_6; } set { m_previoussubdetailtemp_6 = value; } }
    public string Sort_By { get { return m_sort_by; } set { m_sort_by = value; } }

    /// <summary>
    /// Name of the field currently being scrubbed, set before each element lookup. It is null until
    /// the first scrub call, because its backing field has no initializer.
    /// </summary>
    public string ElementName { get { return m_elementname; } set { m_elementname = value; } }
    #endregion Public Attributes

    #region Private Attributes

    /// <summary>
    /// Static, so shared by all instances and last written by whichever parameterised constructor
    /// ran most recently. The parameterless constructor leaves these unchanged.
    /// </summary>
    private static Encoding[] encoder;
    private static CultureInfo cultinfo;
    private static TimeSpan timeoffset;
    bool m_silent;
    bool m_istime;
    private string HtmlSource;
    /// <summary>
    /// Replaced by both parameterised constructors; only an instance built with the parameterless
    /// constructor keeps this empty one.
    /// </summary>
    private ChannelToUpdate m_channeltoupdate = new ChannelToUpdate();

    /// <summary>
    /// Starts as "" so the constructor's += appends to an empty string rather than to null.
    /// </summary>
    private string m_urlindex = "";
    private string m_subpagevar = "";
    private string m_indexshowsplit = "";
    private string m_urlshow = "";
    private string m_indexurlsubdetail = "";
    private string m_urlchannellogo = "";

    /// <summary>
    /// Every value field starts as "", so its getter returns "" rather than null before any scrub.
    /// </summary>
    private string m_date = "";
    private string m_start = "";
    private string m_stop = "";
    private string m_duration = "";
    private string m_indextitle = "";
    private string m_indextitleoriginal = "";
    private string m_indextitlelanguage = "";
    private string m_indexvariableelement = "";

    private string m_indexsubtitle = "";
    private string m_indexdescription = "";
    private string m_indexdirector = "";
    private string m_indexactor = "";
    private string m_indexpresenter = "";
    private string m_indexproducer = "";
    private string m_indexwriter = "";
    private string m_indexcomposer = "";
    private string m_indexcommentator = "";
    private string m_indexcategory = "";
    private string m_indexrating = "";
    private string m_indexratingicon = "";
    private string m_indexproductiondate = "";
    private string m_indexstarrating = "";
    private string m_indexepisodenum = "";
    private string m_indexshowicon = "";
    private string m_indexvideoaspect = "";
    private string m_indexvideoquality = "";
    private string m_indexsubtitles = "";
    private string m_indexpremiere = "";
    private string m_indexpreviousshown = "";
    private string m_indextemp_1 = "";
    private string m_indextemp_2 = "";
    private string m_indextemp_3 = "";
    private string m_indextemp_4 = "";
    private string m_indextemp_5 = "";
    private string m_indextemp_6 = "";
    private string m_indexsitechannel = "";
    private string m_indexsiteid = "";

    private string m_stopalternative = "";
    private string m_durationalternative = "";
    private string m_urlsubdetail = "";
    private string m_title = "";
    private string m_titleoriginal = "";
    private string m_titlelanguage = "";
    private string m_subtitle = "";
    private string m_description = "";
    private string m_director = "";
    private string m_actor = "";
    private string m_presenter = "";
    private string m_producer = "";
    private string m_writer = "";
    private string m_composer = "";
    private string m_commentator = "";
    private string m_category = "";
    private string m_rating = "";
    private string m_ratingicon = "";
    private string m_productiondate = "";
    private string m_starrating = "";
    private string m_episodenum = "";
    private string m_showicon = "";
    private string m_videoaspect = "";
    private string m_videoquality = "";
    private string m_subtitles = "";
    private string m_premiere = "";
    private string m_previousshown = "";
    private string m_temp_1 = "";
    private string m_temp_2 = "";
    private string m_temp_3 = "";
    private string m_temp_4 = "";
    private string m_temp_5 = "";
    private string m_temp_6 = "";

    private string m_subdetailtitle = "";
    private string m_subdetailtitleoriginal = "";
    private string m_subdetailtitlelanguage = "";
    private string m_subdetailsubtitle = "";
    private string m_subdetaildescription = "";
    private string m_subdetaildirector = "";
    private string m_subdetailactor = "";
    private string m_subdetailpresenter = "";
    private string m_subdetailproducer = "";
    private string m_subdetailwriter = "";
    private string m_subdetailcomposer = "";
    private string m_subdetailcommentator = "";
    private string m_subdetailcategory = "";
    private string m_subdetailrating = "";
    private string m_subdetailratingicon = "";
    private string m_subdetailproductiondate = "";
    private string m_subdetailstarrating = "";
    private string m_subdetailepisodenum = "";
    private string m_subdetailshowicon = "";
    private string m_subdetailvideoaspect = "";
    private string m_subdetailvideoquality = "";
    private string m_subdetailsubtitles = "";
    private string m_subdetailpremiere = "";
    private string m_subdetailpreviousshown = "";
    private string m_subdetailtemp_1 = "";
    private string m_subdetailtemp_2 = "";
    private string m_subdetailtemp_3 = "";
    private string m_subdetailtemp_4 = "";
    private string m_subdetailtemp_5 = "";
    private string m_subdetailtemp_6 = "";

    /// <summary>
    /// Backing fields for the Previous properties. They are "" until the Silent-flag constructor
    /// seeds them with "0:00" or a space.
    /// </summary>
    private string m_previousstart = "";
    private string m_previousstop = "";
    private string m_previousduration = "";
    private string m_previousindextemp_1 = "";
    private string m_previousindextemp_2 = "";
    private string m_previousindextemp_3 = "";
    private string m_previousindextemp_4 = "";
    private string m_previousindextemp_5 = "";
    private string m_previousindextemp_6 = "";
    private string m_previoustemp_1 = "";
    private string m_previoustemp_2 = "";
    private string m_previoustemp_3 = "";
    private string m_previoustemp_4 = "";
    private string m_previoustemp_5 = "";
    private string m_previoustemp_6 = "";
    private string m_previoussubdetailtemp_1 = "";
    private string m_previoussubdetailtemp_2 = "";
    private string m_previoussubdetailtemp_3 = "";
    private string m_previoussubdetailtemp_4 = "";
    private string m_previoussubdetailtemp_5 = "";
    private string m_previoussubdetailtemp_6 = "";
    private string m_sort_by = "";

    /// <summary>
    /// ScrubShowDetails and ScrubSubDetails set Page equal to ShowPage or SubdetailPage
    /// respectively, so Page holds the page of the latest scrub call.
    /// </summary>
    private string IndexPage;
    private string ShowPage;
    private string SubdetailPage;
    private string Page;
    private string m_elementname;
    private string[] linkedelements;

    private bool debug;
    private bool nosource;

    /// <summary>
    /// Static like encoder: both parameterised constructors overwrite it for all instances.
    /// </summary>
    private static Config config;
    #endregion Private Attributes
    }
}
