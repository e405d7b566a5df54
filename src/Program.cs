/*
 * Grabs TV programme listings from web sites, channel by channel, and merges them into an
 * XMLTV-style document, logging what changed. Main loads the configuration and the stored source
 * data and builds the target document. For each channel it then fetches one or more index pages,
 * with optional subpages, and passes the joined text to UpdateChannel, or to UpdateAsChannel when
 * the channel copies another. It writes the target after every channel. UpdateChannel splits the
 * index into show records, fixes their dates and times, and filters them. It compares each record
 * with the channel's stored programmes and inserts new or corrected shows, fetching detail pages
 * when needed. The static config, utils and summary fields are shared by all methods, so Main must
 * assign config and utils before any other method runs.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace LorveTro
{
    /// <summary>
    /// Holds the run's shared state in static fields and drives the whole grab from Main. Every
    /// helper method reads the static config and utils, so the helpers only work after Main has
    /// assigned them.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shown in the console title and banner, and passed into Config together with the author
        /// string and the job start time.
        /// </summary>
        public static string NameVersion = "LorveTro+Plus/w MDB & REX Postprocess -- version 1.1.1/50pre";
        public static string Author = "Alex Sample";
        /// <summary>
        /// Assigned once in Main, from either the command-line folder or the default folder. Its
        /// Pass flag decides whether any grabbing happens, and every static method here reads it.
        /// </summary>
        public static Config config;
        /// <summary>
        /// General helper for logging, waiting and time conversion, built by Main with false as
        /// second argument. A separate instance built with true serves as grabutils for the
        /// index-page fetches and their logs.
        /// </summary>
        public static Utils utils;

        // The configuration stuff
        public static string ConfigIniLogPath = @"C:\ProgramData\PrideRa\LorveTro\";
        /// <summary>
        /// Fixed culture used to build and parse every internal date string in UpdateChannel. Its
        /// day-first pattern reads a string like 03/04 as day 3, month 4, whatever the machine
        /// culture. Text scraped from a site is parsed with that site's own CultureInfo instead.
        /// </summary>
        public static CultureInfo CultureInside = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// Captured when the class is first initialised, before Main runs. It is used both by
        /// Config and for the total run time logged at the end of the grab.
        /// </summary>
        public static DateTime JobStart = DateTime.Now;
        /// <summary>
        /// Cleared only after the post-process step at the end of Main has been started.
        /// </summary>
        public static bool runninggrab = true;

        /// <summary>
        /// Counts updated shows and new shows across all channels. UpdateChannel increments it, and
        /// Main logs the totals once every channel is done.
        /// </summary>
        private static Summary summary = new Summary();

        /// <summary>
        /// Resolves the configuration folder from the single optional argument. If the config and
        /// sources load and post-processing allows grabbing, it runs the grab loop over all
        /// configured channels. It finally starts post-processing, when configured, and pauses
        /// three seconds before returning.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Title = NameVersion + " -- " + Author; // Set the console title
            Console.WriteLine("\n         " + NameVersion + "\n");
            Console.WriteLine("                           " + Author);
            Console.WriteLine("\n          many thanks to Chris Example and Robin Demo");
            Console.WriteLine("          -------------------------------------------------------\n");

            // create instance of Config and check the command line argument

            XmlSource xs;
            XmlTarget xt;
            // Becomes true when grabbing should run: either no post-process entry exists, or at
            // least one entry contains grab=true.
            bool ok;

            // Exactly one argument is treated as the configuration folder. Zero or several
            // arguments fall back to the built-in default folder.
            if (args.Length == 1)
            {
                // The separator is appended before the existence test, so the stored
                // ConfigIniLogPath and the path handed to Config always end in a separator, like
                // the default value.
                if (!args[0].EndsWith(Path.DirectorySeparatorChar.ToString())) { args[0] += Path.DirectorySeparatorChar.ToString(); }
                if (Directory.Exists(args[0]))
                {
                    // Replaces the default folder for the rest of the run, including anything that
                    // reads ConfigIniLogPath.
                    ConfigIniLogPath = args[0];
                    config = new Config(args[0], NameVersion, Author, JobStart);
                    utils = new Utils(config, false);
                }
                else
                {
                    Console.WriteLine(); Console.WriteLine(args[0] + " doesn't exist!"); Console.WriteLine();
                    Console.WriteLine("correct the commandline parameter to match an existing path!"); Console.WriteLine();
                    Console.WriteLine("Excecution will stop!");
                    // Config is never created on this path. The parameterless Utils is used just
                    // to pause five seconds before the process exits with code 1.
                    utils = new Utils();
                    utils.Wait(5);
                    System.Environment.Exit(1);
                }
            }
            else
            {
                // With no arguments or several, the default configuration folder is used.
                config = new Config(ConfigIniLogPath, NameVersion, Author, JobStart);
                utils = new Utils(config, false);
            }
            // Pass is false when the configuration file could not be read. The else branch then
            // only logs the error, and the post-processing step at the end still runs if it is
            // configured.
            if (config.Pass)
            {
                // Load XML sources with:
                // - source Channel info (id's and LorveTro ini files)
                // - source programme listing data from past

                xs = new XmlSource(config, utils);

                // Continues only if the XML sources loaded. Otherwise nothing is grabbed, but the
                // post-processing below still runs.
                if (xs.Pass)
                {
                    // The target document is built from the source data, so the existing
                    // programmes are present before any channel is updated.
                    xt = new XmlTarget(xs.XSource, config);

                    // Have a look at what LorveTro needs to do ...

                    ok = false;
                    // A null PostProcess[0] is taken to mean no post-processing is configured, and
                    // then grabbing always runs. Otherwise grabbing runs only if some entry
                    // contains grab=true, so entries that only post-process skip the grab
                    // entirely.
                    if (config.PostProcess[0] != null)
                    {
                        foreach (string Postprocess in config.PostProcess)
                        {
                            if (Postprocess.Contains("grab=true"))
                            { ok = true; }
                        }
                    }
                    else
                    {
                        ok = true;
                    }

                    if (ok)
                    {
                        string updatemode = "";

                        // An empty global Update leaves the update mode to each channel's own
                        // setting.
                        if (config.Update != "") { updatemode = config.Update + " - for all channels"; }
                        else { updatemode = "set per individual channel"; }

                        // Days counts extra days beyond today, so Days 0 means one day and Days 6
                        // means seven. The same +1 gives indexdays further down.
                        utils.Log("Update requested for - " + config.Chans2Update + " - out of - " + config.Channels.Rows.Count + " - channels and for " + Convert.ToString(config.Days + 1) + " day(s)");
                        utils.Log("Update mode " + updatemode);

                        // Now tell the user what we are doing
                        Console.WriteLine("\nUpdate requested for - " + config.Chans2Update + " - out of - " + config.Channels.Rows.Count + " - channels for " + Convert.ToString(config.Days + 1) + " day(s)");
                        Console.WriteLine("Update mode - " + updatemode + "\n");
                        // One-Show-Only mode limits the update to the show running at
                        // TimeOneShowOnly. The filtering itself happens in UpdateChannel.
                        if (config.OneShowOnly)
                        {
                            utils.Log("One-Show-Only mode for show around " + config.TimeOneShowOnly.ToString("t"));
                            Console.Write("One-Show-Only mode for show around " + config.TimeOneShowOnly.ToString("t") + "\n");
                        }

                        // Legend for the progress characters printed per record: i for index pages
                        // and . for unchanged shows. The letters c, g, r and n are the show types
                        // set in UpdateChannel.
                        Console.Write("\n      i=index  .=same  c=change  g=gab  r=replace  n=new \n");

                        // Second Utils instance, created with true, used for index-page fetches
                        // and their debug logging, while utils keeps the general log.
                        Utils grabutils = new Utils(config, true);
                        // this loop goes through all channels and obtains the latest information

                        for (int ch = 0; ch < config.Channels.Rows.Count; ch++)
                        {
                            // Builds the per-channel working state from config and the stored
                            // channel documents. The same Chan object carries URLs, dates, flags
                            // and the day counter into UpdateChannel.
                            ChannelToUpdate Chan = new ChannelToUpdate(config, xs.XChannels, ch);
                            // This scrubber only builds and cleans index URLs and holds the
                            // variable element. UpdateChannel creates its own scrubbers for
                            // parsing.
                            Scrub scrubber = new Scrub(config, Chan, false);
                            bool grabcookieerror = false;

                            // A site that names a cookie to load but ends up with no cookies
                            // cannot be grabbed. The channel is reported and skipped, and
                            // grabcookieerror suppresses the generic "skipped" message further
                            // down.
                            if (Chan.ScrubStrings.LoadCookie != null && Chan.ScrubStrings.Cookies == null)
                            {
                                grabcookieerror = true;
                                utils.Log("Channel " + Chan.Xmltv_Id + " site -- " + Chan.Site.ToUpper() + " -- update mode " + Chan.UpdateMode);
                                utils.Log("Loadcookie failed! ... Cannot update this channel");
                                Console.Write("\n" + Chan.Xmltv_Id + " updating, using site " + Chan.Site.ToUpper() + ", mode " + Chan.UpdateMode + "\n");
                                Console.WriteLine("Loadcookie failed! ... Cannot update this channel");
                            }

                            // Channels with UpdateMode none, or with a cookie failure, are not
                            // updated. The target is still written after this block for every
                            // channel.
                            if (Chan.UpdateMode != "none" && grabcookieerror == false)
                            {
                                // Delay between channels: the site's ChanDelay replaces the global
                                // one when it is non-zero. The first channel (ch 0) never waits.
                                int chanwait = config.ChanDelay;
                                if (Chan.ScrubStrings.ChanDelay != 0) { chanwait = Chan.ScrubStrings.ChanDelay; }
                                if (ch != 0) { utils.Wait(chanwait); }

                                utils.Log("");
                                // An empty AsChannel means the channel is grabbed from its own
                                // site. Otherwise its shows are copied from another channel with a
                                // time shift in UpdateAsChannel.
                                if (Chan.AsChannel == "")
                                {
                                    utils.Log("Channel " + Chan.Xmltv_Id + " site -- " + Chan.Site.ToUpper() + " -- update mode " + Chan.UpdateMode);
                                    Console.Write("\n" + Chan.Xmltv_Id + " updating, using site " + Chan.Site.ToUpper() + ", mode " + Chan.UpdateMode + "\n");

                                    // Refresh the xChannel from XSource first if they have changed ...
                                    if (Chan.NeedsRefUpdate)
                                    { RefreshXChannel(xs, xt, Chan.Xmltv_Id); }

                                    // Period restricts the update to a daily time window written
                                    // as start - stop. UpdateChannel applies it per show.
                                    if (Chan.Period != "") { utils.Log("        for the period " + Chan.Period); Console.Write("                                     for the period " + Chan.Period + "\n"); }

                                    // URLINDEX processing may be done differently based on a few
                                    // parameters.  However after it is done, we just need to
                                    // brush up on all days of programmes ... lets build a string to
                                    // contain all administration and update ...
                                    Grab Grabber = new Grab();
                                    // Holds only the text of the most recent fetch. strIndexPages
                                    // accumulates the text that is actually processed.
                                    string strIndex = "";
                                    string urltemp = "";
                                    // Number of days to cover, including today. It may be reduced
                                    // to the site's MaxDays below.
                                    int indexdays = config.Days + 1;
                                    string strIndexPages = "";

                                    // If the site may keep its index page and another channel of
                                    // the same site already stored one in config.Sites, that text
                                    // is reused without fetching. One i per day is printed so the
                                    // progress line looks the same as a real fetch.
                                    if (Chan.ScrubStrings.KeepIndexPage && config.Sites[Chan.Site].IndexPage != null)
                                    {
                                        strIndexPages = config.Sites[Chan.Site].IndexPage;
                                        for (int wn = 0; wn < indexdays; wn++) { Console.Write("i"); }
                                    }
                                    else
                                    {
                                        // For sites without subpages this stays empty. Every
                                        // string contains the empty string, so the do-while below
                                        // then ends after exactly one request per page.
                                        string subpagetest = ""; // this is the default test string to determine the indexpage has no more subpages
                                        int maxsubpagerequests = 8; // this is the default ... may be overruled by step count= request
                                        // A site has subpages exactly when its PageFormat is set.
                                        bool hassubpages = Chan.ScrubStrings.PageFormat != null;

                                        // First build the subpage test string
                                        if (hassubpages)
                                        {
                                            // Non-list formats carry the end-of-subpages marker
                                            // text in PageFormat[3]. The escaped sequences \n, \t,
                                            // \r and \b are turned into the real control
                                            // characters so they can match page text.
                                            if (!Chan.ScrubStrings.PageFormat[0].StartsWith("list"))
                                            {
                                                subpagetest = Chan.ScrubStrings.PageFormat[3];
                                                subpagetest = subpagetest.Replace("\\n", "\n");
                                                subpagetest = subpagetest.Replace("\\t", "\t");
                                                subpagetest = subpagetest.Replace("\\r", "\r");
                                                subpagetest = subpagetest.Replace("\\b", "\x08");
                                            }
                                            else
                                            {
                                                // A list format with both step= and count= takes the
                                                // request limit from the text between count= and the
                                                // next ')'. For list(step=1 count=5) the split gives
                                                // 'list(step=1 ', '5' and '', so the limit is 5.
                                                if (Chan.ScrubStrings.PageFormat[0].Contains("step=") && Chan.ScrubStrings.PageFormat[0].Contains("count="))
                                                {
                                                    string[] seps10 = { "count=", ")" };
                                                    maxsubpagerequests = Int16.Parse(Chan.ScrubStrings.PageFormat[0].Split(seps10, System.StringSplitOptions.None)[1]);
                                                    // SubPageVar makes the URL loop call UrlVariable
                                                    // before the first subpage of every page, so the
                                                    // 'index_variable_element' value is available when
                                                    // URLs and postdata are built.
                                                    if (Chan.ScrubStrings.PageFormat[1].Contains("'index_variable_element'"))
                                                    {
                                                        Chan.ScrubStrings.SubPageVar = true;
                                                    }
                                                    else
                                                    {
                                                        Chan.ScrubStrings.SubPageVar = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // An explicit list allows one request per entry
                                                    // after the format word, so a four-entry PageFormat
                                                    // allows three. SubPageVar ends up true if any entry
                                                    // holds the variable-element placeholder, because
                                                    // the loop breaks at the first such entry.
                                                    maxsubpagerequests = Chan.ScrubStrings.PageFormat.Length - 1;
                                                    foreach (string subpl in Chan.ScrubStrings.PageFormat)
                                                    {
                                                        if (subpl.Contains("'index_variable_element'"))
                                                        {
                                                            Chan.ScrubStrings.SubPageVar = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            Chan.ScrubStrings.SubPageVar = false;
                                                        }
                                                    }
                                                }
                                                // List sites get a generated word as the end marker.
                                                // The do-while ends on it only if a fetched page
                                                // happens to contain it, otherwise when the request
                                                // limit is reached.
                                                subpagetest = config.RandomWord(24, 36);
                                            }
                                        }

                                        // How many urls to expect in total ?
                                        int maxp = Chan.ScrubStrings.MaxPages;
                                        int maxd = Chan.ScrubStrings.MaxDays;

                                        // if the total requested programme days is smaller then the
                                        // totally availabe number of days, then loop through that
                                        // lesser number
                                        if (indexdays > maxd) { indexdays = maxd; }

                                        // Stays 0 when the site reports MaxDays 0. The URL arrays
                                        // are then empty and nothing is fetched, which leads to
                                        // the no-data message further down.
                                        int pagecount = 0;

                                        // Now determine how often to grab a page based on the requested
                                        // days in RO and the availble number of days.  If the user
                                        // requests 6 days == spread over all pages available For
                                        // example if 3 week tops there will be perhaps 3 pages ..
                                        // First request days 0 and 1, then days 2 and 3 lastly days
                                        // 4 and 5.
                                        // If the site only allows 1 week, there will be 1 page with
                                        // 6 days.

                                        if (maxd > 0) { pagecount = 1 + maxp * (indexdays - 1) / maxd; }
                                        // pagecount spreads the requested days over the site's
                                        // pages using integer division. With MaxDays 7, MaxPages 7
                                        // and 6 days it is 1 + 7*5/7 = 6 pages. With MaxDays 21,
                                        // MaxPages 3 and 6 days it is 1 + 15/21 = 1 page.
                                        Chan.Pages = pagecount;

                                        // UrlIndex holds one built URL per page. UrlDate is sized
                                        // to the day count, so per-day date strings can be looked
                                        // up by day offset, as the postdata expansion does with
                                        // todaycount.
                                        Chan.UrlIndex = new string[pagecount];
                                        Chan.UrlDate = new string[indexdays];

                                        int subpageurlcount = 0;

                                        // loop through required number of pages
                                        for (int pc = 0; pc < pagecount; pc++)
                                        {
                                            if (subpageurlcount > maxsubpagerequests) { Console.WriteLine("\nIndex SubPage loop failed!"); Console.WriteLine("See logfile for details"); grabutils.Log("Index SubPage loop reached maximum number (8)"); grabutils.Log("Check Web Site Index page and SubPage Test string in SiteIni file!"); }
                                            // Each page starts again at subpage 1 with a fresh
                                            // request count.
                                            int subpagecount = 1;
                                            subpageurlcount = 0;
                                            do
                                            {
                                                // determine which day to start with based on repetitions,
                                                // so it adapt to what is availble and wat is requested
                                                int todaycount = pc * Chan.ScrubStrings.MaxDays / Chan.ScrubStrings.MaxPages;
                                                // Set before UrlBuilder, which receives Chan, so the
                                                // URL for this page can be built from this page's
                                                // date.
                                                Chan.ActualUrlDate = DateTime.Today.AddDays(todaycount);

                                                // if this site requires the first subpage to be processed
                                                if (hassubpages && subpagecount == 1 && Chan.ScrubStrings.SubPageVar)
                                                {
                                                    scrubber.UrlVariable(Chan.ScrubStrings);
                                                }

                                                // build the url string using a special utils subroutine
                                                scrubber.UrlIndex = Chan.ScrubStrings.UrlBuilder(Chan, todaycount, subpagecount, hassubpages, scrubber);

                                                // and scrub it for confusing characters like spaces
                                                urltemp = scrubber.ScrubUrlIndexModified(Chan.ScrubStrings);
                                                // Each subpage overwrites the same slot, so after
                                                // the loop UrlIndex[pc] holds the last URL built for
                                                // that page.
                                                Chan.UrlIndex[pc] = urltemp;

                                                // The robots check runs once per channel, on the
                                                // first URL of the first page, unless the mode
                                                // contains '!'. A refusal only prints and logs a
                                                // warning, and fetching continues.
                                                if (!config.Mode.Contains("!") && pc == 0 && subpageurlcount == 0)
                                                {
                                                    Chan.Allowed = Chan.ScrubStrings.CheckRobots(urltemp, config);
                                                }
                                                if (!Chan.Allowed)
                                                {
                                                    Console.WriteLine("\n\n  !! -- Warning : " + Chan.Site + " doesn't allow EPG grabbing !!");
                                                    Console.WriteLine("It is advised to disable this channel / site from your Channel list\n");

                                                    grabutils.Log("\n\n  !! -- Warning : " + Chan.Site + " doesn't allow EPG grabbing !!");
                                                    grabutils.Log("It is advised to disable this channel / site from your Channel list\n");
                                                }

                                                // logging stuff
                                                if (Chan.ScrubStrings.UrlIndex[0].Contains("debug"))
                                                {
                                                    // The SiteIni header lines are logged only once, on
                                                    // the first subpage of the first page. Every URL
                                                    // built after that is logged below them.
                                                    if (pc == 0 && subpagecount < 2)
                                                    {
                                                        grabutils.Log("\nDebugging information SiteIni; UrlIndex builder");
                                                        grabutils.Log("SiteIni entry :");
                                                    }

                                                    string logstring = "";
                                                    // Joins the DateFormat entries after the first with
                                                    // leading '|' characters, so the type word in
                                                    // DateFormat[0] is logged apart from its values.
                                                    for (int b = 1; b < Chan.ScrubStrings.DateFormat.Length; b++) { logstring += "|" + Chan.ScrubStrings.DateFormat[b]; }
                                                    if (pc == 0 && subpagecount < 2) { grabutils.Log("urldate format type: " + Chan.ScrubStrings.DateFormat[0] + ", value: " + logstring); }

                                                    if (hassubpages && pc == 0 && subpagecount == 1)
                                                    {
                                                        logstring = "";
                                                        for (int b = 1; b < Chan.ScrubStrings.PageFormat.Length; b++) { logstring += "|" + Chan.ScrubStrings.PageFormat[b]; }
                                                        grabutils.Log("subpage format type: " + Chan.ScrubStrings.PageFormat[0] + ", value: " + logstring);
                                                        if (Chan.ScrubStrings.SubPageList != null)
                                                        {
                                                            grabutils.Log("SubPage List:");
                                                            foreach (string spl in Chan.ScrubStrings.SubPageList)
                                                            {
                                                                grabutils.Log(spl);
                                                            }
                                                        }
                                                    }
                                                    if (pc == 0 && subpagecount < 2) { grabutils.Log("\nUrlIndex created:"); }
                                                    grabutils.Log("   " + urltemp);
                                                }

                                                // Delay between index requests, with the site's
                                                // IndexDelay winning when it is non-zero. Only pages
                                                // after the first wait, so the subpages of page 0
                                                // are fetched without any delay.
                                                int indexwait = config.IndexDelay;
                                                if (Chan.ScrubStrings.IndexDelay != 0) { indexwait = Chan.ScrubStrings.IndexDelay; }
                                                if (pc != 0) { utils.Wait(indexwait); }

                                                // Now, depending on SiteIni configuration, do the fetching of the data
                                                // check for exceptional headers like postdata for url_index
                                                if (Chan.ScrubStrings.UrlIndexHeaders != null)
                                                {
                                                    // Only headers starting with postdata are expanded,
                                                    // and the result is stored in UrlIndexPostData. With
                                                    // several postdata headers, the last one expanded is
                                                    // the one kept.
                                                    for (int hn = 0; hn < Chan.ScrubStrings.UrlIndexHeaders.Length; hn++)
                                                    {
                                                        string tmpheaderstring = Chan.ScrubStrings.UrlIndexHeaders[hn];
                                                        if (tmpheaderstring.StartsWith("postdata"))
                                                        {
                                                            bool debug = false;
                                                            // Reading UrlIndex[0] inside a try means a missing
                                                            // UrlIndex just leaves debug false. The Operations
                                                            // entries are then searched for a url_index entry
                                                            // with a (debug option.
                                                            try
                                                            {
                                                                if (Chan.ScrubStrings.UrlIndex[0].Contains("debug")) { debug = true; }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                            if (!debug)
                                                            {
                                                                foreach (string op in Chan.ScrubStrings.Operations.Values)
                                                                {
                                                                    if (op.StartsWith("url_index") && op.Contains("(debug"))
                                                                    {
                                                                        debug = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            // if url_index contains debug string then log
                                                            if (debug)
                                                            {
                                                                grabutils.Log("\nurl_index.header postdata:");
                                                                grabutils.Log(tmpheaderstring);
                                                                grabutils.Log("\nexpanded to :");
                                                            }
                                                            // replace all kind of strings that can occur inside the header string
                                                            tmpheaderstring = tmpheaderstring.Replace("'urldate'", Chan.UrlDate[todaycount]);
                                                            tmpheaderstring = tmpheaderstring.Replace("'channel'", Chan.Site_Id);
                                                            tmpheaderstring = tmpheaderstring.Replace("'index_variable_element'", scrubber.IndexVariableElement);

                                                            // 'subpage' takes the list entry for the current
                                                            // subpage, SubPageList[subpagecount - 1], so subpage
                                                            // 1 uses the first entry.
                                                            if (tmpheaderstring.Contains("'subpage'") && Chan.ScrubStrings.SubPageList != null)
                                                            {
                                                                tmpheaderstring = tmpheaderstring.Replace("'subpage'", Chan.ScrubStrings.SubPageList[subpagecount - 1]);
                                                            }
                                                            Chan.ScrubStrings.UrlIndexPostData = tmpheaderstring;
                                                            if (debug)
                                                            {
                                                                grabutils.Log(Chan.ScrubStrings.UrlIndexPostData);
                                                            }
                                                        }
                                                    }
                                                }
                                                // check for preload structure to write downloaded data to temp file

                                                string[] urls;
                                                // A preload option sends two strings to
                                                // FetchHtmlPage: the file path, then the URL. For
                                                // url_index(preload="tmp.htm"), removing the closing
                                                // quote and bracket and then splitting on preload="
                                                // leaves tmp.htm as the second part.
                                                if (Chan.ScrubStrings.UrlIndex[0].Contains("preload="))
                                                {
                                                    string temp = Chan.ScrubStrings.UrlIndex[0].Replace("\")", "");
                                                    string temppath = temp.Split(new string[] { "preload=\"" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                                    urls = new string[] { temppath, urltemp };
                                                }
                                                else { urls = new string[] { urltemp }; }

                                                // The built-in fetchers are used unless the mode
                                                // contains w or the site asks for the wget engine.
                                                // http URLs go to FetchHtmlPage and ftp URLs to
                                                // FetchFtpFile.
                                                if (!config.Mode.Contains("w") && Chan.ScrubStrings.GrabEngine != "wget")
                                                {
                                                    if (urltemp.StartsWith("http"))
                                                    {
                                                        strIndex = Grabber.FetchHtmlPage(urls, "index", Chan.ScrubStrings, "i", config, grabutils);
                                                    }
                                                    else if (urltemp.StartsWith("ftp"))
                                                    {
                                                        strIndex = Grabber.FetchFtpFile(urltemp, "index", Chan.ScrubStrings, "i", config, grabutils);
                                                    }
                                                }
                                                else
                                                {
                                                    // use wget external program
                                                    strIndex = Grabber.FetchHtmlPageWithWget(urltemp, true, Chan.ScrubStrings, "i", config, "");
                                                }
                                                // A failed fetch gives null. Turning it into an
                                                // empty string keeps the Contains tests below from
                                                // throwing and adds nothing to strIndexPages.
                                                if (strIndex == null) { strIndex = ""; }

                                                // Now the strIndex holds the data with all programmes
                                                // from 0 0'Clock in the first day, then 0'Clock on the
                                                // next day and so on until the end of the amount of
                                                // days wanted. this is a unified string ... very likely
                                                // to contain useless data, which will we'll address
                                                // later
                                                if (hassubpages && !strIndex.Contains(subpagetest))
                                                {
                                                    // For subpage sites, a page is appended only when it
                                                    // lacks the end marker, so the marker page itself is
                                                    // left out of the joined text.
                                                    strIndexPages += strIndex;
                                                }
                                                // Sites with IndexSiteId append non-subpage pages
                                                // here. On the very first request of the channel
                                                // they also scrub the site's channel ids and names
                                                // from the page and write them to a channel list
                                                // file.
                                                if (Chan.ScrubStrings.IndexSiteId != null)
                                                {
                                                    if (!hassubpages) { strIndexPages += strIndex; }
                                                    if (pc == 0 && subpageurlcount == 0 && Chan.ScrubStrings.IndexSiteId != null)
                                                    {
                                                        Scrub tmpscrub = new Scrub(config, Chan, false);
                                                        tmpscrub.ScrubSiteIdAndSiteChannel(strIndex, Chan.ScrubStrings);
                                                        xt.WriteChannelListFile(tmpscrub.IndexSiteChannel, tmpscrub.IndexSiteId, Chan, config.NameVersionAuthor);
                                                    }
                                                }
                                                else if (!hassubpages)
                                                {
                                                    // Without IndexSiteId and without subpages, each
                                                    // fetched page is appended exactly once.
                                                    strIndexPages += strIndex;
                                                }
                                                // subpagecount selects the next subpage for the URL
                                                // builder, while subpageurlcount bounds the number
                                                // of requests made for this page.
                                                subpagecount++; subpageurlcount++;
                                            }
                                            while (!strIndex.Contains(subpagetest) && subpageurlcount < maxsubpagerequests);
                                            // this is for handling multiple indexpages
                                        } // for pc ...
                                    }

                                    // Any exception while updating this channel is logged and the
                                    // loop moves on, so the remaining channels and the target
                                    // write still run.
                                    try
                                    {
                                        // for full programme update, do the update per
                                        // channel, else per programme in this channel
                                        if (strIndexPages != "")
                                        {
                                            // save to ini file if indexpage should be kept for
                                            // use in other channels
                                            if (Chan.ScrubStrings.KeepIndexPage)
                                            { config.Sites[Chan.Site].IndexPage = strIndexPages; }

                                            // UpdateChannel returns true when it added a show,
                                            // filled a gap or changed a show. Only then does
                                            // verify mode run it a second time.
                                            bool ch_change = UpdateChannel(strIndexPages, Chan, xt);

                                            // With mode v, updatexchannel copies the new target
                                            // state for this channel into its stored document.
                                            // UpdateChannel then runs again on the same index
                                            // text, so its comparisons use the data the first pass
                                            // produced.
                                            if (config.Mode.Contains("v")) // verify needed ?
                                            {
                                                if (ch_change)
                                                {
                                                    Console.Write("Verifying result and performing remaining updates\n");
                                                    // update _new_ channel in _current_ XTarget
                                                    xs.updatexchannel(xt.XTarget, Chan.Xmltv_Id);

                                                    // update again, to see if there are more changes needed with the new xtarget info
                                                    UpdateChannel(strIndexPages, Chan, xt);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached when every fetch returned nothing or MaxDays
                                            // is 0. The channel's existing programmes in the
                                            // target are left as they are.
                                            Console.WriteLine("\nNo Index Page data received from " + Chan.Xmltv_Id);
                                            Console.WriteLine("Unable to update Channel, try again later");
                                            utils.Log("No Index Page data received from " + Chan.Xmltv_Id);
                                            utils.Log("Unable to update Channel");
                                        }
                                    }
                                    catch (Exception UnknownException)
                                    {
                                        Console.WriteLine("\nUnable to update Channel " + Chan.Xmltv_Id);
                                        Console.WriteLine("see logfile for details");
                                        utils.Log("Unable to update Channel " + Chan.Xmltv_Id + "\n");
                                        utils.Log(UnknownException.ToString());
                                    }
                                }
                                else
                                {
                                    // from here on, processing a separate xml channel from the one
                                    // channel that needs an update (= xtarget)
                                    utils.Log("Channel " + Chan.Xmltv_Id + " same as -- " + Chan.AsChannel + " -- time offset " + Chan.Offset + " hour(s)");
                                    Console.Write("\n" + Chan.Xmltv_Id + " updating, same as channel " + Chan.AsChannel + ", timeoffset " + Chan.Offset + " hour(s)\n");
                                    // The shows are copied from the other channel as it currently
                                    // stands in the target. If that channel has no shows there,
                                    // this channel ends up with none.
                                    UpdateAsChannel(Chan, xt);
                                }
                            }
                            else if (!grabcookieerror)
                            {
                                // Reached only when UpdateMode is none, because a cookie failure
                                // has already printed its own message.
                                Console.Write("\n\n" + Chan.Xmltv_Id + " skipped, no update requested!\n");
                                utils.Log("Channel " + Chan.Xmltv_Id + " -- skipped .. no update requested!\n");
                            }

                            //Finally, let's save the xtarget.
                            if (config.Mode.Contains("d"))
                            { xt.Write("debug"); } // generate debug output file !
                            else if (xt.Write())
                            {
                                // Write returns true on failure here, while mode d writes a debug
                                // output whose result is not checked. Writing after every channel
                                // keeps the channels already finished even if a later one fails.
                                grabutils.Log("\n     Unable to write to " + config.XmltvFile);
                                grabutils.Log("     File in use by other process? corrupt?");
                                grabutils.Log("     channel update not saved");
                            }
                        } // for ch ...
                        utils.Log("");
                        // Totals are counted over the whole target document, including channels
                        // that were not updated in this run.
                        utils.Log(xt.XTarget.SelectNodes("/tv/programme").Count + " shows in " + xt.XTarget.SelectNodes("/tv/channel").Count + " channels");
                        int totalrunningseconds = (int)(DateTime.Now.Subtract(JobStart).TotalSeconds);

                        utils.Log(Convert.ToString(summary.NbrOfUpdates) + " updated shows");
                        utils.Log(Convert.ToString(summary.NbrOfNewShows) + " new shows added");
                        utils.Log("Job finished at " + DateTime.Now.ToString() + " done in " + totalrunningseconds.ToString() + " seconds");
                        Console.WriteLine("\n\n\nJob finished  ..  done in " + totalrunningseconds.ToString() + " seconds");
                    }
                    else
                    {
                        // Post-process entries exist but none contains grab=true, so only the
                        // post-processing below runs.
                        utils.Log("\nNo EPG update requested!\n");
                        Console.WriteLine("\n\nNo EPG update requested!\n");
                    }
                } // if pass
            }
            else // !config.Pass
            {
                utils.Log("\nError while reading -- LorveTro++.config.xml -- check existance and/or format");
                if (config.Exception != null)
                { utils.Log("Exception details: " + config.Exception); }
                Console.WriteLine("Error while reading - LorveTro++.config.xml - check existance and/or format");
                Console.WriteLine("Read logfile for details");
            }
            // Post-processing runs whenever it is configured, even after a failed config or source
            // load or a skipped grab. The new object is not kept, so its constructor does the
            // work.
            if (config.PostProcess[0] != null)
            {
                new PostProcess(config.PostProcess);
                runninggrab = false;
            }

            utils.Wait(3);
        }

        /// <summary>
        /// Replaces every programme in the stored document of channel xmltv_id with deep copies of
        /// that channel's programmes from the target. Later comparisons then see the target's
        /// current state, and the dictionary entry is reassigned with the updated document.
        /// </summary>
        private static void RefreshXChannel(XmlSource xsource, XmlTarget xtarget, string xmltv_id)
        {
            // refresh xchannel from xtarget where xtarget has programme details for this channel
            XmlDocument xc = xsource.XChannels[xmltv_id];

            // remove old programme entries
            XmlNodeList progNodes = xc.SelectNodes("/channel/programme");
            // Iteration goes through Utils.Isolator rather than over the node list itself, because
            // the nodes are removed from the document during the loop.
            foreach (XmlNode progNode in new Utils.Isolator(progNodes))
            {
                progNode.ParentNode.RemoveChild(progNode);
            }

            // Import new programme entries
            XmlNodeList xn = xtarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + xmltv_id + "\"]");
            foreach (XmlNode node in xn)
            {
                // ImportNode is needed because the target nodes belong to a different XmlDocument.
                // A deep import also copies child elements such as titles.
                XmlNode add_node = xc.ImportNode(node, deep: true);
                xc.DocumentElement.AppendChild(add_node);
            }

            // Refresh memory model
            xsource.XChannels[xmltv_id] = xc;
        }

        /// <summary>
        /// Copies the current start, duration, stop and all temp values of source into the Previous
        /// fields of target, but only when source has a start. A record without a start leaves the
        /// older Previous values in place. UpdateChannel calls it with the same scrubber before
        /// each record, and with scrubber1 as target before each look-ahead.
        /// </summary>
        private static void SavePrevious(Scrub source, Scrub target)
        {
            if (source.Start != "")
            {
                target.PreviousStart = source.Start;
                target.PreviousDuration = source.Duration;
                target.PreviousStop = source.Stop;
                target.PreviousIndexTemp_1 = source.IndexTemp_1;
                target.PreviousIndexTemp_2 = source.IndexTemp_2;
                target.PreviousIndexTemp_3 = source.IndexTemp_3;
                target.PreviousIndexTemp_4 = source.IndexTemp_4;
                target.PreviousIndexTemp_5 = source.IndexTemp_5;
                target.PreviousIndexTemp_6 = source.IndexTemp_6;
                target.PreviousTemp_1 = source.Temp_1;
                target.PreviousTemp_2 = source.Temp_2;
                target.PreviousTemp_3 = source.Temp_3;
                target.PreviousTemp_4 = source.Temp_4;
                target.PreviousTemp_5 = source.Temp_5;
                target.PreviousTemp_6 = source.Temp_6;
                target.PreviousSubdetailTemp_1 = source.SubdetailTemp_1;
                target.PreviousSubdetailTemp_2 = source.SubdetailTemp_2;
                target.PreviousSubdetailTemp_3 = source.SubdetailTemp_3;
                target.PreviousSubdetailTemp_4 = source.SubdetailTemp_4;
                target.PreviousSubdetailTemp_5 = source.SubdetailTemp_5;
                target.PreviousSubdetailTemp_6 = source.SubdetailTemp_6;
            }
        }

        /// <summary>
        /// Rebuilds this channel from another channel's programmes in the target. All of its own
        /// shows are removed, then each AsChannel show is cloned, shifted by Offset hours, given
        /// this channel's id and inserted. Always returns true.
        /// </summary>
        private static bool UpdateAsChannel(ChannelToUpdate Chan, XmlTarget xTarget)
        {
            // this basic block is used when a channel is an 'exact' rebroadcast of another existing channel.
            // 'Exact' in this context means 'almost same' simply time offset is allowed

            UpdatedChannel uchan = new UpdatedChannel(Chan.xChannel, utils);

            // Mode m times the copy; the Stop call after the loop closes the interval.
            if (config.Mode.Contains("m")) { utils.recordTimePerUpdate("Start"); }
            // All existing shows of this channel are removed first, so afterwards the channel
            // holds only the fresh copies.
            xTarget.Remove(Chan.Xmltv_Id);

            XmlNodeList showNodes = xTarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + Chan.AsChannel + "\"]");
            XmlNode showNode;
            // The zone suffix is kept across shows, so a start without a space reuses the suffix
            // of the last start that had one. The stop reuses the start's suffix as well.
            string showzone = "";

            for (int n = 0; n < showNodes.Count; n++)
            {
                // Cloned so the source channel's node stays unchanged while its attributes are
                // rewritten.
                showNode = showNodes[n].Clone();

                string start = showNode.Attributes["start"].Value;
                // Times are a 14-digit stamp optionally followed by a space and a zone. The zone
                // is split off and appended again after shifting, so a 20:30 +0100 show with
                // Offset 1 becomes 21:30 +0100.
                if (start.Contains(" "))
                { showzone = " " + start.Split(' ')[1]; }
                DateTime showstart = utils.ConvertToTime(start, true);
                // Offset is parsed as hours with the machine's current culture, and the same shift
                // is applied to both start and stop, so the show's length is unchanged.
                showstart = showstart.AddHours(double.Parse(Chan.Offset));

                string stop = showNode.Attributes["stop"].Value;
                DateTime showstop = utils.ConvertToTime(stop, true);
                showstop = showstop.AddHours(double.Parse(Chan.Offset));

                start = showstart.ToString("yyyyMMddHHmmss") + showzone;
                stop = showstop.ToString("yyyyMMddHHmmss") + showzone;

                showNode.Attributes["start"].Value = start;
                showNode.Attributes["stop"].Value = stop;
                showNode.Attributes["channel"].Value = Chan.Xmltv_Id;

                // Every copied show counts as both changed and a show in the per-channel summary.
                xTarget.Insert(showNode);
                uchan.Changed++;
                uchan.Shows++;

                Console.Write(".");
            }
            if (config.Mode.Contains("m")) { utils.recordTimePerUpdate("Stop"); }
            utils.Log(uchan, null, "\n   Summary for update of ");
            return true;
        }

        /// <summary>
        /// Parses the joined index text of one channel into shows and merges them into the target.
        /// Each record gets its date fixed and is filtered by period, age, title and length. It is
        /// then matched by start time and title against the stored channel document. New or
        /// differing shows get a type, optional detail fetches and merged fields before insertion.
        /// Returns true if any show was added, filled into a gap or changed.
        /// </summary>
        private static bool UpdateChannel(string strIndex, ChannelToUpdate Chan, XmlTarget xTarget)
        {
            Grab Grabber = new Grab();

            // scrub the general index
            Scrub scrubber = new Scrub(config, Chan, false);
            // second scrubber, used to look ahead at the next index record
            Scrub scrubber1 = new Scrub(config, Chan, true);

            // strange characters that seem to be not really visible, go haywire
            // on this program. One troublesome item is the '|' character that
            // we use to separate several fields in the output. Therefore we now
            // convert it.
            strIndex = strIndex.Replace("|", "!?!?!");

            if (!Chan.ScrubStrings.KeepTabs)
            { strIndex = strIndex.Replace("\t", " "); }

            // scrub in the Date and <img>URL/icon
            scrubber.ScrubDateAndLogo(strIndex, Chan.ScrubStrings);

            DateTime siteday;
            DateTime showday;
            DateTime showstart;
            DateTime showstop;
            // Counts down site days lying before today. It starts at the site's FirstDay and drops
            // by one on every day change, and shows are skipped while it is above zero.
            int Pastdays;
            // True when the index page supplied its own dates. Each day change then checks the
            // show date against the next listed date.
            bool force;
            // Set when an IndexDate option contains force, which accepts an index date other than
            // today instead of stopping.
            bool forceindexdate = false;
            // Limits the detail-page robots check to at most once per call.
            bool ismsg_rob = false;
            // Position of the next date in the '|'-separated date list; it becomes 1 once the
            // first date has been read.
            int sd = 0;

            // Site's current time, computed as UTC minus the site's Offset. An Offset of -01:00
            // gives UTC plus one hour.
            siteday = DateTime.UtcNow.Add(-Chan.ScrubStrings.Offset);
            showday = siteday;
            Pastdays = Chan.ScrubStrings.FirstDay;

            // Moves the show date FirstDay days earlier for sites whose index begins before today.
            // Pastdays then skips those days.
            showday = showday.AddDays(-Pastdays);
            force = false;
            if (Chan.ScrubStrings.IndexDate != null)
            { forceindexdate = Chan.ScrubStrings.IndexDate[0].Contains("force"); }
            // If the index page carries dates, the first one replaces the computed show date,
            // parsed in the site's culture.
            if (scrubber.Date != "")
            {
                try
                {
                    showday = Convert.ToDateTime(scrubber.Date.Split('|')[0], Chan.ScrubStrings.CultureInfo);
                    // If IndexDate is null, this line throws into the empty catch after showday
                    // has been set. force and sd then keep their defaults, and the wrong-date
                    // check does not run.
                    if (Chan.ScrubStrings.IndexDate[0].Contains("debug"))
                    {
                        utils.Log("\nDate conversion with CultureInfo : " + Chan.ScrubStrings.CultureInfo);
                        utils.Log("Date string scrubbed  : " + scrubber.Date.Split('|')[0]);
                        utils.Log("Date after conversion : " + showday.ToShortDateString());
                    }
                    force = true;
                    sd = 1;
                    // A first index date other than the site's today stops the grab by emptying
                    // strIndex, unless the force option was given; in that case shows are taken
                    // from that date.
                    if (showday.Date != siteday.Date)
                    {
                        if (!forceindexdate)
                        {
                            utils.Log("Grabbing stopped!"); utils.Log("This site returns an index page for the wrong date");
                            Console.WriteLine("\nWrong date in index page, grabbing stopped");
                            strIndex = "";
                        }
                        else
                        {
                            utils.Log("IndexDate 'force' option detected"); utils.Log("Date in index " + showday.ToShortDateString() + " differs from 'today'");
                            utils.Log("Date of first show = " + showday.ToShortDateString());
                        }
                    }
                }
                catch { }
            }

            // Holds this channel's counters and the existing time range in dtEarliestFrom and
            // dtLatestTo, which classify shows below. It is also what the summary log reports.
            UpdatedChannel UpdatedChan = new UpdatedChannel(Chan.xChannel, utils, scrubber);

            // OK, the strIndex variable can now hold all data required
            // start by splitting it per individual programme and store the
            // results in memory.

            string[] sa = scrubber.SplitIndex(strIndex, Chan.ScrubStrings);

            // SplitIndex returns null when no records are found. The whole loop is then skipped
            // and the missing shows are logged.
            if (sa != null)
            {
                // Both start at midnight of the show date, so the first record's previous stop is
                // midnight and cannot trigger the next-day shift.
                showstart = showday.Date;
                showstop = showday.Date;
                TimeSpan skip;
                TimeSpan skipshort;
                bool noskip;

                // first show in sa[]
                DateTime starttimeoneshowonly = config.TimeOneShowOnly;
                // FirstShow -1 means start at record 0 but drop shows starting before siteday. Any
                // other value starts the loop at that record.
                int FirstShow = 0;

                if (Chan.ScrubStrings.FirstShow != -1)
                { FirstShow = Chan.ScrubStrings.FirstShow; }

                // Write the <programme channel="" start="" stop=""/> sections to the xTarget Object
                for (int n = FirstShow; n < sa.Length; n++)
                {
                    Show show = new Show();

                    // Saved before this record is scrubbed, so the Previous fields still describe
                    // the earlier record.
                    SavePrevious(scrubber, scrubber);

                    // initialise values per show
                    show.Lang = Chan.ScrubStrings.CultureInfo.TwoLetterISOLanguageName;
                    show.RatingSystem = Chan.ScrubStrings.RatingSystem;
                    show.EpisodeNumSystem = Chan.ScrubStrings.EpisodeNumSystem;
                    show.SubtitlesType = Chan.ScrubStrings.SubtitlesType;

                    bool skipit = false;
                    string skipstring = "";
                    bool forced = false;
                    // Date prefix for this record's time strings, in the day-first form
                    // CultureInside parses. It follows showday, which moves on at every day
                    // change.
                    string sddots = showday.ToString("dd/MM/yyyy", CultureInside);
                    string indexrecord = sa[n];

                    // Times of the previous record, used below to detect a record that belongs to
                    // the next day.
                    DateTime prevshowstart = showstart;
                    DateTime prevshowstop = showstop;

                    // determine start/stop time
                    scrubber.ScrubIndexShowDetails(indexrecord, Chan.ScrubStrings);

                    string cacheStarttime = "";
                    string cacheStoptime = "";
                    bool dayjump = false;

                    // A record without a start time is skipped, and showstart and showstop keep
                    // the previous record's values.
                    if (scrubber.Start != "")
                    {
                        // first get hour/min of start ...
                        DateTime parsedstart = DateTime.Parse(scrubber.Start, Chan.ScrubStrings.CultureInfo);
                        // Only the hour and minute of the scrubbed start are used; the date always
                        // comes from showday.
                        string HourMin = parsedstart.ToString("HH:mm", CultureInside);

                        cacheStarttime = sddots + " " + HourMin;
                        cacheStoptime = cacheStarttime;

                        // The stop time comes, in this order, from an explicit stop, from the
                        // duration added to the start, or from the next record's start. A last
                        // record with none of these is skipped.
                        if (scrubber.Stop != "")
                        {
                            // if available, get stop time ..
                            cacheStoptime = sddots + " " + scrubber.Stop;
                        }
                        else if (scrubber.Duration != "")
                        {
                            // or alternatively ..
                            TimeSpan duration = TimeSpan.Parse(scrubber.Duration, CultureInside);

                            // A 01:30 duration on a 23:00 start gives 00:30 on the next date, and
                            // cacheStoptime keeps that full date.
                            showstop = DateTime.Parse(cacheStarttime, CultureInside).Add(duration);
                            cacheStoptime = showstop.ToString("dd/MM/yyyy HH:mm", CultureInside);

                            if (showstop.Date - showstart.Date == TimeSpan.FromDays(1)) { showstop += TimeSpan.FromDays(1); }
                        }
                        else
                        {
                            // The look-ahead scrubber first receives this record's Previous
                            // values, then scrubs the next record. The next record's start becomes
                            // this show's stop; if it has none, the stop stays equal to the start.
                            if (n < sa.Length - 1)
                            {
                                SavePrevious(scrubber, scrubber1);
                                scrubber1.ScrubIndexShowDetails(sa[n + 1], Chan.ScrubStrings); // check the next record for the start time
                                if (scrubber1.Start != "")
                                { cacheStoptime = sddots + " " + scrubber1.Start; }
                                showstop = DateTime.Parse(cacheStoptime, CultureInside);
                            }
                            else
                            { skipit = true; }
                        }
                        // Both times are re-parsed from the cached strings. showstop is on
                        // sddots's date unless the duration path produced a later one.
                        showstart = DateTime.Parse(cacheStarttime, CultureInside);
                        showstop = DateTime.Parse(cacheStoptime, CultureInside);
                    }
                    else
                    {
                        skipit = true;
                    }

                    if (Chan.ScrubStrings.FirstShow == -1 && showstart < siteday)
                    { skipit = true; }

                    // Used only in log messages: the start with the site's UTC offset, converted
                    // by ConvertToTime.
                    string starttimestring = (utils.ConvertToTime(showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc, false)).ToString();
                    DateTime tempShowDate = showday;
                    // With index dates, tempShowDate takes the date at position sd. Once the list
                    // is used up, force is turned off and later day changes are no longer checked.
                    if (force)
                    {
                        if (sd < scrubber.Date.Split('|').Length)
                        {
                            tempShowDate = Convert.ToDateTime(scrubber.Date.Split('|')[sd], Chan.ScrubStrings.CultureInfo);
                        }
                        else
                        {
                            force = false;
                        }
                    }

                    // A stop before the start means either midnight was crossed or the record is
                    // bad. If the stop is more than 4 hours earlier (23:30 to 00:15 is 23h15m),
                    // stop and show date move a day forward. A smaller gap (10:00 to 09:00) skips
                    // the record and counts it in Crap.
                    if (!skipit && showstop < showstart)
                    {
                        if (showstart - showstop > TimeSpan.FromHours(4))
                        {
                            showstop = showstop.Add(TimeSpan.FromDays(1));
                            showday = showday.Add(TimeSpan.FromDays(1));
                            dayjump = true;
                        }
                        else
                        {
                            skipit = true; UpdatedChan.Crap++;
                            skipstring = "negative show time! at " + starttimestring;
                        }
                    }

                    // If the previous show ends after this one starts, the record is taken to be
                    // on the next day. With a previous show of 23:00-23:50 and this start at 00:05
                    // on the same date, the difference is 23h45m, so start, stop and show date all
                    // move one day on.
                    if (!skipit && prevshowstop - showstart > TimeSpan.FromHours(0))
                    {
                        // update happens in past !!!?!!!
                        showstart = showstart.Add(TimeSpan.FromDays(1));
                        showstop = showstop.Add(TimeSpan.FromDays(1));
                        showday = showday.Add(TimeSpan.FromDays(1));
                        dayjump = true;
                    }


                    // check for skip start and stop
                    int pastdays = config.Days;
                    // The last day grabbed is today plus the smaller of Days and MaxDays - 1. With
                    // Days 5 and MaxDays 3, shows after today + 2 are skipped.
                    if (Chan.ScrubStrings.MaxDays - 1 < pastdays) { pastdays = Chan.ScrubStrings.MaxDays - 1; }
                    if (showstart.Date > DateTime.Now.AddDays(pastdays).Date)
                    {
                        skipit = true;
                    }
                    // Each day change advances the channel's day counter and show date and uses up
                    // one past day. With index dates, the new show date must equal the next listed
                    // date. A mismatch skips the show and sets n to sa.Length, so the loop ends
                    // after it.
                    if (dayjump)
                    {
                        Chan.Day += 1; Chan.ShowDate = showday; Pastdays--;
                        if (force)
                        {
                            tempShowDate = Convert.ToDateTime(scrubber.Date.Split('|')[sd], Chan.ScrubStrings.CultureInfo);
                            if (tempShowDate != showday)
                            {
                                skipit = true;
                                skipstring = " grabbing, Site error; indexpage for wrong date ( " + tempShowDate.ToString("d") + " should be " + showday.ToString("d") + ") !!";
                                n = sa.Length;
                            }
                            else
                            {
                                if (sd < scrubber.Date.Split('|').Length) { sd++; }
                            }
                        }
                    }
                    // From here sddots uses dashes, which CultureInside still parses day first.
                    sddots = showday.ToString("dd-MM-yyyy");

                    // Records are skipped while earlier site days remain, and any show starting
                    // before today is skipped as well.
                    if (Pastdays > 0) { skipit = true; }

                    if (showstart.Date < DateTime.Now.Date)
                    {
                        skipit = true;
                    }

                    string xsaveShowDate = sddots;
                    DateTime nextshowdate = showday.Date;
                    // Looks ahead at the next record's start, on the same date, to catch repeated
                    // records and overlaps.
                    if (n < sa.Length - 1)
                    {
                        scrubber1.ScrubIndexShowDetails(sa[n + 1], Chan.ScrubStrings);
                        DateTime nextshowstart = DateTime.Parse(xsaveShowDate + " " + scrubber1.Start, CultureInside);

                        // The next start moves to the next day when the current start or stop lies
                        // more than 4 hours after it, as with 23:00 followed by 01:00. It moves to
                        // the previous day when it lies more than 20 hours after the current
                        // start.
                        if (showstart - nextshowstart > TimeSpan.FromHours(4) || showstop - nextshowstart > TimeSpan.FromHours(4))
                        {
                            nextshowstart = nextshowstart.Add(TimeSpan.FromDays(1));
                            nextshowdate = nextshowdate.Add(TimeSpan.FromDays(1));
                        }
                        else if (nextshowstart - showstart > TimeSpan.FromHours(20))
                        {
                            nextshowstart = nextshowstart.Add(TimeSpan.FromDays(-1));
                            nextshowdate = nextshowdate.Add(TimeSpan.FromDays(-1));
                        }

                        DateTime tempnextshowstart = nextshowstart;

                        // If the next record starts before this one, n is moved past every
                        // following record that starts before the current show. This show's stop
                        // is then recomputed from its explicit stop, its duration or the new next
                        // record. Sites with NoPageOverlap skip this step.
                        if (!Chan.ScrubStrings.NoPageOverlap && nextshowstart < showstart && n < sa.Length - 2)
                        {
                            do
                            {
                                n++;
                                SavePrevious(scrubber1, scrubber1);
                                scrubber1.ScrubIndexShowDetails(sa[n + 1], Chan.ScrubStrings);
                                nextshowstart = tempnextshowstart;

                                // Each candidate start is parsed on nextshowdate and moved a day
                                // on when it falls more than 4 hours before the previous
                                // candidate.
                                tempnextshowstart = DateTime.Parse(nextshowdate.ToString("dd/MM/yyyy", CultureInside) + " " + scrubber1.Start, CultureInside);

                                if (nextshowstart - tempnextshowstart > TimeSpan.FromHours(4))
                                { tempnextshowstart = tempnextshowstart.Add(TimeSpan.FromDays(1)); nextshowdate = nextshowdate.Add(TimeSpan.FromDays(1)); }
                            } while (tempnextshowstart < showstart && n < sa.Length - 2);

                            n++;

                            if (scrubber.Stop != "")
                            {
                                cacheStoptime = sddots + " " + scrubber.Stop;
                            }
                            else if (scrubber.Duration != "")
                            {
                                // or alternatively ..
                                TimeSpan duration = TimeSpan.Parse(scrubber.Duration, CultureInside);

                                showstop = DateTime.Parse(cacheStarttime, CultureInside).Add(duration);
                                cacheStoptime = showstop.ToString("dd/MM/yyyy HH:mm", CultureInside);

                                if (showstop.Date - showstart.Date == TimeSpan.FromDays(1)) { showstop += TimeSpan.FromDays(1); }
                            }
                            else if (n < sa.Length - 1)
                            {
                                SavePrevious(scrubber, scrubber1);
                                scrubber1.ScrubIndexShowDetails(sa[n + 1], Chan.ScrubStrings); // check the next record for the start time
                                if (scrubber1.Start != "")
                                { cacheStoptime = sddots + " " + scrubber1.Start; }
                                showstop = DateTime.Parse(cacheStoptime, CultureInside);
                            }
                            else
                            {
                                skipit = true;
                            }
                        }
                        else if (showstop > nextshowstart && showstart < nextshowstart)
                        {
                            // adapt showstop time to next showstart
                            skipstring = "overlapping show at " + starttimestring;
                            // On overlap with the next show, d1 is this show's length and d2 the
                            // part after the next start. If d1/d2 is 3 or less the show is
                            // skipped; otherwise its stop is cut to the next start. With
                            // 10:00-11:00 and a next start of 10:50 the ratio is 60/10 = 6, so the
                            // stop is cut. A next start of 10:30 gives 2, so the show is skipped.
                            TimeSpan showduration = showstop - showstart;
                            double d1 = showduration.TotalMinutes;
                            showduration = showstop - nextshowstart;
                            double d2 = showduration.TotalMinutes;
                            if (d1 / d2 <= 3) { skipit = true; }
                            else { utils.Log("  " + skipstring + ", stoptime corrected!"); }
                            showstop = nextshowstart;
                        }
                    }

                    string correctiontype = "";

                    // A channel period such as 20:00 - 23:00 keeps only the shows inside it. A
                    // stop at or before the start wraps to the next day, so 22:00 - 02:00 runs
                    // past midnight.
                    if (Chan.Period != "")
                    {
                        DateTime starttime = DateTime.Parse(sddots + " " + Chan.Period.Split('-')[0].Trim(), CultureInside);
                        DateTime stoptime = DateTime.Parse(sddots + " " + Chan.Period.Split('-')[1].Trim(), CultureInside);

                        if (stoptime <= starttime) { stoptime = stoptime.AddDays(1); }
                        if (showstart >= starttime && showstop <= stoptime)
                        { }
                        else
                        {
                            skipit = true; skipstring = "; not within requested channel period";
                        }

                        // when requested start time is somewhere in a show, correct the show to the requested channel period
                        if (showstart < starttime && showstop > starttime)
                        {
                            // A show straddling the period start is clipped to it and kept, even
                            // if an earlier check had marked it skipped. A 19:30-20:30 show with
                            // period 20:00 - 23:00 becomes 20:00-20:30, with a warning put in
                            // front of its description.
                            showstart = starttime;
                            skipit = false;
                            correctiontype = "warning: show starts before " + starttime.ToString("t") + "!! ";
                            utils.Log("   start time before requested period start (" + starttime.ToString("t") + "), start time adapted");
                        }
                        if (showstart < stoptime && showstop > stoptime)
                        {
                            // A show running past the period end gets the same treatment, its stop
                            // cut back to the period stop.
                            showstop = stoptime;
                            skipit = false;
                            correctiontype = "warning: show ends after " + stoptime.ToString("t") + "!! ";
                            utils.Log("   stop time after requested period end (" + stoptime.ToString("t") + "), stop time adapted");
                        }
                    }

                    // One show only option
                    if (config.OneShowOnly)
                    {
                        // Keeps only the show running at the chosen time; Choice is how far that
                        // time lies after the show's start. A negative Choice moves the chosen
                        // time a day on, for this show and all later ones. With 21:00 chosen, a
                        // 20:30-22:00 show gives 30 minutes, within its 90, so it is forced. A
                        // show starting at 22:00 gives 23 hours and is skipped.
                        var Duration = showstop - showstart;
                        TimeSpan Choice = starttimeoneshowonly - showstart;
                        if (Choice < TimeSpan.FromTicks(0)) { starttimeoneshowonly = starttimeoneshowonly.Add(TimeSpan.FromDays(1)); Choice = Choice + TimeSpan.FromDays(1); }
                        if (Choice > Duration) { skipit = true; skipstring = "show starting at " + showstart.ToString() + ",  One-Show-Only mode!"; }
                        else { forced = true; }
                    }

                    // new optional feature to exclude certain or include only certain titles
                    string indextitle = scrubber.IndexTitle;
                    // A record without a title is counted in Crap and skipped.
                    if (indextitle == "") { skipit = true; UpdatedChan.Crap++; skipstring = "show without a title at " + starttimestring; }

                    // Excludes drop a show whose title contains any listed text. Includes drop it
                    // unless the title contains every listed text. Both comparisons are done in
                    // lower case.
                    if (Chan.Excludes != null)
                    {
                        foreach (string ex in Chan.Excludes)
                        {
                            if (indextitle.ToLower().Contains(ex.ToLower())) { skipit = true; UpdatedChan.Crap++; skipstring = "; showtitle contains " + ex; }
                        }
                    }
                    if (Chan.Includes != null)
                    {
                        foreach (string inc in Chan.Includes)
                        {
                            if (!indextitle.ToLower().Contains(inc.ToLower())) { skipit = true; UpdatedChan.Crap++; skipstring = "; showtitle doesn't contain " + inc; }
                        }
                    }

                    // The site's skip settings replace the global NoSkip, HourSkip and MinuteSkip
                    // only when the site sets SkipOverrule.
                    if (Chan.ScrubStrings.SkipOverrule)
                    {
                        noskip = Chan.ScrubStrings.NoSkip;
                        skip = Chan.ScrubStrings.HourSkip;
                        skipshort = Chan.ScrubStrings.MinuteSkip;
                    }
                    else
                    {
                        noskip = config.NoSkip;
                        skip = config.HourSkip;
                        skipshort = config.MinuteSkip;
                    }

                    // A MinuteSkip of 0 disables the short-show test. A show lasting HourSkip or
                    // longer counts as too long; that test also runs on already-skipped shows,
                    // changing only the counter and the message.
                    if (!noskip)
                    {
                        // Check for too short shows ...
                        if (skipshort != TimeSpan.FromMinutes(0) && showstop - showstart <= skipshort && skipit == false)
                        { skipit = true; UpdatedChan.Crap++; skipstring = "show shorter than " + skipshort.Minutes.ToString() + " minute(s) at " + starttimestring + " title " + indextitle; }
                        // ... and for too long shows
                        if (showstop - showstart >= skip)
                        { skipit = true; UpdatedChan.Crap++; skipstring = "show longer than " + skip.Hours.ToString() + " hour(s) at " + starttimestring + " title " + indextitle; }
                    }

                    //------------- Apply global options first -----------------------
                    if (skipit)
                    {
                        // Skips without a reason, such as past or out-of-range days, are silent.
                        // Other skips log the last reason that was set.
                        if (skipstring != "") { utils.Log("   skipped " + skipstring); }
                        continue;
                    }

                    bool forwardlookingdstswitching = false;
                    // Unlike the other mode checks, f must appear as its own token, separated by
                    // commas or spaces.
                    string[] modearray = config.Mode.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string modestring in modearray)
                    {
                        if (modestring == "f") { forwardlookingdstswitching = true; }
                    }

                    DateTime dsttime;
                    bool isdst;
                    // Until a switch is seen, each start and stop is converted with the channel's
                    // current offset and tested against the machine's time zone. A disagreement
                    // flips the channel's Dst flag and stores the new offset suffix, which all
                    // later shows then use. Without mode f, the site's UTC offset is used
                    // unchanged.
                    if (forwardlookingdstswitching)
                    {
                        if (!Chan.forwardlookingdstswitched)
                        {
                            if (Chan.ScrubStrings.Dst)
                            { dsttime = utils.ConvertToTime(showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false); }
                            else
                            { dsttime = utils.ConvertToTime(showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false); }

                            isdst = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dsttime);
                            if (isdst)
                            {
                                cacheStarttime = showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                            }
                            else
                            {
                                cacheStarttime = showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                            }
                            // does the summertime data correspond with curremt value for this channel timeoffset ... if not,
                            // then initiate timeoffset change for this channel, including startime of this show!!
                            if (isdst != Chan.ScrubStrings.Dst)
                            {
                                Chan.ScrubStrings.Dst = isdst;
                                // Substring(14) takes what follows the 14-digit yyyyMMddHHmmss
                                // stamp, for example ' +0200'.
                                Chan.forwardlookingdstswitched = true; Chan.timeoffsetswitched = cacheStarttime.Substring(14);

                                utils.Log("\nComing 'Day-Light-Saving-Time' change!"); utils.Log("Time-Offset change for all shows after starttime " + cacheStarttime);
                                utils.Log("Starting with show : " + indextitle + " at local time " + dsttime.ToString("dd/MM/yyyy HH:mm") + "\n");
                            }

                            // also check on endtime ... only change if starttime has not initiated it
                            if (Chan.ScrubStrings.Dst)
                            { dsttime = utils.ConvertToTime(showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false); }
                            else
                            { dsttime = utils.ConvertToTime(showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false); }

                            isdst = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dsttime);
                            if (isdst)
                            {
                                cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                            }
                            else
                            {
                                cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                            }
                            if (isdst != Chan.ScrubStrings.Dst)
                            {
                                Chan.ScrubStrings.Dst = isdst;
                                Chan.forwardlookingdstswitched = true; Chan.timeoffsetswitched = cacheStoptime.Substring(14);

                                utils.Log("\nComing 'Day-Light-Saving-Time' change!"); utils.Log("Time-Offset change for all shows after stoptime " + cacheStoptime);
                                utils.Log("Starting with show : " + indextitle + " at local time " + dsttime.ToString("dd/MM/yyyy HH:mm") + "\n");
                            }
                        }
                        else
                        { // apply timeoffset change for this channel, including startime or stoptime of this show!!
                            cacheStarttime = showstart.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;
                            cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.timeoffsetswitched;
                        }
                    }
                    else
                    {
                        cacheStarttime = showstart.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                        cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetUtc;
                    }

                    bool sameshow = false;
                    string showtype = "s";
                    XmlNodeList headshows = null;
                    // Stored shows are looked up by exact start and stop strings. When
                    // HasDetailStop lets the detail page change the stop, the lookup uses the
                    // start alone.
                    if (!Chan.ScrubStrings.HasDetailStop)
                    {
                        headshows = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + cacheStarttime + "\" and @stop = \"" + cacheStoptime + "\"]");
                    }
                    else
                    {
                        headshows = Chan.xChannel.SelectNodes("/channel/programme[@start = \"" + cacheStarttime + "\"]");
                    }
                    if (headshows.Count >= 1)
                    {
                        double titlematch = 0.0;
                        string cacheShowtitle = "";
                        string language = Chan.ScrubStrings.CultureInfo.TwoLetterISOLanguageName;

                        // When several stored shows share that start, the best title match is kept
                        // and the others are removed from the target.
                        if (headshows.Count > 1)
                        {
                            utils.Log("multiple entry of a show at " + cacheStarttime);

                            int best = 0;
                            for (int k = 0; k < headshows.Count; k++)
                            {
                                cacheShowtitle = headshows[k].SelectSingleNode("title[@lang = '" + language + "']").InnerText;
                                double matchvalue = utils.TitleMatch(cacheShowtitle, indextitle);

                                if (matchvalue > titlematch)
                                {
                                    if (k > 0) { xTarget.Remove(headshows[best]); }
                                    best = k;
                                    titlematch = matchvalue;
                                }
                                else
                                {
                                    xTarget.Remove(headshows[k]);
                                }
                            }
                        }

                        // Only the part before ':' is compared, so 'News: late' and 'News' both
                        // compare as 'News'.
                        cacheShowtitle = headshows[0].SelectSingleNode("title[@lang = \"" + language + "\"]").InnerText;

                        cacheShowtitle = cacheShowtitle.Split(':')[0];
                        indextitle = indextitle.Split(':')[0];

                        // A (?) or (!) marker in either title forces a fresh update. A title gets
                        // (?) when details were needed but gave no title, so such shows are redone
                        // on the next run.
                        if (cacheShowtitle.Contains("(?)") || cacheShowtitle.Contains("(!)")) { forced = true; }
                        if (indextitle.Contains("(?)") || indextitle.Contains("(!)")) { forced = true; }

                        titlematch = utils.TitleMatch(cacheShowtitle, indextitle);

                        // The records count as the same show when the title similarity reaches the
                        // site's TitleMatch threshold. Nothing is then written, and only a dot is
                        // printed.
                        if (titlematch >= Chan.ScrubStrings.TitleMatch) { sameshow = true; }
                    }

                    // Look in EPG data, check for possible duplicates, based on EPG is loaded plus
                    //  these new data has same start time. start time is always leading.
                    // if not found, then also check for option noincrement or have cleared EPG

                    if (!sameshow || forced)
                    // create show ...
                    {
                        if (config.Mode.Contains("m")) { utils.recordTimePerUpdate("Start"); }

                        string urlstring = scrubber.UrlShow;
                        string suburlstring = scrubber.IndexUrlSub;

                        // Shows inside the stored channel's time range are compared with the
                        // stored programmes they overlap. Shows outside that range are new at the
                        // beginning or the end.
                        if (UpdatedChan.dtLatestTo != UpdatedChan.dtEarliestFrom && showstart < UpdatedChan.dtLatestTo && showstop > UpdatedChan.dtEarliestFrom)
                        {
                            // this logic to improve to EPG to fit existing data !!!
                            XmlNodeList intersect = Chan.xChannel.SelectNodes("/channel/programme[substring(@start,1,12) < \"" + cacheStoptime.Substring(0, 12) + "\" and substring(@stop,1,12) > \"" + cacheStarttime.Substring(0, 12) + "\"]");

                            // Overlap tests compare the first 12 characters, yyyyMMddHHmm, as
                            // strings; the fixed width makes string order match time order. Any
                            // overlap makes the show a change (c). The show count drops by the
                            // number of overlapped shows, plus one for this show.
                            if (intersect.Count > 0)
                            {
                                showtype = "c";
                                UpdatedChan.Shows = UpdatedChan.Shows - intersect.Count + 1;
                                UpdatedChan.Changed++;
                                summary.NbrOfUpdates++;

                                int Replacecount = 0;

                                foreach (XmlNode IntersectNode in intersect)
                                {
                                    string replstart = IntersectNode.Attributes["start"].InnerText;
                                    string replstop = IntersectNode.Attributes["stop"].InnerText;
                                    DateTime replstartdt = utils.ConvertToTime(replstart, true);
                                    DateTime replstopdt = utils.ConvertToTime(replstop, true);
                                    string reptitle = IntersectNode["title"].InnerText; // considers no language here, 1 language per site

                                    // Normal channels log each replaced show and later remove
                                    // every overlapping one. Combined channels remove only shows
                                    // lying fully inside the new one, and trim partial overlaps
                                    // instead.
                                    if (!Chan.CombiChannel)
                                    {
                                        // Log before we might change the start / stop time !!
                                        show.Replaces[Replacecount] = "Replaces ----- start = " + utils.ConvertToTime(replstart, false) + " stop = " + utils.ConvertToTime(replstop, false) + " title = " + reptitle;
                                    }
                                    else
                                    {
                                        if (replstopdt <= showstop && replstartdt >= showstart)
                                        {
                                            // intersect[Replacecount] is the same node as
                                            // IntersectNode, because Replacecount counts the loop
                                            // iterations.
                                            xTarget.Remove(intersect[Replacecount]);
                                            show.Replaces[Replacecount] = "Replaces ----- start = " + utils.ConvertToTime(replstart, false) + " stop = " + utils.ConvertToTime(replstop, false) + " title = " + reptitle;
                                        }
                                        else if (replstopdt > showstart && replstartdt < showstart)
                                        {
                                            // Old programme slightly overlaps new programme, change end time of old one
                                            xTarget.CorrectShowTime(IntersectNode, "stop", cacheStarttime, config); show.Replaces[Replacecount] = "";
                                        }
                                        else if (replstartdt < showstop && replstopdt > showstop)
                                        {
                                            // Old programme slightly overlaps new programme, change start time of old one
                                            xTarget.CorrectShowTime(IntersectNode, "start", cacheStoptime, config); show.Replaces[Replacecount] = ""; IntersectNode.Attributes["start"].Value = cacheStoptime;
                                        }
                                        else if (replstartdt < prevshowstart && replstopdt > showstop)
                                        {
                                            // Extra data inside existing programme AND triggering site-index, remove reference
                                            show.Replaces[Replacecount] = "";
                                        }
                                    }
                                    Replacecount++;
                                }

                                if (!Chan.CombiChannel)
                                {
                                    // if the intersect occurs by more than ONE show, adhere to the
                                    // rule to delete all 'inside' shows in case of $chcombi$
                                    foreach (XmlNode InsideNode in intersect)
                                    {
                                        xTarget.Remove(InsideNode);
                                    }
                                }
                            }

                            else if (intersect.Count == 0)
                            {
                                // A show inside the range with no overlap fills a gap (g). It
                                // becomes a repair (r) when it lies fully within one of the
                                // channel's repair ranges.
                                showtype = "g";

                                // First we must find what is in inside the repairs element for this channel
                                XmlNodeList repaired = Chan.xChannel.SelectNodes("//repairs/repair");

                                if (repaired.Count > 0)
                                {
                                    foreach (XmlNode repair in repaired)
                                    {
                                        // Repair bounds are 12-digit numbers, compared with the
                                        // first 12 characters of the new start and stop.
                                        long start = Int64.Parse(repair.Attributes["start"].Value);
                                        long stop = Int64.Parse(repair.Attributes["stop"].Value);

                                        if (Int64.Parse(cacheStarttime.Substring(0, 12)) >= start && Int64.Parse(cacheStoptime.Substring(0, 12)) <= stop)
                                        {
                                            showtype = "r";
                                        }
                                    }
                                }

                                // The first stored show starting at or after the new stop is
                                // logged as the show this one is added before.
                                XmlNode afteredge = Chan.xChannel.SelectSingleNode("/channel/programme[substring(@start,1,12) >= \"" + cacheStoptime.Substring(0, 12) + "\"]");
                                string afterstart = utils.ConvertToTime(afteredge.Attributes["start"].InnerText, false).ToString();
                                string afterstop = utils.ConvertToTime(afteredge.Attributes["stop"].InnerText, false).ToString();
                                string aftertitle = afteredge["title"].InnerText;    // considers no language here, 1 language per site
                                show.Replaces[0] = "Added before - start = " + afterstart + " stop = " + afterstop + " title = " + aftertitle;

                                summary.NbrOfUpdates++; UpdatedChan.Gaps++; UpdatedChan.Shows++;
                            }
                        }
                        else
                        {
                            //  decide wetter in After or new channel
                            if (showstart >= UpdatedChan.dtLatestTo) { UpdatedChan.Added2End++; }
                            // Outside the range, a show counts as added to the end when it starts
                            // at or after the latest stored stop. It counts as added to the
                            // beginning when it ends at or before the earliest stored start.
                            if (showstop <= UpdatedChan.dtEarliestFrom) { UpdatedChan.Added2Begin++; }
                            showtype = "n";
                            summary.NbrOfNewShows++; UpdatedChan.Shows++;
                        }

                        // Forced shows are always typed r, overriding whatever type was found
                        // above.
                        if (forced) { showtype = "r"; }

                        show.Start = cacheStarttime;
                        show.Stop = cacheStoptime;
                        show.Channel = Chan.xChannel.DocumentElement.Attributes["id"].Value;

                        show.Type = showtype;
                        // fetch detail page stuff now ...

                        // showdetails, if this site has individual programme info in detail
                        bool needshowdetails = true;
                        // Detail pages are fetched unless the site is index-only or the record has
                        // no show URL.
                        if (Chan.ScrubStrings.IndexPageOnly || urlstring == "")
                        { needshowdetails = false; }

                        if (needshowdetails)
                        {
                            string strShowPageIndex = null;
                            string strShowPageSub = null;


                            // Per-show delay, the site value winning when it is non-zero, applied
                            // before every detail fetch.
                            int showdelay = config.ShowDelay;
                            if (Chan.ScrubStrings.ShowDelay != 0)
                            { showdelay = Chan.ScrubStrings.ShowDelay; }
                            utils.Wait(showdelay);

                            // The robots check for the detail and subdetail URLs runs at most once
                            // per channel update. It is skipped with mode '!', or when the index
                            // check already refused.
                            if (!config.Mode.Contains("!") && !ismsg_rob && Chan.Allowed)
                            {
                                Chan.Allowed = Chan.ScrubStrings.CheckRobots(urlstring, config);
                                if (suburlstring != "" && Chan.Allowed)
                                {
                                    Chan.Allowed = Chan.ScrubStrings.CheckRobots(suburlstring, config);
                                }

                                ismsg_rob = true;

                                if (!Chan.Allowed)
                                {
                                    Console.WriteLine("\n\n  !! -- Warning : " + Chan.Site + " doesn't allow EPG grabbing !!");
                                    Console.WriteLine("It is advised to disable this channel / site from your Channel list\n");

                                    utils.Log("\n\n  !! -- Warning : " + Chan.Site + " doesn't allow EPG grabbing !!");
                                    utils.Log("It is advised to disable this channel / site from your Channel list\n");
                                }
                            }

                            // check for exceptional headers like postdata for url_showdetail
                            if (Chan.ScrubStrings.ShowUrlHeaders != null)
                            {
                                // As for the index URL, postdata headers are expanded into
                                // ShowUrlPostData, here with 'index_variable_element' only. The
                                // last postdata header expanded is the one kept.
                                for (int hn = 0; hn < Chan.ScrubStrings.ShowUrlHeaders.Length; hn++)
                                {
                                    string tmpheaderstring = Chan.ScrubStrings.ShowUrlHeaders[hn];
                                    if (tmpheaderstring.StartsWith("postdata"))
                                    {
                                        bool debug = false;
                                        // read first function entry in strShowDetailUrl, check for debug
                                        try
                                        {
                                            if (Chan.ScrubStrings.ShowUrl[0].Contains("debug"))
                                            {
                                                debug = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        // now check the operation entry as well, in case main config.debug mode is on
                                        // and this test reading of the first function entry did not return debug
                                        foreach (string op in Chan.ScrubStrings.Operations.Values)
                                        {
                                            if (op.StartsWith("index_urlshow") && op.Contains("(debug"))
                                            {
                                                debug = true;
                                                break;
                                            }
                                        }
                                        // if index_urlshow contains debug string then log
                                        if (debug)
                                        {
                                            utils.Log("\nindex_urlshow.header postdata:");
                                            utils.Log(tmpheaderstring);
                                            utils.Log("\nexpanded to :");
                                        }
                                        // replace all kind of strings that can occur inside the header string
                                        tmpheaderstring = tmpheaderstring.Replace("'index_variable_element'", scrubber.IndexVariableElement);
                                        Chan.ScrubStrings.ShowUrlPostData = tmpheaderstring;
                                        if (debug)
                                        {
                                            utils.Log(Chan.ScrubStrings.ShowUrlPostData);
                                        }
                                    }
                                }
                            }
                            // check for exceptional headers like postdata for index_subdetail_url
                            if (Chan.ScrubStrings.IndexSubdetailUrlHeaders != null)
                            {
                                // Subdetail postdata headers are expanded the same way into
                                // IndexSubdetailUrlPostData.
                                for (int hn = 0; hn < Chan.ScrubStrings.IndexSubdetailUrlHeaders.Length; hn++)
                                {
                                    string tmpheaderstring = Chan.ScrubStrings.IndexSubdetailUrlHeaders[hn];
                                    if (tmpheaderstring.StartsWith("postdata"))
                                    {
                                        bool debug = false;
                                        // read first function entry in strShowDetailUrl, check for debug
                                        try
                                        {
                                            if (Chan.ScrubStrings.IndexSubdetailUrl[0].Contains("debug"))
                                            {
                                                debug = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        // now check the operation entry as well, in case main config.debug mode is on
                                        // and this test reading of the first function entry did not return debug
                                        if (!debug)
                                        {
                                            foreach (string op in Chan.ScrubStrings.Operations.Values)
                                            {
                                                if (op.StartsWith("index_urlsubdetail") && op.Contains("(debug"))
                                                {
                                                    debug = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // if index_urlsubdetail contains debug string then log
                                        if (debug)
                                        {
                                            utils.Log("\nindex_urlsubdetail.header postdata:");
                                            utils.Log(tmpheaderstring);
                                            utils.Log("\nexpanded to :");
                                        }
                                        // replace all kind of strings that can occur inside the header string
                                        tmpheaderstring = tmpheaderstring.Replace("'index_variable_element'", scrubber.IndexVariableElement);
                                        Chan.ScrubStrings.IndexSubdetailUrlPostData = tmpheaderstring;
                                        if (debug)
                                        {
                                            utils.Log(Chan.ScrubStrings.IndexSubdetailUrlPostData);
                                        }
                                    }
                                }
                            }

                            // The subdetail page is fetched only if the detail page arrived.
                            // show.Type is passed to the detail fetch and an empty type to the
                            // subdetail fetch.
                            if (!config.Mode.Contains("w") && Chan.ScrubStrings.GrabEngine != "wget")
                            {
                                strShowPageIndex = Grabber.FetchHtmlPage(new string[] { urlstring }, "detail", Chan.ScrubStrings, show.Type, config, utils);
                                if (strShowPageIndex != null)
                                { strShowPageSub = Grabber.FetchHtmlPage(new string[] { suburlstring }, "subdetail", Chan.ScrubStrings, "", config, utils); }
                            }
                            else
                            {
                                strShowPageIndex = Grabber.FetchHtmlPageWithWget(urlstring, false, Chan.ScrubStrings, show.Type, config, "nobat");
                                if (strShowPageIndex != null)
                                { strShowPageSub = Grabber.FetchHtmlPageWithWget(suburlstring, false, Chan.ScrubStrings, "", config, "nobat"); }
                            }
                            if (strShowPageIndex != null)
                            {
                                if (!Chan.ScrubStrings.KeepTabs)
                                {
                                    strShowPageIndex = strShowPageIndex.Replace("\t", " ");
                                    strShowPageSub = strShowPageSub?.Replace("\t", " ");
                                }
                                // '|' separates values inside scrubbed fields, so the page's own
                                // '|' characters are replaced before scrubbing.
                                strShowPageIndex = strShowPageIndex.Replace("|", "!??!");
                                strShowPageSub = strShowPageSub?.Replace("|", "!??!");

                                scrubber.ScrubShowDetails(strShowPageIndex, Chan.ScrubStrings); // scrub the specific programme detail info
                                string subdetailurl = scrubber.UrlSub;
                                // A subdetail URL found on the detail page replaces the subdetail
                                // page already fetched from the index URL.
                                if (subdetailurl != "")
                                {
                                    if (!config.Mode.Contains("w") && Chan.ScrubStrings.GrabEngine != "wget")
                                    { strShowPageSub = Grabber.FetchHtmlPage(new string[] { subdetailurl }, "subdetail", Chan.ScrubStrings, "", config, utils); }
                                    else
                                    {
                                        strShowPageSub = Grabber.FetchHtmlPageWithWget(subdetailurl, false, Chan.ScrubStrings, "", config, "nobat");
                                    }
                                }
                                if (strShowPageSub != null) { scrubber.ScrubSubDetails(strShowPageSub, Chan.ScrubStrings); } // scrub the specific programme detail info
                            }
                            else
                            {
                                // If the detail fetch fails, the details are cleared and the
                                // index values stay, so the title becomes the index title + " (?)".
                                scrubber.ClearDetails();
                            }
                        }
                        else
                        {
                            Console.Write(show.Type);
                        }

                        // With HasDetailStop, a stop or duration from the detail pages overrides
                        // the index stop. A time-only stop is placed on the start's date, and a
                        // stop more than 4 hours before the start moves to the next day.
                        if (Chan.ScrubStrings.HasDetailStop)
                        {
                            if (scrubber.StopAlternative != "" || scrubber.DurationAlternative != "")
                            {
                                DateTime scrubstoptime = showstop;
                                if (scrubber.StopAlternative != "")
                                {
                                    // NoCurrentDateDefault leaves a time-only string on
                                    // DateTime.MinValue's date instead of today, which is how a
                                    // missing date is recognised.
                                    if (!DateTime.TryParse(scrubber.StopAlternative, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out scrubstoptime))
                                    { scrubstoptime = showstop; }
                                    // A stop without a date is on the day of the show's start.
                                    else if (scrubstoptime.Date == DateTime.MinValue) { scrubstoptime = showstart.Date + scrubstoptime.TimeOfDay; }
                                }
                                else if (scrubber.DurationAlternative != "")
                                {
                                    TimeSpan duration;
                                    if (!TimeSpan.TryParse(scrubber.DurationAlternative, out duration))
                                    { duration = showstop - showstart; }
                                    scrubstoptime = showstart.Add(duration);
                                }
                                // A detail stop time that wraps past midnight ends the next day.
                                if (scrubstoptime < showstart && showstart - scrubstoptime > TimeSpan.FromHours(4)) { scrubstoptime = scrubstoptime.Add(TimeSpan.FromDays(1)); }
                                // A changed stop rebuilds cacheStoptime with the DST or standard
                                // offset, chosen by the machine's time zone.
                                if (scrubstoptime != showstop)
                                {
                                    showstop = scrubstoptime;
                                    if (Chan.ScrubStrings.Dst)
                                    { dsttime = utils.ConvertToTime(showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst, false); }
                                    else
                                    { dsttime = utils.ConvertToTime(showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd, false); }

                                    isdst = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dsttime);
                                    if (isdst)
                                    {
                                        cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetDst;
                                    }
                                    else
                                    {
                                        cacheStoptime = showstop.ToString("yyyyMMddHHmmss") + Chan.ScrubStrings.TimeOffsetStd;
                                    }
                                }
                            }
                        }

                        // Title
                        string xmlbufferS = "";
                        // The title comes from the detail page if set, else from the subdetail
                        // page. An empty result after a detail fetch becomes the index title
                        // followed by (?).
                        if (scrubber.Title != null) { xmlbufferS = scrubber.Title; }
                        else { xmlbufferS = scrubber.SubdetailTitle; }

                        if (needshowdetails && xmlbufferS == "")
                        { xmlbufferS = scrubber.IndexTitle + " (?)"; }   // (?) added to make such titles easier to find !

                        // if Index only, clear scrubbed details to null
                        if (!needshowdetails)
                        {
                            // Index-only shows drop any detail values and take every field from
                            // the index record.
                            scrubber.ClearDetails();
                            xmlbufferS = scrubber.IndexTitle;
                        }

                        // A title that differs from the index title is only logged, never
                        // corrected.
                        if (xmlbufferS != scrubber.IndexTitle.Trim() && !forced)
                        {
                            if (needshowdetails && Chan.ScrubStrings.TitleMatch > 0)
                            {
                                utils.Log("   Suspicious      title in index page  = " + scrubber.IndexTitle); utils.Log("      differs from title in showdetails = " + xmlbufferS);
                            }
                        }
                        show.Title = utils.stripNonValidXMLCharacters(xmlbufferS);

                        // TitleOriginal
                        xmlbufferS = "";
                        // The original title comes from the detail page, then the subdetail page,
                        // then the index, together with that source's language.
                        if (scrubber.TitleOriginal != "") { xmlbufferS = scrubber.TitleOriginal; show.TitleLanguage = scrubber.TitleLanguage; }
                        else if (scrubber.SubdetailTitleOriginal != "") { xmlbufferS = scrubber.SubdetailTitleOriginal; show.TitleLanguage = scrubber.SubdetailTitleLanguage; }
                        else if (scrubber.IndexTitleOriginal != "") { xmlbufferS = scrubber.IndexTitleOriginal; show.TitleLanguage = scrubber.IndexTitleLanguage; }
                        if (xmlbufferS != "") { show.TitleOriginal = utils.stripNonValidXMLCharacters(xmlbufferS.Replace("|", " ").Trim()); }

                        // SubTitle
                        xmlbufferS = "";
                        if (scrubber.SubTitle != null) { xmlbufferS = scrubber.SubTitle; }
                        else { xmlbufferS = scrubber.SubdetailSubTitle; }
                        // Index and detail subtitles are joined with '. ', so 'Part 1' and 'The
                        // Return' give 'Part 1. The Return'.
                        if (xmlbufferS != "" || scrubber.IndexSubTitle != "")
                        {
                            string semitemp = "";
                            if (scrubber.IndexSubTitle != "" && xmlbufferS != "")
                            { semitemp = scrubber.IndexSubTitle + "|" + xmlbufferS; }
                            else if (scrubber.IndexSubTitle != "" && xmlbufferS == "")
                            { semitemp = scrubber.IndexSubTitle; }
                            else { semitemp = xmlbufferS; }
                            show.SubTitle = utils.stripNonValidXMLCharacters(semitemp.Replace("|", ". ").Trim());
                        }

                        // The description joins the index, detail and subdetail texts. For
                        // 'Drama.', empty and 'Story', the string Drama.||Story| loses its doubled
                        // separator, the period before a separator and the trailing separator,
                        // leaving Drama|Story and then 'Drama. Story'. Character 0x85 becomes
                        // three periods. Combined channels always get a description carrying the
                        // site channel text.
                        if (scrubber.Description != "" || scrubber.SubdetailDescription != "" || scrubber.IndexDescription != "" || Chan.CombiChannel)
                        {
                            string stringwork = "";
                            stringwork = scrubber.IndexDescription + "|" + scrubber.Description + "|" + scrubber.SubdetailDescription + "|";
                            stringwork = stringwork.Replace("||", "|").Replace(".|", "|").Replace(". |", "|");
                            if (stringwork.StartsWith("|")) { stringwork = stringwork.Substring(1, stringwork.Length - 1); }
                            if (stringwork.EndsWith("|")) { stringwork = stringwork.Substring(0, stringwork.Length - 1); }
                            stringwork = stringwork.Replace("|", ". ").Trim();
                            stringwork = stringwork.Replace('\x85'.ToString(), "...");
                            stringwork = utils.stripNonValidXMLCharacters(stringwork);

                            string extrachanneltext = "";

                            string extrashowtext = "";
                            if (Chan.CombiChannel) { extrachanneltext = " (" + Chan.SiteChannel + Chan.ScrubStrings.SiteUrl + ")"; }
                            // The show type in brackets is appended unless the mode contains n.
                            if (!config.Mode.Contains("n")) { extrashowtext = " (" + show.Type + ")"; }

                            show.Description = correctiontype + stringwork + extrachanneltext + extrashowtext.Trim();
                        }

                        if (scrubber.Category != "" || scrubber.IndexCategory != "" || scrubber.SubdetailCategory != "")
                        {
                            // Categories from all three sources are added in order, and parts
                            // exactly equal to an already added category are dropped.
                            string semitemp = scrubber.IndexCategory + "|" + scrubber.Category + "|" + scrubber.SubdetailCategory;
                            string[] seps = semitemp.Split('|');
                            int m = 0;
                            int mm = 0;
                            // since we can't predict the category number, we have to make a collection dynamically
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    bool isdupl = false;
                                    if (m > 0)
                                    {
                                        for (int mh = 0; mh < show.Category.Count; mh++)
                                        {
                                            if (part == show.Category[mh]) { isdupl = true; }
                                        }
                                    }
                                    if (!isdupl)
                                    {
                                        show.Category[mm] = utils.stripNonValidXMLCharacters(part.Trim());
                                        mm++;
                                    }
                                    m++;
                                }
                            }
                        }

                        // Director
                        if (scrubber.Director != "" || scrubber.IndexDirector != "" || scrubber.SubdetailDirector != "")
                        {
                            // Directors, and the other person lists below, take every non-empty
                            // '|' part: index first, then detail, then subdetail, without removing
                            // duplicates.
                            string semitemp = scrubber.IndexDirector + "|" + scrubber.Director + "|" + scrubber.SubdetailDirector;
                            string[] seps = semitemp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Directors[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }
                        if (scrubber.Actor != "" || scrubber.IndexActor != "" || scrubber.SubdetailActor != "")
                        {
                            string semitemp = scrubber.IndexActor + "|" + scrubber.Actor + "|" + scrubber.SubdetailActor;
                            string[] seps = semitemp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Actors[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }
                        if (scrubber.Presenter != "" || scrubber.IndexPresenter != "" || scrubber.SubdetailPresenter != "")
                        {
                            string semitemp = scrubber.IndexPresenter + "|" + scrubber.Presenter + "|" + scrubber.SubdetailPresenter;
                            string[] seps = semitemp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Presenters[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }

                        if (scrubber.Producer != "" || scrubber.IndexProducer != "" || scrubber.SubdetailProducer != "")
                        {
                            string temp = scrubber.IndexProducer + "|" + scrubber.Producer + "|" + scrubber.SubdetailProducer;
                            string[] seps = temp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Producers[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }

                        if (scrubber.Writer != "" || scrubber.IndexWriter != "" || scrubber.SubdetailWriter != "")
                        {
                            string temp = scrubber.IndexWriter + "|" + scrubber.Writer + "|" + scrubber.SubdetailWriter;
                            string[] seps = temp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Writers[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }

                        if (scrubber.Composer != "" || scrubber.IndexComposer != "" || scrubber.SubdetailComposer != "")
                        {
                            string temp = scrubber.IndexComposer + "|" + scrubber.Composer + "|" + scrubber.SubdetailComposer;
                            string[] seps = temp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Composers[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }

                        if (scrubber.Commentator != "" || scrubber.IndexCommentator != "" || scrubber.SubdetailCommentator != "")
                        {
                            string temp = scrubber.IndexCommentator + "|" + scrubber.Commentator + "|" + scrubber.SubdetailCommentator;
                            string[] seps = temp.Split('|');
                            int m = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.Commentators[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    m++;
                                }
                            }
                        }

                        if (scrubber.Rating != "" || scrubber.IndexRating != "" || scrubber.SubdetailRating != "")
                        {
                            // Icons stay aligned with ratings by source position: m1 advances for
                            // every part, m only for filled ones. A rating found only in the
                            // detail source is stored in RatingValue[0] and gets the detail icon,
                            // seps1[1].
                            string temp = scrubber.IndexRating + "|" + scrubber.Rating + "|" + scrubber.SubdetailRating;
                            string[] seps = temp.Split('|');
                            string tempicon = scrubber.IndexRatingIcon + "|" + scrubber.RatingIcon + "|" + scrubber.SubdetailRatingIcon;
                            string[] seps1 = tempicon.Split('|');
                            int m = 0;
                            int m1 = 0;
                            foreach (string part in seps)
                            {
                                if (part != "")
                                {
                                    show.RatingValue[m] = utils.stripNonValidXMLCharacters(part.Trim());
                                    if (m1 < seps1.Length) { show.RatingIcon[m] = utils.stripNonValidXMLCharacters(seps1[m1].Trim()); }
                                    m++;
                                    m1++;
                                }
                                else
                                { m1++; }
                            }
                        }

                        // Single-value fields prefer detail, then subdetail, then index. The list
                        // fields above instead keep values from all sources.
                        if (scrubber.ProductionDate != "") { show.ProductionDate = scrubber.ProductionDate; }
                        else if (scrubber.SubdetailProductionDate != "") { show.ProductionDate = scrubber.SubdetailProductionDate; }
                        else if (scrubber.IndexProductionDate != "") { show.ProductionDate = scrubber.IndexProductionDate; }

                        if (scrubber.StarRating != "") { show.StarRating[0] = scrubber.StarRating; }
                        else if (scrubber.SubdetailStarRating != "") { show.StarRating[0] = scrubber.SubdetailStarRating; }
                        else if (scrubber.IndexStarRating != "") { show.StarRating[0] = scrubber.IndexStarRating; }
                        if (show.StarRating != null) { show.StarRatingSystem[0] = ""; }

                        if (scrubber.EpisodeNum != "") { show.EpisodeNum = scrubber.EpisodeNum; }
                        else if (scrubber.SubdetailEpisodeNum != "") { show.EpisodeNum = scrubber.SubdetailEpisodeNum; }
                        else if (scrubber.IndexEpisodeNum != "") { show.EpisodeNum = scrubber.IndexEpisodeNum; }
                        show.EpisodeNum = utils.stripNonValidXMLCharacters(show.EpisodeNum);

                        if (scrubber.ShowIcon != "") { show.ShowIcon = scrubber.ShowIcon; }
                        else if (scrubber.SubdetailShowIcon != "") { show.ShowIcon = scrubber.SubdetailShowIcon; }
                        else if (scrubber.IndexShowIcon != "") { show.ShowIcon = scrubber.IndexShowIcon; }
                        show.ShowIcon = utils.stripNonValidXMLCharacters(show.ShowIcon);

                        if (scrubber.VideoAspect != "") { show.VideoAspect = scrubber.VideoAspect; }
                        else if (scrubber.SubdetailVideoAspect != "") { show.VideoAspect = scrubber.SubdetailVideoAspect; }
                        else if (scrubber.IndexVideoAspect != "") { show.VideoAspect = scrubber.IndexVideoAspect; }
                        show.VideoAspect = utils.stripNonValidXMLCharacters(show.VideoAspect);

                        if (scrubber.VideoQuality != "") { show.VideoQuality = scrubber.VideoQuality; }
                        else if (scrubber.SubdetailVideoQuality != "") { show.VideoQuality = scrubber.SubdetailVideoQuality; }
                        else if (scrubber.IndexVideoQuality != "") { show.VideoQuality = scrubber.IndexVideoQuality; }
                        show.VideoQuality = utils.stripNonValidXMLCharacters(show.VideoQuality);

                        // Each flag is "true" when any source says true, and null otherwise.
                        if (scrubber.Subtitles == "true" || scrubber.IndexSubtitles == "true" || scrubber.SubdetailSubtitles == "true") { show.Subtitles = "true"; }
                        else { show.Subtitles = null; }
                        if (scrubber.Premiere == "true" || scrubber.IndexPremiere == "true" || scrubber.SubdetailPremiere == "true") { show.Premiere = "true"; }
                        else { show.Premiere = null; }
                        if (scrubber.PreviousShown == "true" || scrubber.IndexPreviousShown == "true" || scrubber.SubdetailPreviousShown == "true") { show.PreviousShown = "true"; }
                        else { show.PreviousShown = null; }

                        xTarget.Insert(show);
                        if (config.Mode.Contains("m")) { utils.recordTimePerUpdate("Stop"); }
                        // Corrections and forced updates are logged per show; plain new shows are
                        // not.
                        if (show.Type != "n" && !forced) { utils.Log(UpdatedChan, show, "Epg Correction : "); }
                        if (forced) { if (config.OneShowOnly) { utils.Log(UpdatedChan, show, "Forced update, One-Show-Only mode : "); } else { utils.Log(UpdatedChan, show, "Forced update : "); } }
                    } // create show
                    else
                    {
                        // An unchanged show only prints a dot and counts as unchanged.
                        Console.Write(".");
                        UpdatedChan.UnChanged++;
                    }
                } // for a number of shows in the sites programme index
            } // if scrubber.SplitIndex
            else
            { utils.Log("Cannot find any shows on the Index Page !"); Console.WriteLine("\nCannot find any shows on the Index Page !"); }

            // apply channel logos
            if (UpdatedChan.Logo != null)
            { xTarget.InsertChannelLogo(UpdatedChan); }

            // count the shows of this channel
            XmlNodeList xshows = xTarget.XTarget.SelectNodes("/tv/programme[@channel = \"" + UpdatedChan.Name + "\"]");
            // The show count is taken from the target after the update, replacing the running
            // counter.
            UpdatedChan.Shows = xshows.Count;

            if (config.Mode.Contains("m"))
            {
                // Mode m prints tsTimePerUpdate in seconds, cut to four characters (0.734512
                // becomes 0.73), then resets the timer.
                if (utils.tsTimePerUpdate.TotalSeconds > 0 && UpdatedChan.Added2Begin + UpdatedChan.Added2End + UpdatedChan.Gaps + UpdatedChan.Changed > 0)
                {
                    string secondsperupdate = utils.tsTimePerUpdate.TotalSeconds.ToString();
                    Console.WriteLine("\n" + secondsperupdate.Substring(0, Math.Min(4, secondsperupdate.Length)) + " sec/update");
                    utils.recordTimePerUpdate("Reset");
                }
                else
                {
                    Console.Write("\n");
                }
            }
            else
            { Console.Write("\n"); }

            utils.Log(UpdatedChan, null, "\n   Summary for update of ");

            // indicate channel change occured
            return (UpdatedChan.Gaps + UpdatedChan.Changed + UpdatedChan.Added2Begin + UpdatedChan.Added2End) > 0;
        }
    } // Class
}
