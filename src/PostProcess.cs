/*
 * Enriches an XMLTV guide after grabbing, using up to two passes chosen from the process entries
 * handed to the constructor. The MDB pass selects movie and series candidates and looks each one
 * up, either in a local XML cache or by fetching and scraping one or two configured sites. It then
 * rewrites matched programmes through templates, keeps the cache and a no-match record up to date,
 * and writes the result to a separate file. The REX pass rewrites every programme of the same
 * input guide through its own templates. MdbConfig, RexConfig and MdbIni turn config files into
 * the settings these passes read. Much state is static and shared: the constructor sets the first
 * site's MdbIni, the Scrub engine, the grabber and the current MdbScrub, and PrimarySearch, Select
 * and MdbScrub read them directly, so a new MdbScrub has to be in place before each show's search
 * starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Web;

namespace LorveTro
{
    partial class PostProcess
    {
        /// <summary>
        /// Page fetcher shared by the whole pass. The site loop in the constructor uses it for
        /// search pages, and MdbScrub.Convert2Scrub reaches it through this static field for detail
        /// pages.
        /// </summary>
        public static Grab grab = new Grab();
        /// <summary>
        /// Input guide loaded by XSource. Both passes edit its programme nodes in place and then
        /// write the whole document to a target file that XmltvFileName keeps apart from the input
        /// path.
        /// </summary>
        public static XmlDocument Xmltv = new XmlDocument();
        /// <summary>
        /// Folder holding mdb.config.xml and the site .ini files, built from the configured path
        /// plus "mdb" and a directory separator.
        /// </summary>
        public static string MdbConfigIniLogPath;
        public static string MdbConfigFile;
        /// <summary>
        /// Templates and target file for the MDB pass. The MdbConfig constructor assigns this from
        /// the same settings node it reads, so it only exists once mdbconfig has been built
        /// successfully.
        /// </summary>
        public static RexConfig mdbrex;
        /// <summary>
        /// Parsed mdb.config.xml. Select, PrimarySearch and MdbScrub read its selection lists,
        /// match lists and minimum scores through this static field, not through a passed
        /// reference.
        /// </summary>
        public static MdbConfig mdbconfig;
        /// <summary>
        /// Settings object passed to every page fetch. The constructor copies the first site's
        /// encoding into its Encoder[1] before any page is requested.
        /// </summary>
        public static SiteIni siteini;
        /// <summary>
        /// Rules of the first site in the site list. URL building, the StringMatch threshold, the
        /// modify operations and element scraping all read this instance; the site loop keeps its
        /// own per-site copies in a local array.
        /// </summary>
        public static MdbIni mdbini;
        /// <summary>
        /// Scrape state of the show being processed. It is replaced for each show and read through
        /// this static field by PrimarySearch, MdbScrub and the cache code, so the values it holds
        /// always belong to the current show.
        /// </summary>
        public static MdbScrub mdbscrub;
        public static string RexConfigIniLogPath;
        public static string RexConfigFile;
        /// <summary>
        /// Parsed rex.config.xml, used by the REX pass for both its templates and its target file.
        /// </summary>
        public static RexConfig rexconfig;
        public static ChannelToUpdate dummychan;
        /// <summary>
        /// Scraping engine built from the first site's ini. Every extraction and modify step goes
        /// through it, and callers set its ElementName just before each extraction.
        /// </summary>
        public static Scrub scrub;

        /// <summary>
        /// Values that Expand returns for template names. They start empty; EpgElements fills the
        /// epg ones from a programme node.
        /// </summary>
        private string mdbtitle = "";
        private string mdbstarrating = "";
        private string mdbcommentsummary = "";
        private string mdbreview = "";
        private string mdbplot = "";
        private string mdbdescription = "";
        private string epgtitle = "";
        private string epgsubtitle = "";
        private string epgdescription = "";
        private string epgcredits = "";
        private string epgdirector = "";
        private string epgactor = "";
        private string epgpresenter = "";
        private string epgwriter = "";
        private string epgcomposer = "";
        private string epgcommentator = "";
        private string epgproducer = "";
        private string epgcategory = "";
        private string epgrating = "";
        private string epgproductiondate = "";
        private string epgstarrating = "";
        private string epgreview = "";

        /// <summary>
        /// Writer for the cache and output documents. Each caller in this class treats a true
        /// result from Write as a failed save and logs it.
        /// </summary>
        public XmlTarget xmlSaver = new XmlTarget();
        /// <summary>
        /// Local show cache used across all shows of a run. It stays an empty document when no
        /// ldbfilename is configured, and the cache calls below only run when LdbFile is set.
        /// </summary>
        public XmlDocument localMdbDocument = new XmlDocument();

        /// <summary>
        /// Runs each requested post-process in list order. The first token of an entry (the text
        /// before the first ',' or '|') names the pass, and the pass runs only if the entry also
        /// contains "|run=true". So "mdb|run=true" runs MDB, while "mdb|run=false" or an unknown
        /// name is passed over. A missing pass folder or config file ends the whole program with
        /// exit code 1, so later entries are not run either.
        /// </summary>
        public PostProcess(string[] processes)
        {
            foreach (var p in processes)
            {
                // The split allows both ',' and '|' after the name, and the trim means " mdb
                // |run=true" still reaches the MDB case.
                var run = p.Split(',', '|')[0].Trim();
                switch (run)
                {
                    case "mdb":

                        if (!(run == "mdb") || !p.Contains("|run=true")) { continue; }
                        // Each pass keeps its config and site files in its own subfolder of the
                        // configured path, named after the pass.
                        MdbConfigIniLogPath = Program.config.ConfigIniLogPath
                                                        + "mdb"
                                                        + Path.DirectorySeparatorChar;
                        // Without the folder neither the config nor the site ini can be read, so
                        // the process logs the path and exits instead of trying the remaining
                        // entries.
                        if (!Directory.Exists(MdbConfigIniLogPath))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Folder " + MdbConfigIniLogPath + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run MDB postprocess");
                            Program.utils.Log("Folder " + MdbConfigIniLogPath + " doesn't exist!");
                            Program.utils.Log("Cannot run MDB postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        else
                        {
                            // The config file name is fixed; only the folder comes from the
                            // program configuration.
                            MdbConfigFile = MdbConfigIniLogPath + "mdb.config.xml";
                            if (File.Exists(MdbConfigFile))
                            {
                                // Building MdbConfig also sets the static mdbrex templates as a
                                // side effect, so mdbrex is ready by the time the update step
                                // runs.
                                mdbconfig = new MdbConfig(MdbConfigFile);
                            }
                            else
                            {
                                Console.WriteLine();
                                Console.WriteLine(MdbConfigFile + " doesn't exist!");
                                Console.WriteLine();
                                Console.WriteLine("Cannot run MDB postprocess");
                                Program.utils.Log(MdbConfigFile + " doesn't exist!");
                                Program.utils.Log("Cannot run MDB postprocess");
                                Program.utils.Wait(5);
                                Environment.Exit(1);
                            }
                        }
                        siteini = new SiteIni();
                        // The first name in the site list gives the primary ini. For a site list
                        // "a,b", "a.ini" is loaded from the mdb folder here, and both "a.ini" and
                        // "b.ini" are loaded again inside the site loop.
                        mdbini = new MdbIni(MdbConfigIniLogPath + mdbconfig.MdbSite[0] + ".ini");

                        var dummychan = new ChannelToUpdate(mdbini);
                        // Scrub is constructed from a ChannelToUpdate built from the same ini,
                        // together with that ini's encoder and culture. Extraction and modify
                        // operations therefore run with the primary site's charset and culture for
                        // the whole pass.
                        scrub = new Scrub(Program.config, dummychan, mdbini.Encoder, mdbini.CultureInfo);

                        Console.WriteLine("Starting MDB Postprocess\n");
                        Program.utils.Log("Starting MDB Postprocess\n");
                        // Fetch calls receive siteini, so its second encoder slot takes the MDB
                        // site's charset before the first page is requested.
                        siteini.Encoder[1] = mdbini.Encoder;
                        // Created before the cache and guide are loaded, so the elapsed time in
                        // the report covers loading, selection and every lookup.
                        var mdbsummary = new MdbSummary();
                        var localmdb = new LocalMdb();
                        // The cache is used only when an ldbfilename was configured. Loading with
                        // update mode "i" drops entries dated before today. RefreshNoMatch then
                        // resets no-match entries that are older than a month and failed more than
                        // once, so they are searched again.
                        if (mdbconfig.LdbFile != "")
                        {
                            localMdbDocument = localmdb.LMdb(mdbconfig.LdbFile, mdbconfig.LdbUpdate);
                            localmdb.RefreshNoMatch(localMdbDocument);
                        }



                        // XSource returns null for a missing, unparsable or tv-less guide.
                        // Candidate processing and the save are then skipped, but the summary
                        // below is still reported with zero counts.
                        Xmltv = XSource(Program.config.XmltvFile);
                        if (Xmltv != null)
                        {
                            // Select sorts every programme once. Only types with at least one
                            // candidate become keys of Selections, so the outer loop visits
                            // "movies" and/or "series" only when there is work.
                            var selected = new Select(Xmltv);
                            mdbsummary.SelectedMovies = selected.SelectedMovies.Count;
                            mdbsummary.SelectedSeries = selected.SelectedSeries.Count;
                            // The per-show timer is reset once here and again after each reported
                            // show, so every Start/Stop pair below measures a single show.
                            Program.utils.recordTimePerUpdate("Reset");
                            foreach (var t in selected.Selections.Keys)
                            {
                                // Candidate keys run from 0, so i + 1 is the 1-based position
                                // shown in the progress line next to the group size.
                                foreach (var i in selected.Selections[t].Keys)
                                {
                                    Program.utils.recordTimePerUpdate("Start");
                                    string showorserie = "";
                                    int matchwanted = 0;
                                    // The label and minimum score follow the candidate type. The
                                    // same "movies" or "series" key is passed to every helper
                                    // below so each one can pick the matching config lists.
                                    switch (t)
                                    {
                                        case "movies":
                                            showorserie = "Movie";
                                            matchwanted = mdbconfig.MovieMatchMinimum;
                                            break;
                                        case "series":
                                            showorserie = "Serie";
                                            matchwanted = mdbconfig.SerieMatchMinimum;
                                            break;
                                    }
                                    // A new MdbScrub per show starts with every scraped value
                                    // empty. GetSearchStrings writes the EPG title, date and
                                    // credits into this static instance, so this assignment has to
                                    // happen before that call.
                                    mdbscrub = new MdbScrub();
                                    // found ends up true only when data came from the cache or a
                                    // site. noresult holds the stored attempt count for this
                                    // search string. inlocaldb marks a cache hit, which later
                                    // keeps the show from being added again. localid keeps the
                                    // first site's ids so the second site does not retry them.
                                    bool found = false;
                                    int noresult = 0;
                                    int noresultmdb =0;
                                    bool notlocal = false;
                                    bool inlocaldb = false;
                                    string[] localid = null;
                                    var prim = new PrimarySearch();
                                    // The programme node from the guide itself; the update step
                                    // edits this node in place.
                                    var originalshow = selected.Selections[t][i];
                                    // Fills prim with the programme's title, sub-title, date and
                                    // first credit, and returns the string used in logs and
                                    // no-match records. For example, title T, date 1995 and
                                    // director D give "T" + (1995) + "D", with T and D in double
                                    // quotes.
                                    var urlsearchstring = prim.GetSearchStrings(originalshow, mdbini, t);

                                    // Diacritics are removed for the console line only; the search
                                    // and the matching use the values as stored on prim.
                                    var nowtitle = Program.utils.RemoveDiacritics(prim.Title);
                                    var nowsubtitle = Program.utils.RemoveDiacritics(prim.Subtitle);
                                    Program.utils.Log("\n" + showorserie + ": " + (i + 1) + "/" + selected.Selections[t].Count);
                                    Console.WriteLine("\n" + showorserie + ": " + (i + 1) + "/" + selected.Selections[t].Count + " ..  " + nowtitle);
                                    if (t == "series") { Console.WriteLine("          Episode Name:" + nowsubtitle); }

                                    if (mdbconfig.LdbFile != "")
                                    {
                                        // First cache lookup, without a show id. Cached shows
                                        // dated within one year of the EPG date (or all shows when
                                        // the programme has no date) are scored with the must-have
                                        // and optional rules, and a score reaching the type's
                                        // minimum counts as a cache hit.
                                        noresultmdb = prim.InLocalMdb(localMdbDocument, originalshow, null, t);
                                        if (noresultmdb >= matchwanted) { inlocaldb = true; }
                                        // Stored attempt count for this exact search string, or 0
                                        // when it has no no-match entry.
                                        noresult = prim.NoMatch(localMdbDocument, urlsearchstring);
                                    }

                                    // Strings that already failed twice are not searched. The
                                    // first failure stores attempts 1, which is still searched on
                                    // the next run; the second stores 2, which is skipped until
                                    // RefreshNoMatch resets it. A skipped show leaves found false,
                                    // so it reaches the not-found branch and its count goes up
                                    // again.
                                    if (noresult < 2)
                                    {

                                        if (inlocaldb)
                                        {
                                            Program.utils.Log(urlsearchstring + " .. found Show_id " + prim.ShowId + "?");
                                            Console.WriteLine("Show_id " + prim.ShowId + "?");
                                            Program.utils.Log("Matching entry found in local MDB, showid = " + prim.ShowId);
                                            Console.WriteLine("Match in local MDB, show_id = " + prim.ShowId);
                                            // A cache hit fills the scrape state straight from the
                                            // stored show node, so no page is fetched for this
                                            // show and nothing is written back to the cache.
                                            mdbscrub.AddLmdbData(prim.XnLmdb);
                                            found = true;
                                        }
                                        else
                                        {
                                            // Tries the configured sites in order. A confirmed
                                            // match sets m to 1, so the loop's increment moves
                                            // past the second site. When the first site yields no
                                            // usable id, the second site gets its turn with the
                                            // same search values.
                                            MdbIni[] miarray = new MdbIni[mdbconfig.MdbSite.Length];
                                            for (int m = 0; m < mdbconfig.MdbSite.Length; m++)
                                            {
                                                // The second site starts with empty URLs and cached
                                                // pages, so nothing fetched for the first site is
                                                // reused.
                                                if (m==1) { mdbscrub.Refresh(); }
                                                notlocal = false;
                                                // Rules of the current site, used here for its
                                                // search URL template, the choice of fetch engine
                                                // and the show-id scrape.
                                                miarray[m] = new MdbIni(MdbConfigIniLogPath + mdbconfig.MdbSite[m] + ".ini");
                                                // GetPrimaryUrl fills the site's search template
                                                // from the EPG values stored on prim and applies the
                                                // url_primarysearch modify operations.
                                                mdbscrub.UrlPrimary = prim.GetPrimaryUrl(miarray[m].UrlPrimarySearch);
                                                // Any grabengine value other than "wget" uses the
                                                // built-in page fetch; the value "wget" routes the
                                                // URL through the alternative fetch method instead.
                                                if (miarray[m].GrabEngine != "wget")
                                                {
                                                    mdbscrub.PrimaryPage = (grab.FetchHtmlPage(
                                                                            new[] { mdbscrub.UrlPrimary }
                                                                            , "mdb"
                                                                            , siteini
                                                                            , "."
                                                                            , Program.config
                                                                            , Program.utils));
                                                }
                                                else
                                                {
                                                    mdbscrub.PrimaryPage = (grab.FetchHtmlPageWithWget(
                                                                            mdbscrub.UrlPrimary
                                                                            , false
                                                                            , siteini
                                                                            , "."
                                                                            , Program.config
                                                                            , "f"));
                                                }
                                                // Scraped id lists are joined with '|', so literal
                                                // pipes in the page are swapped for a marker before
                                                // any rule runs. Convert2Scrub treats detail pages
                                                // the same way.
                                                mdbscrub.PrimaryPage = mdbscrub.PrimaryPage.Replace("|", "!?!?!");
                                                // Scrapes the candidate ids into ShowId, with
                                                // duplicates removed and the ids joined with '|',
                                                // and into the ShowIds array.
                                                mdbscrub.GetShowID(miarray[m]);
                                                if (m == 0)
                                                {
                                                    // The first site's ids are kept so that the second
                                                    // site can leave them out.
                                                    localid = mdbscrub.ShowIds;
                                                }
                                                else if (m == 1)
                                                {
                                                    // Ids already tried on the first site are removed
                                                    // from the second site's joined list before it is
                                                    // split again. For example, with "11|22" from the
                                                    // first site and "22|33" from the second, removing
                                                    // "22" leaves "|33", the edge trim gives "33", and
                                                    // only 33 is tried.
                                                    foreach (var l in localid)
                                                    {
                                                        if (l != "") { mdbscrub.ShowId = mdbscrub.ShowId.Replace(l, "").Replace("||", "|"); }
                                                    }
                                                    // Removing an id at either end leaves a stray
                                                    // separator, which these two trims take off before
                                                    // the split.
                                                    if (mdbscrub.ShowId.StartsWith("|")) { mdbscrub.ShowId = mdbscrub.ShowId.Substring(1); }
                                                    if (mdbscrub.ShowId.EndsWith("|")) { mdbscrub.ShowId = mdbscrub.ShowId.Substring(0, mdbscrub.ShowId.Length - 1); }
                                                    mdbscrub.ShowIds = mdbscrub.ShowId.Split('|');
                                                }
                                                // At this point found only means that some id was
                                                // scraped. It is set back to false below when no id
                                                // passes the comparison.
                                                if (mdbscrub.ShowId != "") { found = true; }
                                                // The retry notice is logged only when the site list
                                                // has exactly two entries and the first site
                                                // produced no id.
                                                if (!found && m == 0 && mdbconfig.MdbSite.Length == 2)
                                                {
                                                    Console.WriteLine("No showid found ");
                                                    Program.utils.Log(urlsearchstring + "");
                                                    Program.utils.Log("no showid found with " + mdbconfig.MdbSite[0]);
                                                    Program.utils.Log("retry started with " + mdbconfig.MdbSite[1]);
                                                }
                                                if (found)
                                                {
                                                    string showids = "";
                                                    foreach (var syid in mdbscrub.ShowIds) { showids += ", " + syid; }
                                                    Program.utils.Log(urlsearchstring + " .. found Show_id " + showids + "?");
                                                    Console.WriteLine("Show_id " + showids + "?");
                                                    int inl = 0;
                                                    // With a cache, each scraped id is looked up there
                                                    // first until one reaches the minimum score. inl
                                                    // ends one past the last id checked, which is why
                                                    // ShowIds[inl - 1] names the hit.
                                                    if (mdbconfig.LdbFile != "")
                                                    {
                                                        do
                                                        {
                                                            noresultmdb = 0;
                                                            noresultmdb = prim.InLocalMdb(localMdbDocument, originalshow, mdbscrub.ShowIds[inl], t);
                                                            inl++;
                                                        } while ((inl < mdbscrub.ShowIds.Length) && (noresultmdb < matchwanted));
                                                        if (noresultmdb >= matchwanted)
                                                        {
                                                            inlocaldb = true;
                                                            // A cache hit on a first-site id also skips the
                                                            // second site, using the same m = 1 step as after a
                                                            // live match.
                                                            if (m == 0) { m = 1; }
                                                        }
                                                    }
                                                    if (inlocaldb)
                                                    {
                                                        Program.utils.Log("Matching entry found in local MDB, showid = " + mdbscrub.ShowIds[inl - 1]);
                                                        Console.WriteLine("Match in local MDB, showid = " + mdbscrub.ShowIds[inl - 1]);
                                                        // XnLmdb is the cache row on which the last
                                                        // InLocalMdb call stopped, which here is the
                                                        // matching row.
                                                        mdbscrub.AddLmdbData(prim.XnLmdb);
                                                        found = true;
                                                    }
                                                    else
                                                    {
                                                        // Tries the scraped ids one by one against the live
                                                        // site. MdbRun picks the id that "show_id" expands
                                                        // to, GetMdbUrls rebuilds the detail URLs for it,
                                                        // and GetMusthaveCompare scores the required fields
                                                        // (-10 when one fails). Optional points are added
                                                        // whenever that score is not zero. The loop stops at
                                                        // the first id that reaches the minimum, or after
                                                        // the last id, which sets notlocal.
                                                        inl = 0;
                                                        do
                                                        {
                                                            noresultmdb = 0;
                                                            if (inl > 0)
                                                            { mdbscrub.Refresh(); }
                                                            mdbscrub.MdbRun = inl;
                                                            mdbscrub.GetMdbUrls(mdbini);
                                                            // Example with minimum 2, must-match title and
                                                            // optional productiondate: an id whose page title
                                                            // and year both match scores 1 + 1 = 2 and ends the
                                                            // loop. inl is then one past it, so ShowIds[inl - 1]
                                                            // is that id.
                                                            noresultmdb += mdbscrub.GetMusthaveCompare(mdbini, originalshow, t);
                                                            if (noresultmdb != 0)
                                                            { noresultmdb += mdbscrub.GetOptionalCompare(mdbini, originalshow, t); }
                                                            inl += 1;
                                                            // Reaching the last id ends the loop even when its
                                                            // score is below the minimum; the check below then
                                                            // decides between failure and success.
                                                            if (inl == mdbscrub.ShowIds.Length) { notlocal = true; }
                                                        } while ((noresultmdb < matchwanted) && (!notlocal));
                                                        // The site counts as failed only when every id was
                                                        // tried and the final score is still below the
                                                        // minimum. With two sites the loop then moves on to
                                                        // the second one.
                                                        if ((notlocal) && (noresultmdb < matchwanted))
                                                        {
                                                            Program.utils.Log("No matching entry found in " + mdbini.SiteUrl + " !!");
                                                            Console.WriteLine("No match in " + mdbini.SiteUrl + " !!");
                                                            if (m == 0 && mdbconfig.MdbSite.Length == 2)
                                                            { Program.utils.Log("Retry started with " + mdbconfig.MdbSite[1]); }
                                                            found = false;
                                                        }
                                                        else
                                                        {
                                                            Program.utils.Log("Matching entry found in " + mdbini.SiteUrl + ", showid = " + mdbscrub.ShowIds[inl - 1]);
                                                            Console.WriteLine("Match in " + mdbini.SiteUrl + ", showid = " + mdbscrub.ShowIds[inl - 1]);
                                                            // Ends the site loop after this iteration, so the
                                                            // site at index 1 is not queried once an id is
                                                            // confirmed.
                                                            m = 1;
                                                            // A confirmed id counts as found only if GetElements
                                                            // scrapes at least one non-empty element from its
                                                            // pages.
                                                            if (mdbscrub.GetElements(mdbini))
                                                            {
                                                                found = true;
                                                            }
                                                            else { found = false; }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    if (found)
                                    {

                                        switch (t)
                                        {
                                            case "movies":
                                                // The counts here feed the "found for x out of y"
                                                // lines of the summary.
                                                mdbsummary.MatchedMovies += 1;
                                                break;
                                            case "series":
                                                mdbsummary.MatchedSeries += 1;
                                                break;
                                        }

                                        var update = new UpdateXmltv();
                                        // Writes the scraped values into the programme node
                                        // through the output templates from the MDB config.
                                        update.Update(originalshow, mdbscrub, mdbrex);
                                        // New data goes into the cache only when a cache file and
                                        // an update mode are both set and the data did not come
                                        // from the cache, so a cached show is not stored twice.
                                        // The cache is saved after each addition rather than once
                                        // at the end.
                                        if (mdbconfig.LdbFile != "" && mdbconfig.LdbUpdate != "" && !inlocaldb)
                                        {
                                            localmdb.Add2LocalMdb(localMdbDocument, originalshow, mdbscrub, t);
                                            if (xmlSaver.Write(mdbconfig.LdbFile, localMdbDocument, false))
                                            {
                                                Program.utils.Log("\n     Unable to write to " + mdbconfig.LdbFile);
                                                Program.utils.Log("     File in use by other process? corrupt?");
                                                Program.utils.Log("     channel update not saved");
                                            }
                                        }
                                        // A successful search removes any earlier no-match record
                                        // for the same search string, so a later failure starts
                                        // counting from 1 again.
                                        if (noresult > 0)
                                        {
                                            localmdb.RemoveNoMatch(localMdbDocument, urlsearchstring);
                                        }

                                    }
                                    else
                                    {
                                        // Unmatched candidates join the programmes Select left
                                        // out, so the pass below still runs them through the
                                        // templates without scraped data. Using the current count
                                        // as the key keeps the keys consecutive after Select's own
                                        // entries.
                                        selected.NotSelected.Add(selected.NotSelected.Count, originalshow);
                                        // Records the failure for the summary and in the cache. A
                                        // repeated search string raises its attempt count instead
                                        // of adding a second entry, and the cache is saved
                                        // straight away.
                                        mdbsummary.AddNoMatch(t, urlsearchstring);
                                        if (mdbconfig.LdbFile != "")
                                        {
                                            localmdb.AddNoMatch2LocalMdb(localMdbDocument, originalshow, urlsearchstring);
                                            if (xmlSaver.Write(mdbconfig.LdbFile, localMdbDocument, false))
                                            {
                                                Program.utils.Log("\n     Unable to write to " + mdbconfig.LdbFile);
                                                Program.utils.Log("     File in use by other process? corrupt?");
                                                Program.utils.Log("     channel update not saved");
                                            }
                                        }
                                        Program.utils.Log(urlsearchstring + " .. no result!");
                                        Console.WriteLine("no result!");
                                    }
                                    Program.utils.recordTimePerUpdate("Stop");
                                    // The elapsed time of the show is printed, and the timer is
                                    // reset for the next one.
                                    if (Program.utils.tsTimePerUpdate.TotalSeconds >= 0)
                                    {
                                        Console.WriteLine("Done in " + Math.Round(Program.utils.tsTimePerUpdate.TotalSeconds, 2) + " sec");
                                        Program.utils.Log("Done in " + Math.Round(Program.utils.tsTimePerUpdate.TotalSeconds, 2) + " sec");
                                        Program.utils.recordTimePerUpdate("Reset");
                                    }
                                }
                            }
                            // Programmes without scraped data go through the same update with a
                            // null scrub argument.
                            foreach (var su in selected.NotSelected.Keys)
                            {
                                // A fresh static MdbScrub is set first, so the shared instance
                                // holds no values from the last matched show during these updates.
                                mdbscrub = new MdbScrub();
                                var update = new UpdateXmltv();
                                var xntitle = selected.NotSelected[su];
                                update.Update(xntitle, null, mdbrex);
                            }
                            // Output goes to the MDB config's target file, which XmltvFileName
                            // keeps different from the input guide, so the grabbed file stays as
                            // it was.
                            if (xmlSaver.Write(mdbrex.XmltvFile, Xmltv, false))
                                {
                                    Program.utils.Log("\n     Unable to write to " + mdbrex.XmltvFile);
                                    Program.utils.Log("     File in use by other process? corrupt?");
                                    Program.utils.Log("     channel update not saved");
                                }
                        }

                        // Reported even when the guide could not be loaded; the counts are then
                        // zero.
                        mdbsummary.Report();
                        Console.WriteLine("\n\nFinished Postprocess MDB");
                        Program.utils.Log("\n\nFinished Postprocess MDB");
                        Program.utils.Wait(3);
                        break;

                    case "rex":
                        // Same gate as the MDB case: the pass runs only for an entry that contains
                        // "|run=true".
                        if (!(run == "rex") || !p.Contains("|run=true")) { continue; }


                        // REX files live in their own "rex" subfolder of the configured path.
                        RexConfigIniLogPath = Program.config.ConfigIniLogPath
                                                            + "rex"
                                                            + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(RexConfigIniLogPath))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Folder " + RexConfigIniLogPath + " doesn't exist!");
                            Console.WriteLine();
                            Console.WriteLine("Cannot run REX postprocess");
                            Program.utils.Log("Folder " + RexConfigIniLogPath + " doesn't exist!");
                            Program.utils.Log("Cannot run REX postprocess");
                            Program.utils.Wait(5);
                            Environment.Exit(1);
                        }
                        else
                        {
                            RexConfigFile = RexConfigIniLogPath + "rex.config.xml";
                            if (File.Exists(RexConfigFile))
                            {
                                // RexConfig reads its templates and target file from the settings
                                // element of this file.
                                rexconfig = new RexConfig(RexConfigFile);
                            }
                            else
                            {
                                Console.WriteLine();
                                Console.WriteLine(RexConfigFile + " doesn't exist!");
                                Console.WriteLine();
                                Console.WriteLine("Cannot run REX postprocess");
                                Program.utils.Log(RexConfigFile + " doesn't exist!");
                                Program.utils.Log("Cannot run REX postprocess");
                                Program.utils.Wait(5);
                                Environment.Exit(1);
                            }
                        }


                        Console.WriteLine("Starting REX Postprocess\n");
                        Program.utils.Log("Starting REX Postprocess\n");

                        // The REX pass reloads the input guide from disk, so it works from the
                        // grabbed file and not from the output of the MDB pass.
                        Xmltv = XSource(Program.config.XmltvFile);
                        if (Xmltv != null)
                        {

                            // Every programme is rewritten, because this pass has no candidate
                            // selection. The update receives whatever the static mdbscrub holds at
                            // this point as its scrub argument.
                            XmlNodeList xnprogrammes = Xmltv.SelectNodes("//programme");
                            foreach (XmlNode xnprogramme in xnprogrammes)
                            {
                                var update = new UpdateXmltv();
                                update.Update(xnprogramme, mdbscrub, rexconfig);
                            }
                                // The result goes to the REX target file, resolved by the same
                                // XmltvFileName rule as for MDB.
                                if (xmlSaver.Write(rexconfig.XmltvFile, Xmltv, false))
                                {
                                    Program.utils.Log("\n     Unable to write to " + rexconfig.XmltvFile);
                                    Program.utils.Log("     File in use by other process? corrupt?");
                                    Program.utils.Log("     channel update not saved");
                                }
                        }
                        Console.WriteLine("\n\nFinished Postprocess REX");
                        Program.utils.Log("\n\nFinished Postprocess REX");
                        Program.utils.Wait(3);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the input guide and returns it only when it parses and contains a tv element;
        /// otherwise it logs the reason and returns null. Clearing XmlResolver keeps the load from
        /// fetching external DTDs or entities. A parse failure also logs the missing-EPG message,
        /// because the empty document has no tv node.
        /// </summary>
        public XmlDocument XSource(string Path)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            bool pass = true;
            Utils utils = Program.utils;
            if (File.Exists(Path))
            {
                try { xdoc.Load(Path); }
                catch (Exception ex)
                {
                    pass = false;
                    utils.Log("Corrupt XMLTV file - " + Path);
                    utils.Log("\n" + ex.Message);
                    Console.WriteLine("\nCorrupt XMLTV file - " + Path + "\n");
                }
                // "//tv" finds the element anywhere in the document, so a tv element in any
                // position is accepted.
                XmlNode xtv = xdoc.SelectSingleNode("//tv");
                if (xtv == null)
                {
                    pass = false;
                    utils.Log("XMLTV file - " + Path + " - doesn't contain EPG data");
                    utils.Log("Check file content!");
                    utils.Log("Cannot run MDB postprocessor");
                    Console.WriteLine("\nXMLTV file - " + Path + "\n - doesn't contain EPG data\n");
                    Console.WriteLine("Cannot run MDB postprocessor");
                }
            }
            else
            {
                pass = false;
                utils.Log("XMLTV file - " + Path + " - doesn't exist");
                utils.Log("Check filename and location!");
                utils.Log("Cannot run MDB postprocessor");
                Console.WriteLine("\nXMLTV file - " + Path + " - doesn't exist\n");
                Console.WriteLine("Cannot run MDB postprocessor");
            }
            if (pass)
            {
                return xdoc;
            }
            return null;
        }

        /// <summary>
        /// Maps a template name to its stored value, ignoring single quotes, so "'mdb-plot'" and
        /// "mdb-plot" both give the plot. Any other text comes back unchanged with its quotes, so
        /// "abc" returns "abc" and "'abc'" returns "'abc'".
        /// </summary>
        public string Expand(string part)
        {
            string str = part;
            switch (part.Replace("'", ""))
            {
                case "mdb-title":
                    str = mdbtitle;
                    break;
                case "mdb-starrating":
                    str = mdbstarrating;
                    break;
                case "mdb-commentsummary":
                    str = mdbcommentsummary;
                    break;
                case "mdb-review":
                    str = mdbreview;
                    break;
                case "mdb-plot":
                    str = mdbplot;
                    break;
                case "mdb-description":
                    str = mdbdescription;
                    break;
                case "title":
                    str = epgtitle;
                    break;
                case "subtitle":
                    str = epgsubtitle;
                    break;
                case "description":
                    str = epgdescription;
                    break;
                case "credits":
                    str = epgcredits;
                    break;
                case "director":
                    str = epgdirector;
                    break;
                case "actor":
                    str = epgactor;
                    break;
                case "presenter":
                    str = epgpresenter;
                    break;
                case "writer":
                    str = epgwriter;
                    break;
                case "composer":
                    str = epgcomposer;
                    break;
                case "commentator":
                    str = epgcommentator;
                    break;
                case "producer":
                    str = epgproducer;
                    break;
                case "category":
                    str = epgcategory;
                    break;
                case "rating":
                    str = epgrating;
                    break;
                case "productiondate":
                    str = epgproductiondate;
                    break;
                case "starrating":
                    str = epgstarrating;
                    break;
                case "review":
                    str = epgreview;
                    break;
            }
            return str;
        }

        /// <summary>
        /// Copies values from a programme node into the epg fields, using the first match for each
        /// element. credits keeps the text of all its children run together, while each credit role
        /// keeps only its first entry. A missing element leaves the earlier value in place.
        /// </summary>
        private void EpgElements(XmlNode xn)
        {
            XmlNode xntarget = xn.SelectSingleNode("title");
            if (xntarget != null)
            {
                epgtitle = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("sub-title");
            if (xntarget != null)
            {
                epgsubtitle = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("desc");
            if (xntarget != null)
            {
                epgdescription = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("credits");
            if (xntarget != null)
            {
                epgcredits = xntarget.InnerText;
                if (xntarget.SelectSingleNode("director") != null)
                {
                    epgdirector = xntarget.SelectSingleNode("director").InnerText;
                }
                if (xntarget.SelectSingleNode("actor") != null)
                {
                    epgactor = xntarget.SelectSingleNode("actor").InnerText;
                }
                if (xntarget.SelectSingleNode("presenter") != null)
                {
                    epgpresenter = xntarget.SelectSingleNode("presenter").InnerText;
                }
                if (xntarget.SelectSingleNode("writer") != null)
                {
                    epgwriter = xntarget.SelectSingleNode("writer").InnerText;
                }
                if (xntarget.SelectSingleNode("composer") != null)
                {
                    epgcomposer = xntarget.SelectSingleNode("composer").InnerText;
                }
                if (xntarget.SelectSingleNode("commentator") != null)
                {
                    epgcommentator = xntarget.SelectSingleNode("commentator").InnerText;
                }
                if (xntarget.SelectSingleNode("producer") != null)
                {
                    epgproducer = xntarget.SelectSingleNode("producer").InnerText;
                }
            }
            xntarget = xn.SelectSingleNode("category");
            if (xntarget != null)
            {
                epgcategory = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("rating");
            if (xntarget != null)
            {
                epgrating = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("star-rating");
            if (xntarget != null)
            {
                epgstarrating = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("date");
            if (xntarget != null)
            {
                epgproductiondate = xntarget.InnerText;
            }
            xntarget = xn.SelectSingleNode("review");
            if (xntarget != null)
            {
                epgreview = xntarget.InnerText;
            }
        }




        /// <summary>
        /// Counts candidates and matches, and keeps the unmatched search strings for the end-of-run
        /// report. The start time is taken when the summary is created.
        /// </summary>
        private class MdbSummary
        {
            private int m_matchedmovies;
            private int m_matchedseries;
            private int m_selectedmovies;
            private int m_selectedseries;
            private Dictionary<int, string> m_nomatchmovies;
            private Dictionary<int, string> m_nomatchseries;
            private DateTime start;
            private TimeSpan elapsed;

            public int MatchedMovies
            {
                get { return m_matchedmovies; }
                set { m_matchedmovies = value; }
            }
            public int MatchedSeries
            {
                get { return m_matchedseries; }
                set { m_matchedseries = value; }
            }
            public int SelectedMovies
            {
                get { return m_selectedmovies; }
                set { m_selectedmovies = value; }
            }
            public int SelectedSeries
            {
                get { return m_selectedseries; }
                set { m_selectedseries = value; }
            }
            public Dictionary<int, string> NoMatchMovies
            {
                get { return m_nomatchmovies; }
            }
            public Dictionary<int, string> NoMatchSeries
            {
                get { return m_nomatchseries; }
            }

            /// <summary>
            /// The no-match dictionaries are created here, so AddNoMatch and Report can use them
            /// without null checks.
            /// </summary>
            public MdbSummary()
            {
                m_matchedmovies = 0;
                m_matchedseries = 0;
                m_selectedmovies = 0;
                m_selectedseries = 0;
                m_nomatchmovies = new Dictionary<int, string>();
                m_nomatchseries = new Dictionary<int, string>();
                start = DateTime.Now;
            }

            /// <summary>
            /// Keys are the current count, so they run 0, 1, 2 and Report can use them as array
            /// indexes. A type string other than "movies" or "series" is ignored.
            /// </summary>
            public void AddNoMatch(string type, string searchstring)
            {
                switch (type)
                {
                    case "movies":
                        NoMatchMovies.Add(NoMatchMovies.Count, searchstring);
                        break;
                    case "series":
                        NoMatchSeries.Add(NoMatchSeries.Count, searchstring);
                        break;
                }
            }

            public void Report()
            {
                // Elapsed time from the creation of the summary to this call.
                elapsed = new TimeSpan(DateTime.Now.Ticks - start.Ticks);
                Program.utils.Log("\n\nMDB Postprocessor result :\n");
                Program.utils.Log("Mdb data found for " + m_matchedmovies + " out of " + m_selectedmovies + " Movies-candidates");
                Program.utils.Log("Mdb data found for " + m_matchedseries + " out of " + m_selectedseries + " Series-candidates");
                var seconds = Math.Round(elapsed.TotalSeconds, 2);
                // The per-show figure is computed before the count check. Dividing by zero here
                // gives a non-finite double rather than an exception, and the figure is logged
                // only when at least one show matched. For example, 12.5 seconds for 5 matches
                // gives 2.5.
                var secondspershow = Math.Round(elapsed.TotalSeconds / ((m_matchedmovies + m_matchedseries)), 2);
                if ((m_matchedmovies + m_matchedseries) > 0)
                { Program.utils.Log("In " + seconds + " seconds  = " + secondspershow + " seconds/matched-show"); }
                else { Program.utils.Log("In " + elapsed.ToString() + " seconds");}
                if (m_nomatchmovies.Count > 0)
                {
                    // Rebuilds an array in insertion order from the 0-based keys. RemoveDuplicates
                    // in "equal" mode then condenses repeats, so a title that failed on several
                    // airings can appear once in the list.
                    var all = new string[m_nomatchmovies.Count];
                    foreach (var a in m_nomatchmovies)
                    {
                        all[a.Key] = a.Value;
                    }
                    all = Program.utils.RemoveDuplicates(all, "equal", 100, false);
                    Program.utils.Log("\nNo match found for the following (" + all.Length + ") Movie-candidate(s):");
                    foreach (var all1 in all)
                    {
                        Program.utils.Log("\t" + all1);
                    }
                }
                if (m_nomatchseries.Count > 0)
                {
                    // Same steps for the series that found no match.
                    var all = new string[m_nomatchseries.Count];
                    foreach (var a in m_nomatchseries)
                    {
                        all[a.Key] = a.Value;
                    }
                    all = Program.utils.RemoveDuplicates(all, "equal", 100, false);
                    Program.utils.Log("\nNo match found for the following (" + all.Length + ") Serie-candidate(s):");
                    foreach (var all1 in all)
                    {
                        Program.utils.Log("\t" + all1);
                    }
                }
            }
        }

        /// <summary>
        /// Edits the local cache document. Its shows root holds two kinds of child: show entries
        /// with scraped data keyed by showid, and no-match entries holding an entry date, an
        /// attempt count and the failed search string, in that order.
        /// </summary>
        private class LocalMdb
        {
            public LocalMdb()
            {

            }

            /// <summary>
            /// Double quotes are stripped so the string fits inside the double-quoted XPath
            /// literal. AddNoMatch2LocalMdb stores strings stripped the same way, so the lookup
            /// matches. The entry is removed from shows, the parent under which AddNoMatch2LocalMdb
            /// places it.
            /// </summary>
            public void RemoveNoMatch(XmlDocument xlmdb, string searchstring)
            {
                searchstring = searchstring.Replace("\"", "");
                var xnod = xlmdb.SelectSingleNode("shows");
                var xnnm = xlmdb.SelectSingleNode("//no-match[searchstring = \"" + searchstring + "\"]");
                if (xnnm != null)
                { xnod.RemoveChild(xnnm); }
            }

            public void RefreshNoMatch(XmlDocument xlmdb)
            {
                // The cutoff is one month before today in yyyyMMdd form. XPath 1.0 converts both
                // sides of < to numbers, so these date strings compare in date order, and only
                // entries that failed more than once are touched.
                var cutoff = DateTime.Now.AddMonths(-1).Date.ToString("yyyyMMdd");
                XmlNodeList oldnomatches = xlmdb.SelectNodes("//no-match[entry-date < '" + cutoff + "' and attempts > 1]");
                foreach (XmlNode nomatch in oldnomatches)
                {
                    // Children are read by position, relying on the entry-date, attempts,
                    // searchstring order that AddNoMatch2LocalMdb writes. Setting attempts back to
                    // 1 lets the main loop search the string again, and the new date starts the
                    // month over.
                    nomatch.ChildNodes[0].InnerText = DateTime.Now.Date.ToString("yyyyMMdd");
                    nomatch.ChildNodes[1].InnerText = "1";
                }
            }

            /// <summary>
            /// Creates a no-match entry dated today with attempts 1, or raises the attempts of an
            /// existing entry for the same string. A repeat leaves the date alone, so
            /// RefreshNoMatch's month counts from the first failure.
            /// </summary>
            public void AddNoMatch2LocalMdb(XmlDocument xlmdb, XmlNode xn, string searchstring)
            {
                searchstring = searchstring.Replace("\"", "");
                var xnnm = xlmdb.SelectSingleNode("//no-match[searchstring = \"" + searchstring + "\"]");
                if (xnnm == null)
                {
                    XmlElement nomatch = xlmdb.CreateElement("no-match");
                    // The entry goes directly under the root, which LMdb makes a shows element, so
                    // RemoveNoMatch can remove it from there.
                    xlmdb.DocumentElement.AppendChild(nomatch);
                    XmlElement entry_date = xlmdb.CreateElement("entry-date");
                    entry_date.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    nomatch.AppendChild(entry_date);
                    XmlElement attempts = xlmdb.CreateElement("attempts");
                    attempts.InnerText = "1";
                    nomatch.AppendChild(attempts);
                    XmlElement searchstring1 = xlmdb.CreateElement("searchstring");
                    searchstring1.InnerText = searchstring;
                    nomatch.AppendChild(searchstring1);
                }
                else
                {
                    // Position 1 is the attempts element, as written in the creation branch above;
                    // e.g. a stored 1 becomes 2, which the main loop then skips.
                    int att = int.Parse(xnnm.ChildNodes[1].InnerText);
                    xnnm.ChildNodes[1].InnerText = (att + 1).ToString();
                }
            }

            /// <summary>
            /// Appends a scraped show to the cache unless it is already stored. A movie counts as
            /// present when its showid is stored. A series needs its showid stored and some
            /// sub-title in the cache equal to the scraped sub-title.
            /// </summary>
            public void Add2LocalMdb(XmlDocument xlmdb, XmlNode xn, MdbScrub ms, string type)
            {
                bool match = false;
                // The stored id is the part of the matched id (ShowIds[MdbRun]) before any '/'. It
                // goes into the XPath without quotes, so a numeric id is compared as a number.
                XmlNode mid = xlmdb.SelectSingleNode("//showid[. = " + ms.ShowIds[ms.MdbRun].Split('/')[0] + "]");
                XmlNode sid = null;
                // Scans every sub-title in the cache, not only those under the found showid; the
                // last equal one is kept.
                foreach (XmlNode st in xlmdb.SelectNodes("//sub-title")) { if (st.InnerText == ms.MdbSubTitle) { sid = st; } }
                switch (type)
                {
                    case "movies":
                        match = (mid != null);
                        break;
                    case "series":
                        match = ((mid != null) && (sid != null));
                        break;
                }
                if (!match)
                {
                    Console.WriteLine("Added to Local DB");
                    Program.utils.Log("Added to Local DB");
                    // Only non-empty values become elements, so a show can be stored with any
                    // subset of fields.
                    XmlElement show = xlmdb.CreateElement("show");
                    xlmdb.DocumentElement.AppendChild(show);
                    XmlElement entry_date = xlmdb.CreateElement("entry-date");
                    entry_date.InnerText = DateTime.Today.Date.ToString("yyyyMMdd");
                    show.AppendChild(entry_date);
                    // ShowId is tested for emptiness, but the value written is ShowIds[MdbRun],
                    // the id that passed the comparison.
                    if (ms.ShowId != "")
                    {
                        XmlElement showid = xlmdb.CreateElement("showid");
                        showid.InnerText = ms.ShowIds[ms.MdbRun].Split('/')[0];
                        show.AppendChild(showid);
                    }
                    if (ms.MdbEpisodeId != "")
                    {
                        XmlElement ids = xlmdb.CreateElement("episodeid");
                        ids.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbEpisodeId);
                        show.AppendChild(ids);
                    }
                    if (ms.MdbEpisode != "")
                    {
                        XmlElement episode_num = xlmdb.CreateElement("episode-num");
                        episode_num.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbEpisode);
                        show.AppendChild(episode_num);
                    }
                    if (ms.MdbTitle != "")
                    {
                        XmlElement titles = xlmdb.CreateElement("titles");
                        show.AppendChild(titles);
                        // Titles, directors, actors and comment summaries were joined with '|'
                        // during scraping. Splitting them gives one element per value, and
                        // AddLmdbData joins them with '|' again when the show is read back.
                        var mdbtitles = Program.utils.stripNonValidXMLCharacters(ms.MdbTitle).Split('|');
                        foreach (var mt in mdbtitles)
                        {
                            XmlElement title = xlmdb.CreateElement("title");
                            title.InnerText = mt;
                            titles.AppendChild(title);
                        }
                    }
                    if (ms.MdbSubTitle != "")
                    {
                        XmlElement sub_title = xlmdb.CreateElement("sub-title");
                        sub_title.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbSubTitle);
                        show.AppendChild(sub_title);
                    }
                    if (ms.MdbPlot != "")
                    {
                        XmlElement plot = xlmdb.CreateElement("plot");
                        plot.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbPlot);
                        show.AppendChild(plot);
                    }
                    // A credits element is created only when there is at least one director or
                    // actor; directors are written before actors.
                    if (ms.MdbActor != "" || ms.MdbDirector != "")
                    {
                        var credits = xlmdb.CreateElement("credits");
                        show.AppendChild(credits);
                        if (ms.MdbDirector != "")
                        {
                            var mdbdirectors = Program.utils.stripNonValidXMLCharacters(ms.MdbDirector).Split('|');
                            foreach (var md in mdbdirectors)
                            {
                                XmlElement director = xlmdb.CreateElement("director");
                                director.InnerText = md;
                                credits.AppendChild(director);
                            }
                        }
                        if (ms.MdbActor != "")
                        {
                            var mdbactors = Program.utils.stripNonValidXMLCharacters(ms.MdbActor).Split('|');
                            foreach (var ma in mdbactors)
                            {
                                XmlElement actor = xlmdb.CreateElement("actor");
                                actor.InnerText = ma;
                                credits.AppendChild(actor);
                            }
                        }

                    }
                    if (ms.MdbProductionDate != "")
                    {
                        // The date is stored exactly as scraped, and InLocalMdb later compares it
                        // numerically against the one-year window.
                        XmlElement date = xlmdb.CreateElement("date");
                        date.InnerText = ms.MdbProductionDate;
                        show.AppendChild(date);
                    }
                    if (ms.MdbStarrating != "")
                    {
                        XmlElement starrating = xlmdb.CreateElement("star-rating");
                        starrating.InnerText = ms.MdbStarrating;
                        // Votes go into an attribute of star-rating, where AddLmdbData looks for
                        // them.
                        if (ms.MdbStarratingVotes != "")
                        {
                            starrating.SetAttribute("votes", ms.MdbStarratingVotes);
                        }
                        show.AppendChild(starrating);
                    }
                    if (ms.MdbShowicon != "")
                    {
                        // The icon address is kept in a src attribute, matching what AddLmdbData
                        // reads.
                        XmlElement icon = xlmdb.CreateElement("icon");
                        icon.SetAttribute("src", ms.MdbShowicon);
                        show.AppendChild(icon);
                    }
                    if (ms.MdbCommentSummary != "")
                    {
                        XmlElement commentsumaries = xlmdb.CreateElement("commentsummaries");
                        show.AppendChild(commentsumaries);
                        var mdbcomsum = Program.utils.stripNonValidXMLCharacters(ms.MdbCommentSummary).Split('|');
                        foreach (var mc in mdbcomsum)
                        {
                            XmlElement commentsummary = xlmdb.CreateElement("commentsummary");
                            commentsummary.InnerText = mc;
                            commentsumaries.AppendChild(commentsummary);
                        }

                    }
                    if (ms.MdbReview != "")
                    {
                        XmlElement review = xlmdb.CreateElement("review");
                        review.InnerText = (Program.utils.stripNonValidXMLCharacters(ms.MdbReview));
                        show.AppendChild(review);
                    }
                    if (ms.MdbDescription != "")
                    {
                        XmlElement description = xlmdb.CreateElement("description");
                        description.InnerText = Program.utils.stripNonValidXMLCharacters(ms.MdbDescription);
                        show.AppendChild(description);
                    }
                }
            }

            /// <summary>
            /// Loads the cache file, or starts an empty one with a shows root carrying the
            /// generator attribute when the file is missing. In update mode "i" all show and
            /// no-match entries dated before today are removed, so cached data lasts one day in
            /// that mode; other modes keep entries. Returns null when an existing file cannot be
            /// parsed or has no shows element.
            /// </summary>
            public XmlDocument LMdb(string Path, string mode)
            {
                XmlDocument xddb = new XmlDocument();
                xddb.XmlResolver = null;
                bool pass = true;
                Utils utils = Program.utils;
                if (File.Exists(Path))
                {
                    try { xddb.Load(Path); }
                    catch (Exception ex)
                    {
                        pass = false;
                        utils.Log("Corrupt LocalMDB file - " + Path);
                        utils.Log("\n" + ex.Message);
                        Console.WriteLine("\nCorrupt LocalMDB file - " + Path + "\n");
                    }
                    // "//shows" accepts the element anywhere, while later removals use "shows" as
                    // a child of the document, so the root element is where the code expects it.
                    XmlNode xshows = xddb.SelectSingleNode("//shows");
                    if (xshows == null)
                    {
                        pass = false;
                        utils.Log("LocalMDB file - " + Path + " - doesn't contain ShowDatabase data");
                        utils.Log("Check file content!");
                        utils.Log("Cannot run MDB postprocessor");
                        Console.WriteLine("\nLocalMDB file - " + Path + "\n - doesn't contain ShowDataBase data\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                else
                {
                    utils.Log("LocalMDB file " + Path + " not found   ... created a new one ... ");
                    Console.Write("File " + Path + " not found, creating a new one .. \n");
                    XmlElement root = xddb.CreateElement("shows");
                    root.SetAttribute("generator-info-name", Program.config.NameVersionAuthor);
                    xddb.AppendChild(root);
                    pass = true;
                }
                if (mode == "i")
                {
                    XmlNode shows = xddb.SelectSingleNode("shows");
                    // Uses the same numeric yyyyMMdd comparison as RefreshNoMatch, so an entry
                    // dated today is kept.
                    var curdate = DateTime.Now.Date.ToString("yyyyMMdd");
                    var shnode = xddb.SelectNodes("//show[entry-date < '" + curdate + "']");
                    foreach (XmlNode sho in shnode)
                    {
                        shows.RemoveChild(sho);
                    }
                    // No-match entries are pruned the same way, so in mode "i" a failed string is
                    // searched again the next day.
                    shnode = xddb.SelectNodes("//no-match[entry-date < '" + curdate + "']");
                    foreach (XmlNode sho in shnode)
                    {
                            shows.RemoveChild(sho);
                    }
                }
                if (pass)
                {
                    return xddb;
                }
                return null;
            }

        }



        /// <summary>
        /// Holds one programme's search values, read from its XMLTV node by GetSearchStrings, and
        /// uses them to build a site search URL and to score cache entries. GetSearchStrings has to
        /// run first, because the other methods read the fields it sets.
        /// </summary>
        public class PrimarySearch
        {
            string m_title = "";
            string m_subtitle = "";
            string m_productiondate = "";
            string m_actor = "";
            string m_director = "";
            /// <summary>
            /// Cache row currently examined by InLocalMdb. After a hit it points at the matching
            /// row, which the constructor hands to AddLmdbData.
            /// </summary>
            private XmlNode m_xnlmdb;
            private string m_showid;
            public string Title { get { return m_title; } }
            public string Subtitle { get { return m_subtitle; } }
            public string Productiondate { get { return m_productiondate; } }
            public string Actor { get { return m_actor; } }
            public string Director { get { return m_director; } }
            public XmlNode XnLmdb { get { return m_xnlmdb; } }
            public string ShowId { get { return m_showid; } }


            public PrimarySearch()
            {

            }

            /// <summary>
            /// Returns the attempts value of the no-match entry for this search string, or 0.
            /// Quotes are removed in the same way as when the entry was written, so equal strings
            /// find each other.
            /// </summary>
            public int NoMatch(XmlDocument xlmdb, string searchstring)
            {
                int noresult = 0;
                searchstring = searchstring.Replace("\"", "");
                var xnnom = xlmdb.SelectSingleNode("//no-match[searchstring = \"" + searchstring + "\"]");
                if (xnnom != null)
                {
                    // Position 1 is attempts, in the child order AddNoMatch2LocalMdb writes.
                    noresult = int.Parse(xnnom.ChildNodes[1].InnerText);
                }
                return noresult;
            }

            /// <summary>
            /// Scores cache rows against this programme and returns the score of the last row
            /// examined, stopping at the first row that reaches the type's minimum. Without a show
            /// id it searches by date range, or across all shows when the programme has no date;
            /// with a show id it looks only at rows with that id.
            /// </summary>
            public int InLocalMdb(XmlDocument xddb, XmlNode xnshow, string showid, string type)
            {
                int match = 0;
                int matchwanted = 0;
                switch (type)
                {
                    case "movies":
                        matchwanted = PostProcess.mdbconfig.MovieMatchMinimum;
                        break;
                    case "series":
                        matchwanted = PostProcess.mdbconfig.SerieMatchMinimum;
                        break;
                }
                if (showid == null || showid == "")
                {
                    XmlNodeList xnMDB;
                    if (m_productiondate != "")
                    {
                        // Allows one year either way. For example, an EPG date of 1995 selects
                        // rows dated 1994 to 1996, because XPath 1.0 compares the quoted values as
                        // numbers with >= and <=.
                        var Yplus = (PostProcess.scrub.ConvertToDouble(m_productiondate) + 1).ToString();
                        var Yminus = (PostProcess.scrub.ConvertToDouble(m_productiondate) - 1).ToString();
                        xnMDB = xddb.SelectNodes("//show[date >= \"" + Yminus + "\" and date <= \"" + Yplus + "\"]");
                    }
                    else
                    {
                        // Without a date, every cached show is a candidate.
                        xnMDB = xddb.SelectNodes("//show");
                    }


                    if (xnMDB.Count != 0)
                    {
                        // match is reset for each row, so a hit on row 3 does not get help from
                        // points scored on rows 1 and 2.
                        for (int row = 0; ((match < matchwanted) && (row < xnMDB.Count)); row++)
                        {
                            match = 0;
                            m_xnlmdb = xnMDB[row];
                            match = (matchmustandoptional(match, type));
                        }
                    }
                    // m_xnlmdb stays on the last examined row, which is the hit when one was
                    // found, and its showid is kept for logging.
                    if (m_xnlmdb != null)
                    {
                        m_showid = m_xnlmdb.SelectSingleNode("showid").InnerText;
                    }
                }
                else
                {
                    // Only the part before '/' is compared, which is how Add2LocalMdb stores ids.
                    showid = showid.Split('/')[0];
                    XmlNodeList xnMDB1=null;
                    try
                    {
                        // The id is placed in the XPath without quotes. If the resulting
                        // expression cannot be compiled, SelectNodes throws, the id is logged as
                        // irregular, and the list stays null, so the method returns 0.
                        xnMDB1 = xddb.SelectNodes("//show[showid = " + showid + "]");
                    }
                    catch { Program.utils.Log("Irregular showid \"" + showid + "\" skipped");}
                    if (xnMDB1 != null && xnMDB1.Count != 0)
                    {
                        for (int row1 = 0; ((match < matchwanted) && (row1 < xnMDB1.Count)); row1++)
                        {
                            match = 0;
                            m_xnlmdb = xnMDB1[row1];
                            match = (matchmustandoptional(match, type));
                        }
                    }
                }
                return match;

            }

            /// <summary>
            /// Scores m_xnlmdb against the programme. Each must-have name that matches adds one,
            /// and fewer hits than must-have names turn the score into -10, which also skips the
            /// optional checks. Otherwise each matching optional name adds one more. Example: must
            /// {title}, optional {productiondate, actor}; title and year match but actor does not,
            /// giving 2, which meets the default minimum of 2.
            /// </summary>
            private int matchmustandoptional(int quality, string type)
            {
                float match;
                string[] moviematch = null;
                int rounds = 0;
                switch (type)
                {
                    case "movies":
                        moviematch = PostProcess.mdbconfig.MovieMatchMust;
                        rounds = PostProcess.mdbconfig.MovieMatchMust.Length;
                        break;
                    case "series":
                        moviematch = PostProcess.mdbconfig.SerieMatchMust;
                        rounds = PostProcess.mdbconfig.SerieMatchMust.Length;
                        break;
                }
                if (moviematch.Length > 0)
                {

                    foreach (var m in moviematch)
                    {
                        switch (m)
                        {
                            case "productiondate":
                                continue;
                            // Takes the best TitleMatch score over all stored titles, and gives
                            // one point when that best score reaches the site's StringMatch (its
                            // matchfactor setting).
                            case "title":
                                int maxj = -1;
                                if (m_title != "")
                                {
                                    float maxm = 0;
                                    XmlNodeList xnListtitle = m_xnlmdb.SelectNodes("titles/title");
                                    int j = 0;
                                    foreach (XmlNode xntitle in xnListtitle)
                                    {
                                        match = Program.utils.TitleMatch(xntitle.InnerText, m_title);
                                        if (match > maxm)
                                        {
                                            maxm = match;
                                            maxj = j;
                                        }
                                        j++;
                                    }
                                    if (maxm >= PostProcess.mdbini.StringMatch)
                                    {
                                        quality += 1;
                                    }
                                    // Flags on the shared MdbScrub that the best title was the
                                    // first stored title.
                                    if (maxj == 0) { PostProcess.mdbscrub.FirstTitleMatch = true; }
                                }
                                break;
                            // The stored sub-title is compared with TitleMatchLev against the same
                            // StringMatch threshold; a programme or row without a sub-title earns
                            // nothing here.
                            case "sub-title":
                                if (m_subtitle != "")
                                {
                                    XmlNode xnsub = m_xnlmdb.SelectSingleNode("sub-title");
                                    if (xnsub != null)
                                    {
                                        float maxs = 0;
                                        var subtm = xnsub.InnerText;
                                        maxs = Program.utils.TitleMatchLev(subtm, m_subtitle);
                                        if (maxs >= PostProcess.mdbini.StringMatch)
                                        {
                                            quality += 1;
                                        }
                                    }
                                }
                                break;
                        }

                    }
                    // With must {title} and no title match, quality stays 0, which is below 1, so
                    // it becomes -10.
                    if (quality < rounds)
                    {
                        quality = -10;
                    }
                }
                // A score of 0 also skips the optional checks, so an empty must-have list always
                // gives 0 here, because the callers pass in 0.
                if (quality > 0)
                {
                    string[] movieoptional = null;
                    switch (type)
                    {
                        case "movies":
                            movieoptional = PostProcess.mdbconfig.MovieMatchOptional;
                            break;
                        case "series":
                            movieoptional = PostProcess.mdbconfig.SerieMatchOptional;
                            break;
                    }

                    foreach (var m in movieoptional)
                    {
                        switch (m)
                        {
                            case "productiondate":
                                if (m_productiondate != "")
                                {
                                    XmlNode xndate = m_xnlmdb.SelectSingleNode("date");
                                    if (xndate != null)
                                    {
                                        // Dates must be equal strings, with no one-year tolerance,
                                        // unlike the row filter in InLocalMdb.
                                        if (xndate.InnerText == m_productiondate)
                                        {
                                            quality += 1;
                                        }
                                    }
                                }
                                break;
                            case "actor":
                                if (m_actor != "")
                                {
                                    // The programme's first actor is compared with every stored
                                    // actor at any depth under credits, and the best NameMatchLev
                                    // score must reach StringMatch.
                                    XmlNodeList xnActor = m_xnlmdb.SelectNodes("credits//actor");
                                    if (xnActor.Count != 0)
                                    {
                                        var actors = new string[xnActor.Count];
                                        for (int a = 0; a < xnActor.Count; a++)
                                        {
                                            actors[a] = xnActor[a].InnerText;
                                        }
                                        float max = 0;
                                        foreach (var name in actors)
                                        {
                                            match = Program.utils.NameMatchLev(m_actor, name);
                                            if (match > max)
                                            {
                                                max = match;
                                            }
                                        }
                                        if (max >= PostProcess.mdbini.StringMatch)
                                        {
                                            quality += 1;
                                        }
                                    }
                                }
                                break;
                            case "director":
                                if (m_director != "")
                                {
                                    // Same rule as for actors, using the programme's first
                                    // director and the stored directors.
                                    XmlNodeList xnDirector = m_xnlmdb.SelectNodes("credits//director");
                                    if (xnDirector.Count != 0)
                                    {
                                        var directors = new string[xnDirector.Count];
                                        for (int d = 0; d < xnDirector.Count; d++)
                                        {
                                            directors[d] = xnDirector[d].InnerText;
                                        }
                                        float max = 0;
                                        foreach (var name in directors)
                                        {
                                            match = Program.utils.NameMatchLev(m_director, name);
                                            if (match > max)
                                            {
                                                max = match;
                                            }
                                        }
                                        if (max >= PostProcess.mdbini.StringMatch)
                                        {
                                            quality += 1;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }

                return quality;
            }

            /// <summary>
            /// Builds the search URL from the site template parts. Quoted names are replaced with
            /// programme values, other parts are copied, and any part containing "url" is left out.
            /// An optional urlencode option in the first part lists which parts get URL-encoded.
            /// The result is stored on the shared MdbScrub, run through the matching modify
            /// operations and read back from there.
            /// </summary>
            public string GetPrimaryUrl(string[] parts)
            {
                var url = "";
                bool encoder = false;
                int[] encoders = null;
                if (parts[0].Contains("urlencode"))
                {
                    encoder = true;
                    // The option text after '=', with ')' removed, is split on ',' and each piece
                    // is parsed as an integer index.
                    string[] option = parts[0].Replace(")", "").Split('=')[1].Split(',');
                    encoders = new int[option.Length];
                    for (int i = 0; i < option.Length; i++)
                    {
                        encoders[i] = int.Parse(option[i].Trim());
                    }
                }

                int j = 0;
                bool doenc = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    var part = parts[i];
                    // Index k in the list marks part k + 1. The indexes have to be in ascending
                    // order, because j only moves on after a hit; for example, {1, 3} encodes
                    // parts 2 and 4.
                    if (encoder == true && j < encoders.Length && encoders[j] == (i - 1))
                    {
                        doenc = true;
                        j++;
                    }
                    else { doenc = false; }
                    // Parts that contain "url", such as the urlencode option itself, add nothing
                    // to the URL.
                    if (!part.Contains("url"))
                    {

                        switch (part)
                        {
                            case "'title'":
                                if (doenc)
                                {
                                    part = HttpUtility.UrlEncode(m_title).Replace("?", "");
                                }
                                else { part = m_title.Replace("?", ""); }
                                url += part;
                                break;
                            // The date part is left out entirely when the programme has no date.
                            case "'productiondate'":
                                if (m_productiondate != "")
                                {
                                    if (doenc) { part = HttpUtility.UrlEncode(m_productiondate); }
                                    else { part = m_productiondate; }
                                    url += part;
                                }
                                break;
                            case "'credit'":
                                // The director comes first, then the actor. With neither, the part
                                // still holds the literal "'credit'" and is cleared, so nothing is
                                // added.
                                if (m_director != "") { part = m_director; }
                                else if (m_actor != "") { part = m_actor; }
                                if (part == "'credit'") { part = ""; }
                                if (part != "")
                                {
                                    if (doenc) { part = HttpUtility.UrlEncode(part); }
                                    url += part;
                                }
                                break;
                            default:
                                // A '+' is not added right after another '+', in plain or encoded
                                // form, so empty values between separators do not double them.
                                if (doenc)
                                {
                                    part = HttpUtility.UrlEncode(part);
                                    if ((part == HttpUtility.UrlEncode("+")) && (url.EndsWith(HttpUtility.UrlEncode("+")))) { }
                                    else { url += part; }
                                }
                                else if ((part == "+") && (url.EndsWith("+"))) { }
                                else
                                {
                                    url += part;
                                }
                                break;
                        }
                    }
                }
                // Final tidy-up of separators left by empty values: "a++b+&c" becomes "a+b&c", and
                // the encoded form of '+' before '&' is removed as well.
                url = url.Replace("++", "+");
                url = url.Replace("+&", "&");
                url = url.Replace((HttpUtility.UrlEncode("+")) + "&", "&");
                // Stored on the shared MdbScrub before the url_primarysearch operations run and
                // read back afterwards, so the caller gets the value as it stands after them.
                PostProcess.mdbscrub.UrlPrimary = url;
                // Operations for these names are selected; "loop" operations are always included
                // by SelectedOperations.
                var selements = (new[] { "url_primarysearch", "mdb_variable_element", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3", "mdb_temp_4", "mdb_temp_5", "mdb_temp_6" });
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    PostProcess.scrub.ScrubOperations(PostProcess.mdbscrub.SelectedOperations(selements), "mdb", false, false);
                }
                return PostProcess.mdbscrub.UrlPrimary;
            }

            /// <summary>
            /// Reads the title, date, sub-title and the first director and actor from the
            /// programme, removes a "(year)" suffix from the title, and returns a readable search
            /// string. It also copies these values to the X fields of the shared MdbScrub.
            /// </summary>
            public string GetSearchStrings(XmlNode show, MdbIni mi, string type)
            {
                var str = "";
                string credit = "";
                foreach (XmlNode xn in show.ChildNodes)
                {
                    if (xn.Name == "title") { m_title = xn.InnerText; }
                    if (xn.Name == "date") { m_productiondate = xn.InnerText; }
                    if (xn.Name == "sub-title") { m_subtitle = xn.InnerText; }
                    if (xn.Name == "credits")
                    {
                        foreach (XmlNode xn1 in xn.ChildNodes)
                        {

                            // Only the first director and the first actor are kept, and credit
                            // takes whichever of them comes first among the children of credits.
                            if (xn1.Name == "director" && m_director == "")
                            {
                                m_director = Program.utils.RemoveNoNameComponents(xn1.InnerText);
                                if (credit == "") { credit = m_director; }
                            }
                            if (xn1.Name == "actor" && m_actor == "")
                            {
                                m_actor = Program.utils.RemoveNoNameComponents(xn1.InnerText);
                                if (credit == "") { credit = m_actor; }
                            }
                        }
                    }
                    // For example, the title "Title (1995)" with date 1995 becomes "Title " after
                    // both replacements. The check runs after each child, so a date element that
                    // follows the title still takes effect.
                    if ((m_productiondate != "") && (m_title.Contains("(" + m_productiondate + ")")))
                    {
                        m_title = m_title.Replace(m_productiondate, "").Replace("()", "");
                    }
                }
                // Empty parts are dropped. With no date and an empty sub-title, "T" +"" + () + "C"
                // loses "() + " and then the empty quoted pair with its plus, leaving "T" + "C".
                str = "\"" + m_title + "\" +\"" + m_subtitle + "\" + (" + m_productiondate + ") + \"" + credit + "\"";
                str = str.Replace("() + ", "").Replace("\"\" +", "");

                // The shared instance gets the values after the year suffix has been removed from
                // the title.
                PostProcess.mdbscrub.XTitle = m_title;
                PostProcess.mdbscrub.XSubTitle = m_subtitle;
                PostProcess.mdbscrub.XProductionDate = m_productiondate;
                PostProcess.mdbscrub.XActor = m_actor;
                PostProcess.mdbscrub.XDirector = m_director;
                return str;
            }
        }

        private partial class UpdateXmltv
        {
            /// <summary>
            /// Scraped and EPG values for one programme. EpgElements appends to the epg list
            /// fields, so each programme needs a new instance, and every caller in the constructor
            /// creates one.
            /// </summary>
            private string mdbshowid = "";
            private string mdbepisodeid = "";
            private string mdbepisodenum = "";
            private string mdbtitle = "";
            private string mdbsubtitle = "";
            private string mdbstarrating = "";
            private string mdbcommentsummary = "";
            private string mdbreview = "";
            private string mdbplot = "";
            private string mdbdescription = "";
            private string mdbshowicon = "";
            private string mdbdirector = "";
            private string mdbactor = "";
            private string mdbproductiondate = "";
            private string epgtitle = "";
            private string epgsubtitle = "";
            private string epgdescription = "";
            private string epgcredits = "";
            private string epgdirector = "";
            private string epgactor = "";
            private string epgpresenter = "";
            private string epgwriter = "";
            private string epgcomposer = "";
            private string epgcommentator = "";
            private string epgproducer = "";
            private string epgcategory = "";
            private string epgrating = "";
            private string epgproductiondate = "";
            private string epgstarrating = "";
            private string epgepisode = "";
            private string epgsubtitles = "";
            private string epgpremiere = "";
            private string epgpreviousshown = "";
            private string epgvideoaspect = "";
            private string epgvideoquality = "";
            private string epgreview = "";

            public UpdateXmltv()
            {

            }

            /// <summary>
            /// gather all different program elements for further usage (Expand function)
            /// </summary>
            private void EpgElements(XmlNode xn)
            {
                XmlNode xntarget = xn.SelectSingleNode("title");
                if (xntarget != null)
                {
                    epgtitle = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("sub-title");
                if (xntarget != null)
                {
                    epgsubtitle = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("desc");
                if (xntarget != null)
                {
                    epgdescription = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("credits");
                if (xntarget != null)
                {
                    // The credits text is all credit names run together without a separator; the
                    // roles below keep each name separately, joined by '|'.
                    epgcredits = xntarget.InnerText;
                    if (xntarget.SelectSingleNode("director") != null)
                    {
                        // Every director is appended with a trailing '|', which Remove then drops;
                        // two directors A and B give "A|B".
                        var xnts = xntarget.SelectNodes("director");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgdirector += xnt.InnerText + "|";
                        }
                        epgdirector = epgdirector.Remove(epgdirector.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("actor") != null)
                    {
                        var xnts = xntarget.SelectNodes("actor");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgactor += xnt.InnerText + "|";
                        }
                        epgactor = epgactor.Remove(epgactor.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("presenter") != null)
                    {
                        var xnts = xntarget.SelectNodes("presenter");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgpresenter += xnt.InnerText + "|";
                        }
                        epgpresenter = epgpresenter.Remove(epgpresenter.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("writer") != null)
                    {
                        var xnts = xntarget.SelectNodes("writer");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgwriter += xnt.InnerText + "|";
                        }
                        epgwriter = epgwriter.Remove(epgwriter.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("composer") != null)
                    {
                        var xnts = xntarget.SelectNodes("composer");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgcomposer += xnt.InnerText + "|";
                        }
                        epgcomposer = epgcomposer.Remove(epgcomposer.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("commentator") != null)
                    {
                        var xnts = xntarget.SelectNodes("commentator");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgcommentator += xnt.InnerText + "|";
                        }
                        epgcommentator = epgcommentator.Remove(epgcommentator.Length - 1);
                    }
                    if (xntarget.SelectSingleNode("producer") != null)
                    {
                        var xnts = xntarget.SelectNodes("producer");
                        foreach (XmlNode xnt in xnts)
                        {
                            epgproducer += xnt.InnerText + "|";
                        }
                        epgproducer = epgproducer.Remove(epgproducer.Length - 1);
                    }
                }
                // Categories and ratings can repeat too, and are joined in the same way.
                var xns = xn.SelectNodes("category");
                if (xns.Count != 0)
                {
                    foreach (XmlNode xnt in xns)
                    {
                        epgcategory += xnt.InnerText + "|";
                    }
                    epgcategory = epgcategory.Remove(epgcategory.Length - 1);
                }
                xns = xn.SelectNodes("rating");
                if (xns.Count != 0)
                {
                    foreach (XmlNode xnt in xns)
                    {
                        epgrating += xnt.InnerText + "|";
                    }
                    epgrating = epgrating.Remove(epgrating.Length - 1);
                }
                xntarget = xn.SelectSingleNode("star-rating");
                if (xntarget != null)
                {
                    epgstarrating = xntarget.InnerText;
                }
                // Only the first episode-num is kept, whatever numbering system it uses.
                xntarget = xn.SelectSingleNode("episode-num");
                if (xntarget != null)
                {
                    epgepisode = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("date");
                if (xntarget != null)
                {
                    epgproductiondate = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("review");
                if (xntarget != null)
                {
                    epgreview = xntarget.InnerText;
                }
                // A subtitles element without a type attribute is recorded as "subtitled".
                xntarget = xn.SelectSingleNode("subtitles");
                if (xntarget != null)
                {
                    if (xntarget.Attributes["type"] != null)
                    {
                        epgsubtitles = xntarget.Attributes["type"].Value;
                    }
                    else
                    {
                        epgsubtitles = "subtitled";
                    }
                }
                // premiere and previously-shown are flags: their presence stores the element name,
                // and their content is ignored.
                xntarget = xn.SelectSingleNode("premiere");
                if (xntarget != null)
                {
                    epgpremiere = "premiere";
                }
                xntarget = xn.SelectSingleNode("previously-shown");
                if (xntarget != null)
                {
                    epgpreviousshown = "previously-shown";
                }
                // aspect and quality may sit at any depth under the video element.
                xntarget = xn.SelectSingleNode("video//aspect");
                if (xntarget != null)
                {
                    epgvideoaspect = xntarget.InnerText;
                }
                xntarget = xn.SelectSingleNode("video//quality");
                if (xntarget != null)
                {
                    epgvideoquality = xntarget.InnerText;
                }
            }

            /// <summary>
            /// define what the expanders in the template stands for
            /// </summary>
            public string Expand(string part)
            {
                string str = part;
                string separator = "|";
                // The separator in a "name(sep)" form replaces '|' in multi-valued fields. For
                // example, "'actor(, )'" splits into "actor" and ", )", the separator becomes ",
                // ", and actors "A|B" come out as "A, B". Without brackets, '|' is kept.
                var parts = part.Replace("'", "").Split('(');
                if (parts.Length == 2) { separator = parts[1].Replace(")", ""); }
                // Only list fields (comment summaries, credits, roles, categories, ratings, mdb
                // directors and actors) use the separator; single values come back as stored, and
                // unknown names return the part unchanged.
                switch (parts[0])
                {
                    case "mdb-showid":
                        str = mdbshowid;
                        break;
                    case "mdb-episodeid":
                        str = mdbepisodeid;
                        break;
                    case "mdb-episodenum":
                        str = mdbepisodenum;
                        break;
                    case "mdb-title":
                        str = mdbtitle;
                        break;
                    case "mdb-subtitle":
                        str = mdbsubtitle;
                        break;
                    case "mdb-starrating":
                        str = mdbstarrating;
                        break;
                    case "mdb-commentsummary":
                        str = mdbcommentsummary.Replace("|", separator);
                        break;
                    case "mdb-review":
                        str = mdbreview;
                        break;
                    case "mdb-plot":
                        str = mdbplot;
                        break;
                    case "mdb-description":
                        str = mdbdescription;
                        break;
                    case "mdb-showicon":
                        str = mdbshowicon;
                        break;
                    case "mdb-director":
                        str = mdbdirector.Replace("|", separator);
                        break;
                    case "mdb-actor":
                        str = mdbactor.Replace("|", separator);
                        break;
                    case "mdb-productiondate":
                        str = mdbproductiondate;
                        break;
                    case "title":
                        str = epgtitle;
                        break;
                    case "subtitle":
                        str = epgsubtitle;
                        break;
                    case "description":
                        str = epgdescription;
                        break;
                    case "credits":
                        str = epgcredits.Replace("|", separator);
                        break;
                    case "director":
                        str = epgdirector.Replace("|", separator);
                        break;
                    case "actor":
                        str =epgactor.Replace("|", separator);
                        break;
                    case "presenter":
                        str = epgpresenter.Replace("|", separator);
                        break;
                    case "writer":
                        str = epgwriter.Replace("|", separator);
                        break;
                    case "composer":
                        str = epgcomposer.Replace("|", separator);
                        break;
                    case "commentator":
                        str = epgcommentator.Replace("|", separator);
                        break;
                    case "producer":
                        str = epgproducer.Replace("|", separator);
                        break;
                    case "category":
                        str = epgcategory.Replace("|", separator);
                        break;
                    case "rating":
                        str = epgrating.Replace("|", separator);
                        break;
                    case "productiondate":
                        str = epgproductiondate;
                        break;
                    case "starrating":
                        str = epgstarrating;
                        break;
                    case "episode":
                        str = epgepisode;
                        break;
                    case "review":
                        str = epgreview;
                        break;
                    case "aspect":
                        str = epgvideoaspect;
                        break;
                    case "quality":
                        str = epgvideoquality;
                        break;
                }
                return str;
            }
        }

        /// <summary>
        /// Sorts every programme of the guide into movie candidates, series candidates or not
        /// selected, using the selection rules of the MDB config. A programme is tried as a movie
        /// first, and as a series only if it did not qualify as a movie. Results are kept in three
        /// dictionaries keyed from 0, and Selections holds only the non-empty candidate groups.
        /// </summary>
        private class Select
        {
            private Dictionary<int, XmlNode> m_selectedmovies = new Dictionary<int, XmlNode>();
            private Dictionary<int, XmlNode> m_selectedseries = new Dictionary<int, XmlNode>();
            private Dictionary<int, XmlNode> m_notselected = new Dictionary<int, XmlNode>();
            private Dictionary<string, Dictionary<int, XmlNode>> m_selections = new Dictionary<string, Dictionary<int, XmlNode>>();

            public Dictionary<int, XmlNode> SelectedMovies
            {
                get { return m_selectedmovies; }
            }

            public Dictionary<int, XmlNode> SelectedSeries
            {
                get { return m_selectedseries; }
            }

            public Dictionary<int, XmlNode> NotSelected
            {
                get { return m_notselected; }
            }

            public Dictionary<string, Dictionary<int, XmlNode>> Selections
            {
                get { return m_selections; }
            }

            /// <summary>
            /// Walks programmes in document order. For each type: the lower-cased text with tags
            /// removed is checked against the unselect words; all must-have elements must exist;
            /// the running time must reach the duration (60 minutes for movies and 30 for series by
            /// default); at least one contains word must appear when a list is given; and must-have
            /// plus optional hits must reach the minimum (2 by default).
            /// </summary>
            public Select(XmlDocument xmltv)
            {

                Console.WriteLine("Selecting movie and serie candidates:");
                Program.utils.Log("Selecting movie and serie candidates:");

                XmlNodeList xnsprogramme = xmltv.SelectNodes("//programme");
                int nsnotselected = 0;
                var stopstart = new TimeSpan(0);
                // Config durations are in minutes, so 60 gives a one-hour TimeSpan.
                var mindifm = new TimeSpan(0, PostProcess.mdbconfig.MovieSelectDuration, 0);
                var movmin = PostProcess.mdbconfig.MovieSelectMinimum;
                string[] moviemusthave = PostProcess.mdbconfig.MovieSelectMustHave;
                string[] moviecontains = PostProcess.mdbconfig.MovieSelectContains;
                string[] movieoptions = PostProcess.mdbconfig.MovieSelectOptional;
                string[] movieunselect = PostProcess.mdbconfig.MovieUnselect;
                var select = true;
                int moviematchpoints = 0;
                int imovies = 0;
                var mindifs = new TimeSpan(0, PostProcess.mdbconfig.SerieSelectDuration, 0);
                var sermin = PostProcess.mdbconfig.SerieSelectMinimum;
                string[] seriemusthave = PostProcess.mdbconfig.SerieSelectMustHave;
                string[] seriecontains = PostProcess.mdbconfig.SerieSelectContains;
                string[] serieoptions = PostProcess.mdbconfig.SerieSelectOptional;
                string[] serieunselect = PostProcess.mdbconfig.SerieUnselect;
                var series = true;
                int seriematchpoints = 0;
                int iseries = 0;
                var channelbefore = "";
                foreach (XmlNode xnprogramme in xnsprogramme)
                {
                    // Each programme is expected to have a channel attribute. The header line is
                    // printed whenever the channel changes, so a guide grouped by channel prints
                    // each channel once.
                    var channelnew = (xnprogramme.Attributes["channel"].Value);
                    var firstchan = false;
                    select = false;
                    series = false;
                    if (channelnew != channelbefore)
                    {
                        channelbefore = channelnew;
                        Console.WriteLine("\n" + channelbefore);
                        firstchan = true;
                    }
                    // Excluded channels are those whose channel element had an empty update
                    // attribute in the MDB config; their programmes go straight to not selected.
                    if (!PostProcess.mdbconfig.ExcludedChannels.ContainsValue(channelbefore))
                    {
                        if (PostProcess.mdbconfig.Movies2Select)
                        {
                            moviematchpoints = 0;
                            select = true;
                            //-----------cleanup programme info --------------
                            var xninnerxml = xnprogramme.InnerXml.ToLower();
                            string[] xiparts = xninnerxml.Split('<');
                            if (xiparts.Length > 1)
                            {
                                foreach (string xipart in xiparts)
                                {
                                    string xiname = "";
                                    int xiend = xipart.IndexOf(">");
                                    if (xiend == -1) { xiend = xipart.IndexOf("<"); }
                                    if (xiend != -1)
                                    {
                                        xiname = ("<" + xipart.Substring(0, xiend + 1));
                                        if (xiname.Length < 50) { xninnerxml = xninnerxml.Replace(xiname, " "); }
                                    }
                                    xninnerxml = xninnerxml.Replace(".", " ").Replace(",", " ");
                                }
                            }
                            // MdbConfig lower-cased the unselect and contains words, so these
                            // checks are case-insensitive substring tests on the plain text.
                            if (movieunselect != null)
                            {
                                foreach (string m in movieunselect)
                                {
                                    if (xninnerxml.Contains(m)) { select = false; }
                                }
                            }
                            if (select)
                            {
                                // Each must-have name is an XPath relative to the programme, such
                                // as "title" or "sub-title" after MdbConfig.element normalised it.
                                // Each one found adds a point, and any missing one rejects the
                                // programme.
                                foreach (var mm in moviemusthave)
                                {
                                    if (xnprogramme.SelectSingleNode(mm) == null)
                                    {
                                        select = false;
                                    }
                                    else { moviematchpoints += 1; }
                                }
                            }
                            if (select)
                            {
                                // Times come from the start and stop attributes; a programme
                                // shorter than the configured duration is rejected.
                                var mdstart = Program.utils.ConvertToTime(xnprogramme.Attributes["start"].Value, false);
                                var mdstop = Program.utils.ConvertToTime(xnprogramme.Attributes["stop"].Value, false);
                                if (mdstop - mdstart < mindifm) { select = false; }
                            }
                            // When a contains list exists, at least one of its words must occur in
                            // the plain text.
                            if (select && moviecontains != null)
                            {
                                select = false;
                                foreach (string m in moviecontains)
                                {
                                    if (xninnerxml.Contains(m)) { select = true; }
                                }
                            }
                            if (select)
                            {
                                // Optional elements add to the points already earned by
                                // must-haves. For example, must {title} plus optional {date,
                                // actor}, all present, gives 3, which passes a minimum of 2.
                                moviematchpoints += matches(movieoptions, xnprogramme);
                            }
                            // A rejection here sets select to false, which lets the same programme
                            // be tried as a series.
                            if (moviematchpoints >= movmin && select != false)
                            {
                                m_selectedmovies.Add(imovies, xnprogramme);
                                imovies += 1;
                                Console.Write("m");
                            }
                            else { select = false; }
                        }
                        else { select = false; }
                        // Series go through the same steps with their own settings, and their text
                        // copy is also run through Scrub.Cleanup in lower-case mode.
                        if (!select && PostProcess.mdbconfig.Series2Select)
                        {
                            seriematchpoints = 0;
                            series = true;
                            //-----------cleanup programme info --------------
                            var xninnerxml = xnprogramme.InnerXml.ToLower();
                            string[] xiparts = xninnerxml.Split('<');
                            if (xiparts.Length > 1)
                            {
                                foreach (string xipart in xiparts)
                                {
                                    string xiname = "";
                                    int xiend = xipart.IndexOf(">");
                                    if (xiend == -1) { xiend = xipart.IndexOf("<"); }
                                    if (xiend != -1)
                                    {
                                        xiname = ("<" + xipart.Substring(0, xiend + 1));
                                        if (xiname.Length < 50) { xninnerxml = xninnerxml.Replace(xiname, " "); }
                                    }
                                    xninnerxml = xninnerxml.Replace(".", " ").Replace(",", " ");
                                    xninnerxml = PostProcess.scrub.Cleanup(xninnerxml, "lower", null);
                                }
                            }
                            if (serieunselect != null)
                            {
                                foreach (string m in serieunselect)
                                {
                                    if (xninnerxml.Contains(m)) { series = false; }
                                }
                            }
                            if (series)
                            {
                                foreach (var mm in seriemusthave)
                                {
                                    if (xnprogramme.SelectSingleNode(mm) == null)
                                    {
                                        series = false;
                                    }
                                    else { seriematchpoints += 1; }
                                }
                            }
                            if (series)
                            {
                                var mdstart = Program.utils.ConvertToTime(xnprogramme.Attributes["start"].Value, false);
                                var mdstop = Program.utils.ConvertToTime(xnprogramme.Attributes["stop"].Value, false);
                                if (mdstop - mdstart < mindifs) { series = false; }
                            }
                            if (series && seriecontains != null)
                            {
                                series = false;
                                foreach (string m in seriecontains)
                                {
                                    if (xninnerxml.Contains(m)) { series = true; }
                                }
                            }
                            if (series)
                            {
                                seriematchpoints += matches(serieoptions, xnprogramme);
                            }
                            // The point minimum and the series flag are both needed; a rejected
                            // series stays false and goes to not selected below.
                            if (seriematchpoints >= sermin)
                            {
                                if (series)
                                {
                                    m_selectedseries.Add(iseries, xnprogramme);
                                    iseries += 1;
                                    Console.Write("s");
                                }
                            }
                        }
                    }
                    else if (firstchan)
                    {
                        Console.Write(" : no MDB data requested");
                    }
                    // Both flags start false for each programme, so a programme that is neither
                    // a movie nor a series candidate, or sits on an excluded channel, is added here.
                    if (!select && !series)
                    {
                        m_notselected.Add(nsnotselected, xnprogramme);
                        nsnotselected += 1;
                        Console.Write(".");
                    }
                }
                // Empty groups are left out of Selections, so the constructor's loop only sees
                // types that have candidates.
                if (m_selectedmovies.Count != 0) { m_selections.Add("movies", m_selectedmovies); }
                if (m_selectedseries.Count != 0) { m_selections.Add("series", m_selectedseries); }
                Console.WriteLine("\nFound " + imovies + " movie - and " + iseries + " serie candidates.");
                Program.utils.Log("Found " + imovies + " movie - and " + iseries + " serie candidates.");


            }

            /// <summary>
            /// Counts how many of the named optional elements the programme has.
            /// </summary>
            private int matches(string[] optionals, XmlNode show)
            {
                int result = 0;
                if (optionals != null)
                {
                    // Several names are accepted in two spellings: "productiondate" or "date",
                    // "subtitle" or "sub-title", and "episode" or "episode-num". Credit roles are
                    // looked up under the credits element, and unknown names add nothing.
                    XmlNode xncredit = show.SelectSingleNode("credits");
                    foreach (string o in optionals)
                    {
                        switch (o)
                        {
                            case "productiondate":
                                if (show.SelectSingleNode("date") != null) { result += 1; }
                                break;
                            case "date":
                                if (show.SelectSingleNode("date") != null) { result += 1; }
                                break;
                            case "description":
                                if (show.SelectSingleNode("desc") != null) { result += 1; }
                                break;
                            case "subtitle":
                                if (show.SelectSingleNode("sub-title") != null) { result += 1; }
                                break;
                            case "sub-title":
                                if (show.SelectSingleNode("sub-title") != null) { result += 1; }
                                break;
                            case "rating":
                                if (show.SelectSingleNode("rating") != null) { result += 1; }
                                break;
                            case "category":
                                if (show.SelectSingleNode("category") != null) { result += 1; }
                                break;
                            case "actor":
                                if (xncredit != null && xncredit.SelectSingleNode("actor") != null) { result += 1; }
                                break;
                            case "director":
                                if (xncredit != null && xncredit.SelectSingleNode("director") != null) { result += 1; }
                                break;
                            case "producer":
                                if (xncredit != null && xncredit.SelectSingleNode("producer") != null) { result += 1; }
                                break;
                            case "writer":
                                if (xncredit != null && xncredit.SelectSingleNode("writer") != null) { result += 1; }
                                break;
                            case "presenter":
                                if (xncredit != null && xncredit.SelectSingleNode("presenter") != null) { result += 1; }
                                break;
                            case "composer":
                                if (xncredit != null && xncredit.SelectSingleNode("composer") != null) { result += 1; }
                                break;
                            case "commentator":
                                if (xncredit != null && xncredit.SelectSingleNode("commentator") != null) { result += 1; }
                                break;
                            case "episode":
                                if (show.SelectSingleNode("episode-num") != null) { result += 1; }
                                break;
                            case "episode-num":
                                if (show.SelectSingleNode("episode-num") != null) { result += 1; }
                                break;

                        }
                    }

                }
                return result;
            }


        }

        /// <summary>
        /// Scrape state for one show: the programme's EPG values, the candidate show ids, the
        /// detail page URLs and their lazily fetched pages, and every value scraped from them. The
        /// main loop fills it in steps: GetShowID from the search page, then for each id
        /// GetMdbUrls, the compare methods and GetElements; a cache hit uses AddLmdbData instead.
        /// Convert2Scrub picks the page each rule reads and fetches it on first use.
        /// </summary>
        public class MdbScrub
        {
            /// <summary>
            /// Candidate ids after duplicate removal. The joined ShowId string leaves out any empty
            /// entries.
            /// </summary>
            string[] m_showids;
            private bool m_firsttitlematch;
            /// <summary>
            /// Last rule converted by Convert2Scrub, also exposed through ConvertedScrubstring.
            /// </summary>
            string[] m_convertedscrubstring;
            Dictionary<int, string[]> m_convertedscrubdict;
            /// <summary>
            /// Page that the current rule is applied to; Convert2Scrub sets it from the rule's page
            /// name.
            /// </summary>
            string m_actualpage;
            /// <summary>
            /// Index into ShowIds of the id being tried. "show_id" in URL templates expands to that
            /// entry, and Add2LocalMdb stores it.
            /// </summary>
            int m_mdbrun;
            string m_urlprimary = "";
            /// <summary>
            /// Detail page URLs built by GetMdbUrls for pages p1 to p6.
            /// </summary>
            string m_urlp1 = "";
            string m_urlp2 = "";
            string m_urlp3 = "";
            string m_urlp4 = "";
            string m_urlp5 = "";
            string m_urlp6 = "";
            string m_primarypage = "";
            /// <summary>
            /// Cached detail pages. Empty means not fetched yet, the state Refresh restores.
            /// </summary>
            string m_mdbp1 = "";
            string m_mdbp2 = "";
            string m_mdbp3 = "";
            string m_mdbp4 = "";
            string m_mdbp5 = "";
            string m_mdbp6 = "";
            string m_showid = "";
            /// <summary>
            /// Programme values copied in by PrimarySearch.GetSearchStrings.
            /// </summary>
            string m_xtitle = "";
            string m_xsubtitle = "";
            string m_xproductiondate = "";
            string m_xactor = "";
            string m_xdirector = "";
            string m_mdbtitle = "";
            string m_mdbsubtitle = "";
            string m_mdbepisodeid = "";
            string m_mdbepisode = "";
            string m_mdbproductiondate = "";
            string m_mdbactor = "";
            string m_mdbdirector = "";
            string m_mdbstarrating = "";
            string m_mdbstarratingvotes = "";
            string m_mdbcommentsummary = "";
            string m_mdbreview = "";
            string m_mdbplot = "";
            string m_mdbdescription = "";
            string m_mdbshowicon = "";
            string m_mdbvariableelement = "";
            string m_mdbtemp_1 = "";
            string m_mdbtemp_2 = "";
            string m_mdbtemp_3 = "";
            string m_mdbtemp_4 = "";
            string m_mdbtemp_5 = "";
            string m_mdbtemp_6 = "";

            #region properties
            public string UrlPrimary { get { return m_urlprimary; } set { m_urlprimary = value; } }
            public string UrlP1 { get { return m_urlp1; } set { m_urlp1 = value; } }
            public string UrlP2 { get { return m_urlp2; } set { m_urlp2 = value; } }
            public string UrlP3 { get { return m_urlp3; } set { m_urlp3 = value; } }
            public string UrlP4 { get { return m_urlp4; } set { m_urlp4 = value; } }
            public string UrlP5 { get { return m_urlp5; } set { m_urlp5 = value; } }
            public string UrlP6 { get { return m_urlp6; } set { m_urlp6 = value; } }
            public string PrimaryPage { get { return m_primarypage; } set { m_primarypage = value; } }
            public string MdbP1 { get { return m_mdbp1; } set { m_mdbp1 = value; } }
            public string MdbP2 { get { return m_mdbp2; } set { m_mdbp2 = value; } }
            public string MdbP3 { get { return m_mdbp3; } set { m_mdbp3 = value; } }
            public string MdbP4 { get { return m_mdbp4; } set { m_mdbp4 = value; } }
            public string MdbP5 { get { return m_mdbp5; } set { m_mdbp5 = value; } }
            public string MdbP6 { get { return m_mdbp6; } set { m_mdbp6 = value; } }
            public string XTitle { get { return m_xtitle; } set { m_xtitle = value; } }
            public string XSubTitle { get { return m_xsubtitle; } set { m_xsubtitle = value; } }
            public string XProductionDate { get { return m_xproductiondate; } set { m_xproductiondate = value; } }
            public string XActor { get { return m_xactor; } set { m_xactor = value; } }
            public string XDirector { get { return m_xdirector; } set { m_xdirector = value; } }
            public bool FirstTitleMatch { get { return m_firsttitlematch; } set { m_firsttitlematch = value; } }
            public string MdbTitle { get { return m_mdbtitle; } set { m_mdbtitle = value; } }
            public string MdbSubTitle { get { return m_mdbsubtitle; } set { m_mdbsubtitle = value; } }
            public string MdbEpisodeId { get { return m_mdbepisodeid; } set { m_mdbepisodeid = value; } }
            public string MdbEpisode { get { return m_mdbepisode; } set { m_mdbepisode = value; } }
            public string MdbProductionDate { get { return m_mdbproductiondate; } set { m_mdbproductiondate = value; } }
            public string MdbActor { get { return m_mdbactor; } set { m_mdbactor = value; } }
            public string MdbDirector { get { return m_mdbdirector; } set { m_mdbdirector = value; } }
            public string MdbStarrating { get { return m_mdbstarrating; } set { m_mdbstarrating = value; } }
            public string MdbStarratingVotes { get { return m_mdbstarratingvotes; } set { m_mdbstarratingvotes = value; } }
            public string MdbCommentSummary { get { return m_mdbcommentsummary; } set { m_mdbcommentsummary = value; } }
            public string MdbReview { get { return m_mdbreview; } set { m_mdbreview = value; } }
            public string MdbPlot { get { return m_mdbplot; } set { m_mdbplot = value; } }
            public string MdbDescription { get { return m_mdbdescription; } set { m_mdbdescription = value; } }
            public string MdbShowicon { get { return m_mdbshowicon; } set { m_mdbshowicon = value; } }
            public string MdbVariableElement { get { return m_mdbvariableelement; } set { m_mdbvariableelement = value; } }
            public string MdbTemp_1 { get { return m_mdbtemp_1; } set { m_mdbtemp_1 = value; } }
            public string MdbTemp_2 { get { return m_mdbtemp_2; } set { m_mdbtemp_2 = value; } }
            public string MdbTemp_3 { get { return m_mdbtemp_3; } set { m_mdbtemp_3 = value; } }
            public string MdbTemp_4 { get { return m_mdbtemp_4; } set { m_mdbtemp_4 = value; } }
            public string MdbTemp_5 { get { return m_mdbtemp_5; } set { m_mdbtemp_5 = value; } }
            public string MdbTemp_6 { get { return m_mdbtemp_6; } set { m_mdbtemp_6 = value; } }
            public string ShowId { get { return m_showid; } set { m_showid = value; } }
            public string[] ShowIds { get { return m_showids; } set { m_showids = value; } }
            public string[] ConvertedScrubstring { get { return m_convertedscrubstring; } }
            public Dictionary<int, string[]> ConvertedScrubDict { get { return m_convertedscrubdict; } }
            public string ActualPage { get { return m_actualpage; } }
            public int MdbRun { get { return m_mdbrun; } set { m_mdbrun = value; } }
            #endregion

            public MdbScrub()
            {
            }

            /// <summary>
            /// Forgets the detail URLs and pages so the next rule fetches fresh pages. Scraped
            /// values, ids and the primary page are kept.
            /// </summary>
            public void Refresh()
            {
                m_urlp1 = "";
                m_urlp2 = "";
                m_urlp3 = "";
                m_urlp4 = "";
                m_urlp5 = "";
                m_urlp6 = "";
                m_mdbp1 = "";
                m_mdbp2 = "";
                m_mdbp3 = "";
                m_mdbp4 = "";
                m_mdbp5 = "";
                m_mdbp6 = "";
            }

            /// <summary>
            /// Fills the scrape state from a cached show node, the reverse of Add2LocalMdb. Lists
            /// are joined with '|', long texts are logged as a 60-character preview, and each value
            /// found prints a progress dot. ShowIds becomes a one-entry array holding the cached
            /// id, left null when the node has no showid.
            /// </summary>
            public void AddLmdbData(XmlNode xn)
            {

                m_showids = new string[1];
                var xd = xn.SelectSingleNode("showid");
                if (xd != null)
                {
                    m_showids[0] = xd.InnerText;
                    Program.utils.Log("ShowId = " + m_showids[0]);
                    Console.Write(".");
                }
                var xs = xn.SelectNodes("episodeid");
                if (xs.Count != 0)
                {
                    m_mdbepisodeid = xs[0].InnerText;
                    Program.utils.Log("EpisodeId = " + m_mdbepisodeid);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("episode-num");
                if (xs.Count != 0)
                {
                    m_mdbepisode = xs[0].InnerText;
                    Program.utils.Log("Episode = " + m_mdbepisode);
                    Console.Write(".");
                }
                // The title is cleared first, so the cached titles replace anything set before
                // rather than being appended to it.
                m_mdbtitle = ""; ;
                xs = xn.SelectNodes("titles/title");
                if (xs.Count != 0)
                {
                    foreach (XmlNode x in xs)
                    {
                        m_mdbtitle += "|" + x.InnerText;
                    }
                    // Each title was added with a leading '|', which is removed once at the end;
                    // titles A and B give "A|B".
                    if (m_mdbtitle.StartsWith("|")) { m_mdbtitle = m_mdbtitle.Substring(1); }
                    Program.utils.Log("Title = " + m_mdbtitle);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("sub-title");
                if (xs.Count != 0)
                {
                    m_mdbsubtitle = xs[0].InnerText;
                    Program.utils.Log("Subtitle = " + m_mdbsubtitle);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("star-rating");
                if (xs.Count != 0)
                {
                    m_mdbstarrating = xs[0].InnerText;
                    Program.utils.Log("Starrating = " + m_mdbstarrating);
                    Console.Write(".");
                    // When there are no votes, a line break is printed instead of a dot.
                    if (xs[0].Attributes["votes"] != null)
                    {
                        m_mdbstarratingvotes = xs[0].Attributes["votes"].Value;
                        Program.utils.Log("Starratingvotes = " + m_mdbstarratingvotes);
                        Console.Write(".");
                    }
                    else { Console.Write("\n"); }
                }
                xs = xn.SelectNodes("description");
                if (xs.Count != 0)
                {
                    m_mdbdescription = xs[0].InnerText;
                    // A 100-character description logs its first 60 characters plus " ....", while
                    // a 40-character one is logged whole.
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbdescription.Length <= previewlength) { previewlength = m_mdbdescription.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Description = " + m_mdbdescription.Substring(0, previewlength) + add);
                    Console.Write(".");
                }

                // Directors are appended to what the field already holds, which in a new MdbScrub
                // is empty; only the first one is logged.
                xs = xn.SelectNodes("credits//director");
                if (xs.Count != 0)
                {
                    foreach (XmlNode x in xs)
                    {
                        m_mdbdirector += "|" + x.InnerText;
                    }
                    if (m_mdbdirector.StartsWith("|")) { m_mdbdirector = m_mdbdirector.Substring(1); }
                    var dirlist = m_mdbdirector.Split('|');
                    var firstname = dirlist[0];
                    Program.utils.Log("Director = " + firstname);
                    Console.Write(".");
                }

                xs = xn.SelectNodes("credits//actor");
                if (xs.Count != 0)
                {
                    foreach (XmlNode x in xs)
                    {
                        m_mdbactor += "|" + x.InnerText;
                    }
                    if (m_mdbactor.StartsWith("|")) { m_mdbactor = m_mdbactor.Substring(1); }
                    var actorlist = m_mdbactor.Split('|');
                    var firstnamea = actorlist[0];
                    Program.utils.Log("Lead Actor = " + firstnamea);
                    Console.Write(".");
                }

                xs = xn.SelectNodes("date");
                if (xs.Count != 0)
                {
                    foreach (XmlNode xsi in xs)
                    {
                        m_mdbproductiondate += "|" + xsi.InnerText;
                    }
                    if (m_mdbproductiondate.StartsWith("|")) { m_mdbproductiondate = m_mdbproductiondate.Substring(1); }
                    Program.utils.Log("Productiondate = " + m_mdbproductiondate);
                    Console.Write(".");
                }

                xs = xn.SelectNodes("commentsummaries//commentsummary");
                if (xs.Count != 0)
                {
                    foreach (XmlNode x in xs)
                    {
                        m_mdbcommentsummary += (x.InnerText) + "|";
                    }
                    // Summaries are collected with a trailing '|', which is cut off at the last
                    // pipe.
                    if (m_mdbcommentsummary.Contains("|")) { m_mdbcommentsummary = m_mdbcommentsummary.Substring(0, m_mdbcommentsummary.LastIndexOf("|")); }
                    var cslist = m_mdbcommentsummary.Split('|');
                    var firstcs = cslist[0];
                    Program.utils.Log("First CommentSummary = " + firstcs);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("review");
                if (xs.Count != 0)
                {
                    m_mdbreview = xs[0].InnerText;
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbreview.Length <= previewlength) { previewlength = m_mdbreview.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Review = " + m_mdbreview.Substring(0, previewlength) + add);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("plot");
                if (xs.Count != 0)
                {
                    m_mdbplot = xs[0].InnerText;
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbplot.Length <= previewlength) { previewlength = m_mdbplot.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Plot = " + m_mdbplot.Substring(0, previewlength) + add);
                    Console.Write(".");
                }
                xs = xn.SelectNodes("icon");
                if (xs.Count != 0)
                {
                    if (xs[0].Attributes["src"] != null)
                    {
                        m_mdbshowicon = xs[0].Attributes["src"].Value;
                        int previewlength = 60;
                        var add = "";
                        if (m_mdbshowicon.Length <= previewlength) { previewlength = m_mdbshowicon.Length; }
                        else { add = " ...."; }
                        Program.utils.Log("Show Icon = " + m_mdbshowicon.Substring(0, previewlength) + add);
                        Console.Write(".");
                    }
                }
            }

            /// <summary>
            /// Scrapes every element the site ini has rules for and reports whether any useful
            /// value was found. Title, sub-title, actor, director and date are scraped only while
            /// still empty, since the compare methods may already have set them; the other elements
            /// are always appended to. Each rule's result is added with '|', so two title rules
            /// giving "A" and "B" produce "A|B". The modify operations for all these elements then
            /// run once.
            /// </summary>
            public bool GetElements(MdbIni mi)
            {
                bool found = false;

                if (mi.MdbTitle != null)
                {
                    if (m_mdbtitle == "")
                    {
                        foreach (KeyValuePair<int, string[]> kp in mi.MdbTitle)
                        {
                            m_convertedscrubstring = Convert2Scrub(kp.Value);
                            // ElementName is set before each extraction, so Scrub knows which
                            // element the rule belongs to.
                            PostProcess.scrub.ElementName = "MdbTitle";
                            m_mdbtitle += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            if (m_mdbtitle.StartsWith("|")) { m_mdbtitle = m_mdbtitle.Substring(1); }
                        }
                        if (m_mdbtitle != "") { Console.Write("."); }
                    }
                }
                if (mi.MdbSubTitle != null)
                {
                    if (m_mdbsubtitle == "")
                    {
                        foreach (KeyValuePair<int, string[]> kp in mi.MdbSubTitle)
                        {
                            m_convertedscrubstring = Convert2Scrub(kp.Value);
                            PostProcess.scrub.ElementName = "MdbSubTitle";
                            m_mdbsubtitle += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            if (m_mdbsubtitle.StartsWith("|")) { m_mdbsubtitle = m_mdbsubtitle.Substring(1); }
                        }
                        if (m_mdbsubtitle != "") { Console.Write("."); }
                    }
                }
                if (mi.MdbActor != null)
                {
                    if (m_mdbactor == "")
                    {
                        foreach (KeyValuePair<int, string[]> kp in mi.MdbActor)
                        {
                            m_convertedscrubstring = Convert2Scrub(kp.Value);
                            PostProcess.scrub.ElementName = "MdbActor";
                            m_mdbactor += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            if (m_mdbactor.StartsWith("|")) { m_mdbactor = m_mdbactor.Substring(1); }
                        }
                        if (m_mdbactor != "") { Console.Write("."); }
                    }
                }
                if (mi.MdbDirector != null)
                {
                    if (m_mdbdirector == "")
                    {
                        foreach (KeyValuePair<int, string[]> kp in mi.MdbDirector)
                        {
                            m_convertedscrubstring = Convert2Scrub(kp.Value);
                            PostProcess.scrub.ElementName = "MdbDirector";
                            m_mdbdirector += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            if (m_mdbdirector.StartsWith("|")) { m_mdbdirector = m_mdbdirector.Substring(1); }
                        }
                        if (m_mdbdirector != "") { Console.Write("."); }
                    }
                }
                if (mi.MdbProductionDate != null)
                {
                    if (m_mdbproductiondate == "")
                    {
                        foreach (KeyValuePair<int, string[]> kp in mi.MdbProductionDate)
                        {
                            m_convertedscrubstring = Convert2Scrub(kp.Value);
                            PostProcess.scrub.ElementName = "MdbProductionDate";
                            m_mdbproductiondate += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                            if (m_mdbproductiondate.StartsWith("|")) { m_mdbproductiondate = m_mdbproductiondate.Substring(1); }
                        }
                        if (m_mdbproductiondate != "") { Console.Write("."); }
                    }
                }
                // The episode id and later elements have no emptiness guard; each rule's result is
                // appended to the current value.
                if (mi.MdbEpisodeId != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbEpisodeId)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbEpisodeId";
                        m_mdbepisodeid += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbepisodeid.StartsWith("|")) { m_mdbepisodeid = m_mdbepisodeid.Substring(1); }
                    }
                    if (m_mdbepisodeid != "") { Console.Write("."); }
                }
                if (mi.MdbEpisode != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbEpisode)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbEpisode";
                        m_mdbepisode += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbepisode.StartsWith("|")) { m_mdbepisode = m_mdbepisode.Substring(1); }
                    }
                    if (m_mdbepisode != "") { Console.Write("."); }
                }
                if (mi.MdbStarRating != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbStarRating)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbStarrating";
                        m_mdbstarrating += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbstarrating.StartsWith("|")) { m_mdbstarrating = m_mdbstarrating.Substring(1); }
                    }
                    if (m_mdbstarrating != "") { Console.Write("."); }
                }
                if (mi.MdbStarRatingVotes != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbStarRatingVotes)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbStarratingVotes";
                        m_mdbstarratingvotes += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbstarratingvotes.StartsWith("|")) { m_mdbstarratingvotes = m_mdbstarratingvotes.Substring(1); }
                    }
                    if (m_mdbstarratingvotes != "") { Console.Write("."); }
                }
                if (mi.MdbCommentSummary != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbCommentSummary)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbCommentSummary";
                        m_mdbcommentsummary += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbcommentsummary.StartsWith("|")) { m_mdbcommentsummary = m_mdbcommentsummary.Substring(1); }
                    }
                    if (m_mdbcommentsummary != "") { Console.Write("."); }
                }
                if (mi.MdbReview != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbReview)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbReview";
                        m_mdbreview += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbreview.StartsWith("|")) { m_mdbreview = m_mdbreview.Substring(1); }
                        // Cleanup runs after each review rule on the text joined so far.
                        m_mdbreview = PostProcess.scrub.Cleanup(m_mdbreview,"",null);
                    }
                    if (m_mdbreview != "") { Console.Write("."); }
                }
                if (mi.MdbPlot != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbPlot)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbPlot";
                        m_mdbplot += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbplot.StartsWith("|")) { m_mdbplot = m_mdbplot.Substring(1); }
                    }
                    if (m_mdbplot != "") { Console.Write("."); }
                }
                if (mi.MdbDescription != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbDescription)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbDescription";
                        m_mdbdescription += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbdescription.StartsWith("|")) { m_mdbdescription = m_mdbdescription.Substring(1); }
                    }
                    if (m_mdbdescription != "") { Console.Write("."); }
                }
                if (mi.MdbShowIcon != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbShowIcon)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "MdbShowIcon";
                        m_mdbshowicon += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbshowicon.StartsWith("|")) { m_mdbshowicon = m_mdbshowicon.Substring(1); }
                    }
                    if (m_mdbshowicon != "") { Console.Write("."); }
                }
                // Temp values are scraped for the modify operations to work with and do not take
                // part in the found check.
                if (mi.MdbTemp_1 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_1)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_1";
                        m_mdbtemp_1 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_1.StartsWith("|")) { m_mdbtemp_1 = m_mdbtemp_1.Substring(1); }
                    }
                }
                if (mi.MdbTemp_2 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_2)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_2";
                        m_mdbtemp_2 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_2.StartsWith("|")) { m_mdbtemp_2 = m_mdbtemp_2.Substring(1); }
                    }
                }
                if (mi.MdbTemp_3 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_3)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_3";
                        m_mdbtemp_3 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_3.StartsWith("|")) { m_mdbtemp_3 = m_mdbtemp_3.Substring(1); }
                    }
                }
                if (mi.MdbTemp_4 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_4)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_4";
                        m_mdbtemp_4 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_4.StartsWith("|")) { m_mdbtemp_4 = m_mdbtemp_4.Substring(1); }
                    }
                }
                if (mi.MdbTemp_5 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_5)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_5";
                        m_mdbtemp_5 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_5.StartsWith("|")) { m_mdbtemp_5 = m_mdbtemp_5.Substring(1); }
                    }
                }
                if (mi.MdbTemp_6 != null)
                {
                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTemp_6)
                    {
                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                        PostProcess.scrub.ElementName = "mdb_temp_6";
                        m_mdbtemp_6 += "|" + PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                        if (m_mdbtemp_6.StartsWith("|")) { m_mdbtemp_6 = m_mdbtemp_6.Substring(1); }
                    }
                }
                #region operations
                var selements = (new[] { "mdb_title", "mdb_subtitle", "mdb_episode_id", "mdb_episode", "mdb_actor", "mdb_director"
                                            , "mdb_productiondate", "mdb_starrating",  "mdb_starratingvotes", "mdb_commentsummary"
                                            , "mdb_review", "mdb_plot", "mdb_description", "mdb_showicon"
                                            , "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                            , "mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                // The operations chosen by SelectedOperations run once, after all elements are
                // scraped.
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                }

                // found is true as soon as any logged element is non-empty; the temp values do not
                // count.
                if (m_mdbepisodeid != "")
                {
                    Program.utils.Log("EpisodeId = " + m_mdbepisodeid);
                    found = true;
                }
                if (m_mdbepisode != "")
                {
                    Program.utils.Log("Episode = " + m_mdbepisode);
                    found = true;
                }
                if (m_mdbtitle != "")
                {
                    Program.utils.Log("Title = " + m_mdbtitle);
                    found = true;
                }
                if (m_mdbsubtitle != "")
                {
                    Program.utils.Log("Subtitle = " + m_mdbsubtitle);
                    found = true;
                }
                if (m_mdbstarrating != "")
                {
                    Program.utils.Log("Starrating = " + m_mdbstarrating);
                    found = true;
                }
                if (m_mdbdescription != "")
                {
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbdescription.Length <= previewlength) { previewlength = m_mdbdescription.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Description = " + m_mdbdescription.Substring(0, previewlength) + add);
                    found = true;
                }
                if (m_mdbactor != "")
                {
                    var actorar = m_mdbactor.Split('|');
                    var actor1 = actorar[0];
                    Program.utils.Log("Actor = " + actor1);
                    found = true;
                }
                if (m_mdbdirector != "")
                {
                    var directorar = m_mdbdirector.Split('|');
                    var director1 = directorar[0];
                    Program.utils.Log("Director = " + director1);
                    found = true;
                }
                if (m_mdbproductiondate != "")
                {
                    Program.utils.Log("Productiondate = " + m_mdbproductiondate);
                    found = true;
                }
                if (m_mdbstarratingvotes != "")
                {
                    Program.utils.Log("Starratingvotes = " + m_mdbstarratingvotes);
                    found = true;
                }
                if (m_mdbcommentsummary != "")
                {
                    var cslist = m_mdbcommentsummary.Split('|');
                    var firstcs = cslist[0];
                    Program.utils.Log("First CommentSummary = " + firstcs);
                    found = true;
                }
                if (m_mdbreview != "")
                {
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbreview.Length <= previewlength) { previewlength = m_mdbreview.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Review = " + m_mdbreview.Substring(0, previewlength) + add);
                    found = true;
                }
                if (m_mdbplot != "")
                {
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbplot.Length <= previewlength) { previewlength = m_mdbplot.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("Plot = " + m_mdbplot.Substring(0, previewlength) + add);
                    found = true;
                }
                if (m_mdbshowicon != "")
                {
                    int previewlength = 60;
                    var add = "";
                    if (m_mdbshowicon.Length <= previewlength) { previewlength = m_mdbshowicon.Length; }
                    else { add = " ...."; }
                    Program.utils.Log("ShowIcon = " + m_mdbshowicon.Substring(0, previewlength) + add);
                    found = true;
                }
                if (!found)
                {
                    Program.utils.Log("No usefull data in MDB site!!");
                    Console.WriteLine("No usefull data in MDB site!!");
                }
                #endregion
                Console.Write("\n");
                return found;
            }

            /// <summary>
            /// Scores the must-have names against the current id's pages and returns the count, or
            /// -10 when fewer names matched than the list holds. Title compares every scraped title
            /// with every programme title. Sub-title keeps only the best-matching scraped value, or
            /// clears it.
            /// </summary>
            public int GetMusthaveCompare(MdbIni mi, XmlNode show, string type)
            {
                int result = 0;
                string[] moviemusthave = null;
                int movmust = 0;
                switch (type)
                {
                    case "movies":
                        moviemusthave = PostProcess.mdbconfig.MovieMatchMust;
                        movmust = PostProcess.mdbconfig.MovieMatchMust.Length;
                        break;
                    case "series":
                        moviemusthave = PostProcess.mdbconfig.SerieMatchMust;
                        movmust = PostProcess.mdbconfig.SerieMatchMust.Length;
                        break;
                }
                if (moviemusthave.Length > 0)
                {
                    foreach (string mustbe in moviemusthave)
                    {
                        switch (mustbe)
                        {
                            case "productiondate":
                                continue;
                            case "title":
                                if (mi.MdbTitle != null)
                                {
                                    XmlNodeList xnt = show.SelectNodes("title");
                                    var lent = new string[xnt.Count];
                                    // All programme titles are collected, so a guide with several
                                    // title elements can match on any of them.
                                    for (int t = 0; t < xnt.Count; t++)
                                    {
                                        lent[t] = xnt[t].InnerText;
                                    }
                                    var mtitle = "";
                                    int ms = 0;
                                    foreach (KeyValuePair<int, string[]> kp in mi.MdbTitle)
                                    {
                                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                                        // A page whose text is exactly this error message means
                                        // the id's page could not be fetched, so the id is logged
                                        // as invalid and the remaining title rules are skipped.
                                        if (m_actualpage == "The remote server returned an error: (404) Not Found.")
                                        {
                                            Program.utils.Log("--> " + PostProcess.mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!");
                                            break;
                                        }
                                        PostProcess.scrub.ElementName = "MdbTitle";
                                        // Each rule overwrites the title before the title modify
                                        // operations run on it; the results of successive rules
                                        // are gathered in mtitle.
                                        m_mdbtitle = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                        var selements = (new[] { "mdb_title", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                                                    ,"mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                                        if (PostProcess.mdbini.Operations.Count > 0)
                                        {
                                            PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                                        }
                                        
                                        if (m_mdbtitle != "")
                                        {
                                            if (mtitle != "")
                                            {
                                                mtitle += "|" + m_mdbtitle;
                                            }
                                            else { mtitle = m_mdbtitle; }
                                            var mat1 = m_mdbtitle.Split('|');
                                            float maxm = 0;
                                            float match;
                                            foreach (var m1 in mat1)
                                            {
                                                foreach (var l in lent)
                                                {
                                                    match = Program.utils.TitleMatch(m1, l);
                                                    if (match > maxm)
                                                    {
                                                        maxm = match;
                                                    }
                                                }
                                            }
                                            // The first rule whose titles reach StringMatch adds
                                            // one point and ends the rule loop. ms counts earlier
                                            // rules whose titles missed, so FirstTitleMatch is set
                                            // only when no earlier rule produced a missing title;
                                            // e.g. rule 0 misses and rule 1 hits, ms is 1, and the
                                            // flag is left unchanged.
                                            if (maxm >= PostProcess.mdbini.StringMatch)
                                            {
                                                result += 1;
                                                if (ms != 0) { break; }
                                                else
                                                {
                                                    PostProcess.mdbscrub.FirstTitleMatch = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                ms += 1;
                                            }
                                        }
                                    }
                                    // Gathered titles are condensed with RemoveDuplicates in
                                    // "title" mode at the StringMatch level and joined back with
                                    // '|'. When any title was scraped, m_mdbtitle is then
                                    // non-empty and GetElements does not scrape titles again.
                                    var rd = Program.utils.RemoveDuplicates(mtitle.Split('|'), "title", PostProcess.mdbini.StringMatch, false);
                                    m_mdbtitle = "";
                                    foreach (var r in rd)
                                    {
                                        if (m_mdbtitle == "") { m_mdbtitle = r; }
                                        else { m_mdbtitle = m_mdbtitle + "|" + r; }
                                    }
                                }
                                break;
                            case "sub-title":
                                if (mi.MdbSubTitle != null)
                                {
                                    XmlNodeList xns = show.SelectNodes("sub-title");
                                    var lens = new string[xns.Count];
                                    for (int t = 0; t < xns.Count; t++)
                                    {
                                        lens[t] = xns[t].InnerText;
                                    }
                                    foreach (KeyValuePair<int, string[]> kp in mi.MdbSubTitle)
                                    {
                                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                                        if (m_actualpage == "The remote server returned an error: (404) Not Found.")
                                        {
                                            Program.utils.Log("--> " + PostProcess.mdbscrub.ShowIds[MdbRun] + " not a valid ShowId!");
                                            break;
                                        }
                                        PostProcess.scrub.ElementName = "MdbSubTitle";
                                        m_mdbsubtitle = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                        var selements = (new[] { "mdb_subtitle", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                                        ,"mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                                        if (PostProcess.mdbini.Operations.Count > 0)
                                        {
                                            PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                                        }
                                        // Each sub-title rule whose best match reaches StringMatch
                                        // adds a point and keeps just that best value; a rule
                                        // below the threshold clears the sub-title.
                                        if (m_mdbsubtitle != "")
                                        {
                                            var mat1 = m_mdbsubtitle.Split('|');
                                            float maxm = 0;
                                            float match;
                                            string same = "";
                                            foreach (var m1 in mat1)
                                            {
                                                foreach (var l in lens)
                                                {
                                                    match = Program.utils.TitleMatchLev(m1, l);
                                                    if (match > maxm)
                                                    {
                                                        maxm = match;
                                                        same = m1;
                                                    }
                                                }
                                            }
                                            if (maxm >= PostProcess.mdbini.StringMatch)
                                            {
                                                result += 1;
                                                m_mdbsubtitle = same;
                                            }
                                            else
                                            {
                                                m_mdbsubtitle = "";
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    if (result < movmust)
                    {
                        result = -10;
                    }
                }
                return result;
            }

            /// <summary>
            /// Adds one point for each optional name that the current id's pages confirm. Dates
            /// must equal the programme's date after ExtractProductionDate. The first director or
            /// actor of the programme is compared by NameMatchLev with each scraped name. Non-empty
            /// scraped values stay in the fields, so GetElements does not scrape them again.
            /// </summary>
            public int GetOptionalCompare(MdbIni mi, XmlNode show, string type)
            {
                int result = 0;
                string[] movieoptional = null;
                switch (type)
                {
                    case "movies":
                        movieoptional = PostProcess.mdbconfig.MovieMatchOptional;
                        break;
                    case "series":
                        movieoptional = PostProcess.mdbconfig.SerieMatchOptional;
                        break;
                }
                foreach (string option in movieoptional)
                {
                    switch (option)
                    {
                        case "productiondate":
                            if (mi.MdbProductionDate != null)
                            {
                                XmlNode xnp;
                                if (show.SelectSingleNode("date") != null)
                                {
                                    foreach (KeyValuePair<int, string[]> kp in mi.MdbProductionDate)
                                    {
                                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                                        PostProcess.scrub.ElementName = "MdbProductionDate";
                                        m_mdbproductiondate = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                        m_mdbproductiondate = PostProcess.scrub.ExtractProductionDate(m_mdbproductiondate);
                                        var selements = (new[] { "mdb_productiondate", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                                            ,"mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                                        if (PostProcess.mdbini.Operations.Count > 0)
                                        {
                                            PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                                        }
                                        string p = "";
                                        xnp = show.SelectSingleNode("date");
                                        if (xnp != null) { p = xnp.InnerText; }
                                        // Each date rule that gives an equal date adds a point;
                                        // there is no one-year tolerance.
                                        if (p == m_mdbproductiondate)
                                        {
                                            result += 1;
                                        }
                                    }
                                }
                            }
                            break;
                        case "director":
                            if (mi.MdbDirector != null)
                            {
                                XmlNode xncrd;
                                if (show.SelectSingleNode("credits//director") != null)
                                {
                                    foreach (KeyValuePair<int, string[]> kp in mi.MdbDirector)
                                    {
                                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                                        PostProcess.scrub.ElementName = "MdbDirector";
                                        m_mdbdirector = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                        var selements = (new[] { "mdb_director", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                                            ,"mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                                        if (PostProcess.mdbini.Operations.Count > 0)
                                        {
                                            PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                                        }
                                        // Only the first director listed for the programme is
                                        // compared.
                                        string cred = "";
                                        xncrd = show.SelectSingleNode("credits//director");
                                        if (xncrd != null)
                                        {
                                            cred=Program.utils.RemoveNoNameComponents(xncrd.InnerText);
                                        }
                                        var names = m_mdbdirector.Split('|');
                                        float maxm = 0;
                                        float match;
                                        foreach (var m1 in names)
                                        {
                                            match = Program.utils.NameMatchLev(m1, cred);
                                            if (match > maxm)
                                            {
                                                maxm = match;
                                            }
                                        }
                                        if (maxm >= PostProcess.mdbini.StringMatch)
                                        {
                                            result += 1;
                                            // The first rule that matches ends the loop, so
                                            // directors add at most one point; actors below follow
                                            // the same rule.
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case "actor":
                            if (mi.MdbActor != null)
                            {
                                XmlNode xnra;
                                if (show.SelectSingleNode("credits//actor") != null)
                                {
                                    foreach (KeyValuePair<int, string[]> kp in mi.MdbActor)
                                    {
                                        m_convertedscrubstring = Convert2Scrub(kp.Value);
                                        PostProcess.scrub.ElementName = "MdbActor";
                                        m_mdbactor = PostProcess.scrub.GetElements(m_actualpage, m_convertedscrubstring, true);
                                        var selements = (new[] { "mdb_actor", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                                                    ,"mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                                        if (PostProcess.mdbini.Operations.Count > 0)
                                        {
                                            PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                                        }
                                        string actr = "";
                                        xnra = show.SelectSingleNode("credits//actor");
                                        if (xnra != null)
                                        {
                                            actr = Program.utils.RemoveNoNameComponents(xnra.InnerText);
                                        }

                                        var names = m_mdbactor.Split('|');
                                        float maxm = 0;
                                        float match;
                                        foreach (var m1 in names)
                                        {
                                            match = Program.utils.NameMatchLev(m1, actr);
                                            if (match > maxm)
                                            {
                                                maxm = match;
                                            }
                                        }
                                        if (maxm >= PostProcess.mdbini.StringMatch)
                                        {
                                            result += 1;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Builds the p1 to p6 URLs from the site ini. Each template goes through
            /// Convert2Scrub, so "show_id" becomes ShowIds[MdbRun], and the parts that do not
            /// contain "url" are joined. The URL modify operations then run. Clearing first means a
            /// new id never inherits the previous id's URLs.
            /// </summary>
            public void GetMdbUrls(MdbIni mi)
            {
                m_urlp1 = "";
                m_urlp2 = "";
                m_urlp3 = "";
                m_urlp4 = "";
                m_urlp5 = "";
                m_urlp6 = "";
                if (mi.UrlMdbP1 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP1);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp1 += m1; }
                    }
                }
                if (mi.UrlMdbP2 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP2);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp2 += m1; }
                    }
                }
                if (mi.UrlMdbP3 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP3);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp3 += m1; }
                    }
                }
                if (mi.UrlMdbP4 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP4);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp4 += m1; }
                    }
                }
                if (mi.UrlMdbP5 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP5);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp5 += m1; }
                    }
                }
                if (mi.UrlMdbP6 != null)
                {
                    m_convertedscrubstring = Convert2Scrub(mi.UrlMdbP6);
                    foreach (var m1 in m_convertedscrubstring)
                    {
                        if (!m1.Contains("url")) { m_urlp6 += m1; }
                    }
                }
                var selements = (new[] { "url_mdb_p1", "url_mdb_p2", "url_mdb_p3", "url_mdb_p4"
                                    , "url_mdb_p5", "url_mdb_p6", "mdb_temp_1"
                                    , "mdb_temp_2", "mdb_temp_3","mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                }
            }

            /// <summary>
            /// Picks the modify operations that belong to the given elements. An operation is kept
            /// when the text before its first '.' equals one of the names, or when it starts with
            /// "loop". Kept lines are renumbered from 0 in their original order; for {"show_id"},
            /// operations starting "mdb_title.", "show_id." and "loop" give {0: the show_id one, 1:
            /// the loop one}.
            /// </summary>
            public Dictionary<int, string> SelectedOperations(string[] elements)
            {
                int io = 0;
                string part;
                Dictionary<int, string> oper = new Dictionary<int, string>();
                foreach (var o in PostProcess.mdbini.Operations)
                {
                    part = o.Value.Split('.')[0];
                    foreach (var s in elements)
                    {
                        if (part == s || part.StartsWith("loop"))
                        {
                            oper.Add(io, o.Value);
                            io++;
                            break;
                        }
                    }
                }
                return oper;
            }


            /// <summary>
            /// Scrapes the candidate ids with every show_id rule, runs the show_id modify
            /// operations, removes duplicates in "equal" mode, and joins the non-empty ids with '|'
            /// into ShowId; a scrape of "11|11|22" whose repeat is dropped gives ShowId "11|22".
            /// Each rule reads the page its page name selects, such as "primary" for the search
            /// page held in PrimaryPage.
            /// </summary>
            public void GetShowID(MdbIni mi)
            {
                m_showid = "";
                m_convertedscrubdict = Convert2DictScrub(mi.MdbShowId);
                PostProcess.scrub.ElementName = "Show_Id";
                m_showid = PostProcess.scrub.GetMultiElement(m_actualpage, m_convertedscrubdict);
                var selements = (new[] { "show_id", "mdb_temp_1", "mdb_temp_2", "mdb_temp_3"
                                    , "mdb_temp_4", "mdb_temp_5", "mdb_temp_6"});
                if (PostProcess.mdbini.Operations.Count > 0)
                {
                    PostProcess.scrub.ScrubOperations(SelectedOperations(selements), "mdb", false, false);
                }
                m_showids = Program.utils.RemoveDuplicates(m_showid.Split('|'), "equal", 100, false);
                m_showid = "";
                foreach (var s in m_showids)
                {
                    if (s != "")
                    {
                        if (m_showid == "") { m_showid = s; }
                        else { m_showid = m_showid + "|" + s; }
                    }
                }
            }
            /// <summary>
            /// Converts every rule of a dictionary under the same keys; the page choice of the last
            /// rule is what remains in ActualPage.
            /// </summary>
            public Dictionary<int, string[]> Convert2DictScrub(Dictionary<int, string[]> sd)
            {
                Dictionary<int, string[]> dsd = new Dictionary<int, string[]>();
                foreach (KeyValuePair<int, string[]> kp in sd)
                {
                    dsd[kp.Key] = Convert2Scrub(kp.Value);
                }
                return dsd;
            }

            /// <summary>
            /// Turns one rule from the ini into the form Scrub expects. The second entry names the
            /// page the rule reads: "primary" selects the search page, and "p1" to "p6" select
            /// detail pages, which are fetched on first use with the first site's engine and then
            /// cached. That entry is removed and every other entry passes through Expand, so {a,
            /// "p1", b, c} becomes {a, b, c} with p1 as the current page. A null rule gives null.
            /// </summary>
            public string[] Convert2Scrub(string[] ss)
            {
                string[] s = null;
                if (ss != null)
                {
                    // The result is one entry shorter than the rule, because index 1 is used up as
                    // the page name.
                    s = new string[ss.Length - 1];
                    int j = 0;
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (i == 1)
                        {
                            switch (ss[i])
                            {
                                case "primary":
                                    m_actualpage = m_primarypage;
                                    break;
                                case "p1":
                                    // Fetched only while the cached page is empty; Refresh empties
                                    // it when the next id is tried.
                                    if (m_mdbp1 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp1 = PostProcess.grab.FetchHtmlPage(new[] {PostProcess.mdbscrub.UrlP1}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp1 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP1, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    // Pipes are masked on every use; a page that is already masked
                                    // does not change.
                                    m_mdbp1 = m_mdbp1.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp1;
                                    break;
                                case "p2":
                                    if (m_mdbp2 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp2 = PostProcess.grab.FetchHtmlPage(new[] {PostProcess.mdbscrub.UrlP2}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp2 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP2, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    m_mdbp2 = m_mdbp2.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp2;
                                    break;
                                case "p3":
                                    if (m_mdbp3 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp3 = PostProcess.grab.FetchHtmlPage(new[]
                                            {PostProcess.mdbscrub.UrlP3}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp3 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP3, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    m_mdbp3 = m_mdbp3.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp3;
                                    break;
                                case "p4":
                                    if (m_mdbp4 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp4 = PostProcess.grab.FetchHtmlPage(new[] {PostProcess.mdbscrub.UrlP4}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp4 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP4, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    m_mdbp4 = m_mdbp4.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp4;
                                    break;
                                case "p5":
                                    if (m_mdbp5 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp5 = PostProcess.grab.FetchHtmlPage(new[] {PostProcess.mdbscrub.UrlP5}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp5 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP5, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    m_mdbp5 = m_mdbp5.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp5;
                                    break;
                                case "p6":
                                    if (m_mdbp6 == "")
                                    {
                                        if (PostProcess.mdbini.GrabEngine != "wget")
                                        {
                                            m_mdbp6 = PostProcess.grab.FetchHtmlPage(new[] {PostProcess.mdbscrub.UrlP6}, "mdb", PostProcess.siteini, ".", Program.config,
                                                Program.utils);
                                        }
                                        else
                                        {
                                            m_mdbp6 = (PostProcess.grab.FetchHtmlPageWithWget(PostProcess.mdbscrub.UrlP6, false, PostProcess.siteini, ".", Program.config,"nobat"));
                                        }
                                    }
                                    m_mdbp6 = m_mdbp6.Replace("|", "!?!?!");
                                    m_actualpage = m_mdbp6;
                                    break;
                            }
                        }
                        else
                        {
                            s[j] = Expand(ss[i]);
                            j++;
                        }
                    }
                }
                return s;
            }

            /// <summary>
            /// Only "show_id" is expanded, to the id at MdbRun; every other entry is returned as it
            /// is.
            /// </summary>
            private string Expand(string part)
            {
                string str = part;
                switch (part)
                {
                    case "show_id":
                        str = ShowIds[m_mdbrun];
                        break;
                }
                return str;
            }
        }

        /// <summary>
        /// Output templates for the programme update, one dictionary per XMLTV element, plus the
        /// target file name. Each template element in the settings becomes a string array. The
        /// value of a chosen attribute (lang, system, type or none) comes first, followed by the
        /// template split into literal text, quoted names and braced groups.
        /// </summary>
        public class RexConfig
        {
            string m_xmltvfile = "";
            Dictionary<int, string[]> m_xtitle;
            Dictionary<int, string[]> m_xsubtitle;
            Dictionary<int, string[]> m_xdescription;
            Dictionary<int, string[]> m_xcredits;
            Dictionary<int, string[]> m_xdirector;
            Dictionary<int, string[]> m_xactor;
            Dictionary<int, string[]> m_xpresenter;
            Dictionary<int, string[]> m_xwriter;
            Dictionary<int, string[]> m_xproducer;
            Dictionary<int, string[]> m_xcomposer;
            Dictionary<int, string[]> m_xcommentator;
            Dictionary<int, string[]> m_xrating;
            Dictionary<int, string[]> m_xcategory;
            Dictionary<int, string[]> m_xproductiondate;
            Dictionary<int, string[]> m_xstarrating;
            Dictionary<int, string[]> m_xepisode;
            Dictionary<int, string[]> m_xreview;
            Dictionary<int, string[]> m_xaspect;
            Dictionary<int, string[]> m_xquality;

            public string XmltvFile { get { return m_xmltvfile; } }
            public Dictionary<int, string[]> xTitle { get { return m_xtitle; } }
            public Dictionary<int, string[]> xSubTitle { get { return m_xsubtitle; } }
            public Dictionary<int, string[]> xDescription { get { return m_xdescription; } }
            public Dictionary<int, string[]> xCredits { get { return m_xcredits; } }
            public Dictionary<int, string[]> xDirector { get { return m_xdirector; } }
            public Dictionary<int, string[]> xActor { get { return m_xactor; } }
            public Dictionary<int, string[]> xPresenter { get { return m_xpresenter; } }
            public Dictionary<int, string[]> xWriter { get { return m_xwriter; } }
            public Dictionary<int, string[]> xProducer { get { return m_xproducer; } }
            public Dictionary<int, string[]> xComposer { get { return m_xcomposer; } }
            public Dictionary<int, string[]> xCommentator { get { return m_xcommentator; } }
            public Dictionary<int, string[]> xRating { get { return m_xrating; } }
            public Dictionary<int, string[]> xCategory { get { return m_xcategory; } }
            public Dictionary<int, string[]> xProductionDate { get { return m_xproductiondate; } }
            public Dictionary<int, string[]> xStarRating { get { return m_xstarrating; } }
            public Dictionary<int, string[]> xEpisode { get { return m_xepisode; } }
            public Dictionary<int, string[]> xReview { get { return m_xreview; } }
            public Dictionary<int, string[]> xQuality { get { return m_xquality; } }
            public Dictionary<int, string[]> xAspect { get { return m_xaspect; } }
            private XmlNode Settings;

            XmlDocument xrexconfig = new XmlDocument();
            bool pass = true;
            Utils utils = Program.utils;

            /// <summary>
            /// Builds the templates from a settings node that is already loaded, which is how
            /// MdbConfig uses the templates inside its own settings.
            /// </summary>
            public RexConfig(XmlNode Settings)
            {
                m_xmltvfile = XmltvFileName(Settings);
                XmlNodeList tryNodes = Settings.SelectNodes("title");
                m_xtitle = ElementContent(tryNodes, "lang");
                tryNodes = Settings.SelectNodes("sub-title");
                m_xsubtitle = ElementContent(tryNodes, "lang");
                tryNodes = Settings.SelectNodes("desc");
                m_xdescription = ElementContent(tryNodes, "lang");
                tryNodes = Settings.SelectNodes("credits");
                m_xcredits = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("director");
                m_xdirector = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("actor");
                m_xactor = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("presenter");
                m_xpresenter = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("writer");
                m_xwriter = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("producer");
                m_xproducer = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("composer");
                m_xcomposer = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("commentator");
                m_xcommentator = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("rating");
                m_xrating = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("category");
                m_xcategory = ElementContent(tryNodes, "lang");
                tryNodes = Settings.SelectNodes("date");
                m_xproductiondate = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("star-rating");
                m_xstarrating = ElementContent(tryNodes, "system");
                tryNodes = Settings.SelectNodes("episode-num");
                m_xepisode = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("review");
                m_xreview = ElementContent(tryNodes, "type");
                // XMLTV names are used for most settings, but video quality and aspect are read
                // from elements named videoquality and videoaspect.
                tryNodes = Settings.SelectNodes("videoquality");
                m_xquality = ElementContent(tryNodes, "");
                tryNodes = Settings.SelectNodes("videoaspect");
                m_xaspect = ElementContent(tryNodes, "");
            }

            /// <summary>
            /// Loads rex.config.xml and builds the same templates when the file has a settings
            /// element. When the file is missing, the error is logged only if the process list asks
            /// for REX to run.
            /// </summary>
            public RexConfig(string Path)
            {
                if (!Program.runninggrab){Console.WriteLine("\n\n---------------- Starting REX postprocess -------------------\n");}
                if (File.Exists(Path))
                {
                    xrexconfig.XmlResolver = null;
                    try { xrexconfig.Load(Path); }
                    catch (Exception ex)
                    {
                        pass = false;
                        utils.Log("Corrupt REX config file - " + Path);
                        utils.Log("\n" + ex.Message);
                        Console.WriteLine("\nCorrupt REX config file - " + Path + "\n");
                    }
                    Settings = xrexconfig.SelectSingleNode("//settings");
                    if (Settings == null)
                    {
                        pass = false;
                        utils.Log("\nREX config file - " + Path + " - doesn't contain the REX settings");
                        utils.Log("Check file content!");
                        utils.Log("Cannot run REX postprocessor");
                        Console.WriteLine("\nREX config file - " + Path + "\n - doesn't contain the REX settings\n");
                        Console.WriteLine("Cannot run REX postprocessor");
                    }
                }
                else
                {
                    bool runrex=false;
                    string yn;
                    foreach (var pp in Program.config.PostProcess)
                    {
                        // Takes the text between "run=" and "|grab" after removing spaces:
                        // "rex|run=yes|grab" gives "yes", which counts as on because it starts
                        // with "y". Every entry is split this way, so each one is expected to
                        // contain "run=".
                        yn = pp.Replace(" ", "").Split(new string[] { "run=", "|grab" }, StringSplitOptions.None)[1];
                        if (pp.StartsWith("rex"))
                        {
                            if(yn.StartsWith("y") || yn == "true" || yn == "on")
                            {
                                runrex = true;
                            }
                        }
                    }
                    pass = false;
                    if (runrex)
                    {
                        utils.Log("\nREX config file - " + Path + " - doesn't exist");
                        utils.Log("Check filename and location!");
                        utils.Log("Cannot run REX postprocessor");
                        Console.WriteLine("\nREX config file - " + Path + " - doesn't exist\n");
                        Console.WriteLine("Cannot run REX postprocessor");
                    }
                }
                if (pass)
                {
                    m_xmltvfile = XmltvFileName(Settings);
                    XmlNodeList tryNodes = Settings.SelectNodes("title");
                    m_xtitle = ElementContent(tryNodes, "lang");
                    tryNodes = Settings.SelectNodes("sub-title");
                    m_xsubtitle = ElementContent(tryNodes, "lang");
                    tryNodes = Settings.SelectNodes("desc");
                    m_xdescription = ElementContent(tryNodes, "lang");
                    tryNodes = Settings.SelectNodes("credits");
                    m_xcredits = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("director");
                    m_xdirector = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("actor");
                    m_xactor = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("presenter");
                    m_xpresenter = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("writer");
                    m_xwriter = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("producer");
                    m_xproducer = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("composer");
                    m_xcomposer = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("commentator");
                    m_xcommentator = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("rating");
                    m_xrating = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("category");
                    m_xcategory = ElementContent(tryNodes, "lang");
                    tryNodes = Settings.SelectNodes("date");
                    m_xproductiondate = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("star-rating");
                    m_xstarrating = ElementContent(tryNodes, "system");
                    tryNodes = Settings.SelectNodes("episode-num");
                    m_xepisode = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("review");
                    m_xreview = ElementContent(tryNodes, "type");
                    tryNodes = Settings.SelectNodes("videoquality");
                    m_xquality = ElementContent(tryNodes, "");
                    tryNodes = Settings.SelectNodes("videoaspect");
                    m_xaspect = ElementContent(tryNodes, "");
                }
            }

            /// <summary>
            /// Resolves the output file. A rooted filename is used as it is, and a relative one is
            /// placed under the config path. With no filename element, or when it equals the input
            /// guide, the input's file name is used inside the mdb subfolder, with a warning in the
            /// second case.
            /// </summary>
            private string XmltvFileName(XmlNode Settings)
            {
                string fname = "";
                XmlNode xnfn = Settings.SelectSingleNode("filename");
                if (xnfn != null)
                {
                    fname = Path.IsPathRooted(xnfn.InnerText) ? xnfn.InnerText : Program.config.ConfigIniLogPath + xnfn.InnerText;
                }
                if (xnfn == null || fname == Program.config.XmltvFile)
                {
                    string soname;
                    if (fname == Program.config.XmltvFile)
                    {
                        Program.utils.Log("!! Warning : Target xmltv file must be different from   " + Program.config.XmltvFile + " !!");
                        Program.utils.Log("             Path of the Target xmltvfile changed to    "
                            + Program.config.ConfigIniLogPath + "mdb" + Path.DirectorySeparatorChar);
                        Program.utils.Log("             Change the <filename> in mdb.config.xml");
                        Console.WriteLine("\n!! Warning :");
                        Console.WriteLine("xmltv filename " + Program.config.XmltvFile + " not allowed!!");
                        Console.WriteLine("See logfile for details!");
                    }
                    // The substring starts at the last separator and keeps it, so appending it to
                    // the config path plus "mdb" gives a file with the input's name in the mdb
                    // folder.
                    soname = Program.config.XmltvFile.Substring(Program.config.XmltvFile.LastIndexOf(Path.DirectorySeparatorChar.ToString()));
                    fname = Program.config.ConfigIniLogPath + "mdb" + soname;
                }
                return fname;
            }

            /// <summary>
            /// Parses template elements into arrays. The escapes \n, \t, \r and \b become control
            /// characters. Braces become "{lcurl" and "rcurl}", so splitting on braces leaves
            /// markers that turn back into the braces: a{b}c splits into a, lcurlbrcurl and c,
            /// which become a, {b} and c. The attribute value, or a single space, is prefixed with
            /// a quote so it becomes the first piece.
            /// </summary>
            private Dictionary<int, string[]> ElementContent(System.Xml.XmlNodeList tryNodes, string argumenttype)
            {
                Dictionary<int, string[]> xd = new Dictionary<int, string[]>();
                if (tryNodes.Count != 0)
                {
                    int i = 0;
                    string template;
                    string argum;
                    int ind1;
                    bool single;
                    string[] newStr;
                    foreach (XmlNode xn in tryNodes)
                    {
                        template = xn.InnerText.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\b", "\b");
                        template = template.Replace("\\'", "sreal").Replace("\\{", "lreal").Replace("\\}", "rreal");
                        template = template.Replace("{", "{lcurl").Replace("}", "rcurl}");
                        // An empty template becomes a space, so the split still yields a second
                        // piece, which is then set back to "".
                        if (template == "") { template = " "; }
                        argum = " ";
                        if (xn.Attributes[argumenttype] != null) { argum = xn.Attributes[argumenttype].Value; }
                        ind1 = 0;
                        single = true;
                        // Quote marks get "?!?" inserted beside them so quoted names keep their
                        // quotes after the split. For x 'abc' y with no attribute, the markers
                        // give x '?!?abc?!?' y. The prefix adds a space and a quote, the split
                        // gives " ", "x ", "?!?abc?!?" and " y", and the clean-up yields "", "x ",
                        // "'abc'" and " y".
                        while (ind1 != -1)
                        {
                            ind1 = template.IndexOf("\'", ind1);
                            if (ind1 != -1)
                            {

                                    // For an opening quote the marker goes after it and the search
                                    // resumes past the marker; for a closing quote the marker goes
                                    // before it and the search resumes after the quote.
                                    if (single == true)
                                    {
                                        single = false;
                                        template = template.Insert(ind1 + 1, "?!?");
                                        ind1 += 3;

                                    }
                                    else
                                    {
                                        single = true;
                                        template = template.Insert(ind1, "?!?");
                                        ind1 += 4;
                                    }

                            }
                        }
                        template = argum + "'" + template;

                        newStr = template.Split(new char[] { '\'', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                        // A space in the first two pieces means that no attribute or an empty
                        // template was given; both are turned into empty strings.
                        if (newStr[0] == " ") { newStr[0] = ""; }
                        if (newStr[1] == " ") { newStr[1] = ""; }

                        ind1 = 0;
                        foreach (string piece in newStr)
                        {
                            newStr[ind1] = piece.Replace("?!?", "\'")
                                               .Replace("lcurl", "{")
                                               .Replace("rcurl", "}");
                            ind1++;
                        }
                        // Keys count up from 0 in the order the template elements appear in the
                        // settings.
                        xd.Add(i, newStr);
                        i += 1;
                    }
                }
                return xd;
            }
        }

        /// <summary>
        /// Reads mdb.config.xml: the sites to query, the local cache file and its update mode,
        /// excluded channels, the selection rules for movies and series, the match rules,
        /// star-rating settings, and the output templates, which it hands to PostProcess.mdbrex.
        /// The fields hold the defaults used when an attribute is absent or not a number.
        /// </summary>
        public class MdbConfig
        {
            string m_xmltvfile = "";
            string m_ldbfile = "";
            /// <summary>
            /// Cache update mode: "i" unless the ldbfilename element gives another value, and ""
            /// when there is no ldbfilename element, which stops additions to the cache.
            /// </summary>
            string m_ldbupdate = "i";
            string[] m_mdbsite;
            Dictionary<int, string> m_excludedchannels;
            bool m_movies2select;
            /// <summary>
            /// In minutes; a programme has to run at least this long to be a movie candidate.
            /// </summary>
            int m_movieselectduration = 60;
            int m_movieselectminimum = 2;
            string[] m_movieselectcontains;
            string[] m_movieselectmusthave;
            string[] m_movieselectoptional;
            string[] m_movieunselect;
            string[] m_movieselectaddif;
            bool m_series2select;
            int m_serieselectduration = 30;
            int m_serieselectminimum = 2;
            string[] m_serieselectcontains;
            string[] m_serieselectmusthave;
            string[] m_serieselectoptional;
            string[] m_serieunselect;
            string[] m_serieselectaddif;
            /// <summary>
            /// Match defaults: a minimum score of 2, with title as the only must-match field and no
            /// optional fields.
            /// </summary>
            int m_moviematchminimum = 2;
            string[] m_moviematchmust = new string[] { "title" };
            string[] m_moviematchoptional = new string[0];
            int m_seriematchminimum = 2;
            string[] m_seriematchmust = new string[] { "title" };
            string[] m_seriematchoptional = new string[0];
            /// <summary>
            /// Star-rating settings read from mdb-starrating, defaulting to multiply 1, subtract 0
            /// and max 10.
            /// </summary>
            float m_starratingmultiply=1;
            float m_starratingsubtract=0;
            float m_starratingmax=10;

            public float StarRatingMultiply { get { return m_starratingmultiply; } }
            public float StarRatingSubtract { get { return m_starratingsubtract; } }
            public float StarRatingMax { get { return m_starratingmax; } }
            public string[] MdbSite { get { return m_mdbsite; } }
            public string XmltvFile { get { return m_xmltvfile; } }
            public string LdbFile { get { return m_ldbfile; } }
            public string LdbUpdate { get { return m_ldbupdate; } }
            public Dictionary<int, string> ExcludedChannels { get { return m_excludedchannels; } }
            public bool Movies2Select { get { return m_movies2select; } }
            public int MovieSelectDuration { get { return m_movieselectduration; } }
            public int MovieSelectMinimum { get { return m_movieselectminimum; } }
            public string[] MovieSelectContains { get { return m_movieselectcontains; } }
            public string[] MovieSelectMustHave { get { return m_movieselectmusthave; } }
            public string[] MovieSelectOptional { get { return m_movieselectoptional; } }
            public string[] MovieUnselect { get { return m_movieunselect; } }
            public string[] MovieSelectAddIf { get { return m_movieselectaddif; } }
            public bool Series2Select { get { return m_series2select; } }
            public int SerieSelectDuration { get { return m_serieselectduration; } }
            public int SerieSelectMinimum { get { return m_serieselectminimum; } }
            public string[] SerieSelectContains { get { return m_serieselectcontains; } }
            public string[] SerieSelectMustHave { get { return m_serieselectmusthave; } }
            public string[] SerieSelectOptional { get { return m_serieselectoptional; } }
            public string[] SerieUnselect { get { return m_serieunselect; } }
            public string[] SerieSelectAddIf { get { return m_serieselectaddif; } }
            public int MovieMatchMinimum { get { return m_moviematchminimum; } }
            public string[] MovieMatchMust { get { return m_moviematchmust; } }
            public string[] MovieMatchOptional { get { return m_moviematchoptional; } }
            public int SerieMatchMinimum { get { return m_seriematchminimum; } }
            public string[] SerieMatchMust { get { return m_seriematchmust; } }
            public string[] SerieMatchOptional { get { return m_seriematchoptional; } }
            private System.Xml.XmlNode Settings;
            XmlDocument xmdbconfig = new XmlDocument();
            bool pass = true;
            Utils utils = Program.utils;

            /// <summary>
            /// Loads the file. When it is missing, the error is logged only if the process list
            /// asks for MDB to run, and no settings are read. With a settings element present, each
            /// part is read from it in turn.
            /// </summary>
            public MdbConfig(string Path)
            {
                if (!Program.runninggrab) { Console.WriteLine("\n\n---------------- Starting MDB postprocess -------------------\n"); }
                if (File.Exists(Path))
                {
                    xmdbconfig.XmlResolver = null;
                    try { xmdbconfig.Load(Path); }
                    catch (Exception ex)
                    {
                        pass = false;
                        utils.Log("\nCorrupt MDB config file - " + Path);
                        utils.Log("\n" + ex.Message);
                        Console.WriteLine("\nCorrupt MDB config file - " + Path + "\n");
                    }
                    Settings = xmdbconfig.SelectSingleNode("//settings");
                    if (Settings == null)
                    {
                        pass = false;
                        utils.Log("\nMDB config file - " + Path + " - doesn't contain the MDB settings");
                        utils.Log("Check file content!");
                        utils.Log("Cannot run MDB postprocessor");
                        Console.WriteLine("\nMDB config file - " + Path + "\n - doesn't contain the MDB settings\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                else
                {
                    bool runmdb = false;
                    string yn;
                    foreach (var pp in Program.config.PostProcess)
                    {
                        // Same "run=" parsing as in RexConfig; a value starting with "y", or equal
                        // to "true" or "on", counts as running.
                        yn = pp.Replace(" ", "").Split(new string[] { "run=", "|grab" }, StringSplitOptions.None)[1];
                        if (pp.StartsWith("mdb"))
                        {
                            if (yn.StartsWith("y") || yn == "true" || yn == "on")
                            {
                                runmdb = true;
                            }
                        }
                    }
                    pass = false;
                    if (runmdb) {
                        pass = false;
                        utils.Log("\nMDB config file - " + Path + " - doesn't exist");
                        utils.Log("Check filename and location!");
                        utils.Log("Cannot run MDB postprocessor");
                        Console.WriteLine("\nMDB config file - " + Path + " - doesn't exist\n");
                        Console.WriteLine("Cannot run MDB postprocessor");
                    }
                }
                if (pass)
                {
                    // The settings element of the MDB config also carries the output templates, so
                    // a RexConfig is built from it and stored statically for the update step.
                    PostProcess.mdbrex = new RexConfig(Settings);
                    string contains = "";
                    string[] splitpoints = { "," };
                    var Site = Settings.SelectSingleNode("site");
                    if (Site != null)
                    {
                        // Spaces are removed and the list is split on ',', so "a, b" gives {"a",
                        // "b"}; the first entry becomes the primary site.
                        m_mdbsite = Site.InnerText.Replace(" ", "").Split(',');
                    }
                    var Ldbfilename = Settings.SelectSingleNode("ldbfilename");
                    if (Ldbfilename != null)
                    {
                        // A rooted path is used as it is, and a relative one is taken under the
                        // config path.
                        m_ldbfile = System.IO.Path.IsPathRooted(Ldbfilename.InnerText) ? Ldbfilename.InnerText : Program.config.ConfigIniLogPath + Ldbfilename.InnerText;
                        var upda = Ldbfilename.Attributes["update"];
                        if (upda != null)
                        { m_ldbupdate = upda.InnerText; }
                    }
                    else
                    {
                        m_ldbupdate = "";
                    }
                    var chan = Settings.SelectNodes("channel");
                    m_excludedchannels = new Dictionary<int, string>();
                    if (chan.Count != 0)
                    {
                        int j = 0;
                        for (int i = 0; i < chan.Count; i++)
                        {
                            // Channels whose update attribute is empty are excluded, with keys
                            // consecutive from 0. Each channel element needs update and xmltv_id
                            // attributes.
                            string upd = chan[i].Attributes["update"].Value.ToLower();
                            if (upd == "")
                            {
                                m_excludedchannels.Add(j, chan[i].Attributes["xmltv_id"].Value);
                                j += 1;
                            }
                        }
                    }
                    // j1 receives the TryParse results, so a non-numeric attribute keeps the
                    // default.
                    int j1;
                    var movieselect = Settings.SelectSingleNode("selectmovie");
                    if (movieselect != null)
                    {
                        // The mere presence of selectmovie switches movie selection on.
                        m_movies2select = true;
                        var movsel = movieselect.Attributes["duration"];
                        if (movsel != null && int.TryParse(movsel.Value, out j1))
                        { m_movieselectduration = j1; }
                        // The attribute is read under the name as spelled here, "minumum".
                        movsel = movieselect.Attributes["minumum"];
                        if (movsel != null && int.TryParse(movsel.Value, out j1))
                        { m_movieselectminimum = j1; }
                        // Lower-cased to match the lower-cased text that Select compares against.
                        movsel = movieselect.Attributes["contains"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.ToLower();
                            m_movieselectcontains = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                        movsel = movieselect.Attributes["unselect"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.ToLower();
                            m_movieunselect = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                        // Names are normalised by element(), and without the attribute only title
                        // is required.
                        movsel = movieselect.Attributes["musthave"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.Replace(" ", "");
                            m_movieselectmusthave = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_movieselectmusthave.Length; i++)
                            {
                                m_movieselectmusthave[i] = element(m_movieselectmusthave[i]);
                            }
                        }
                        else
                        { m_movieselectmusthave = new string[] { "title" }; }
                        movsel = movieselect.Attributes["optional"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.Replace(" ", "");
                            m_movieselectoptional = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_movieselectoptional.Length; i++)
                            {
                                m_movieselectoptional[i] = element(m_movieselectoptional[i]);
                            }
                        }
                        movsel = movieselect.Attributes["addif"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.Replace(" ", "");
                            m_movieselectaddif = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_movieselectaddif.Length; i++)
                            {
                                m_movieselectaddif[i] = element(m_movieselectaddif[i]);
                            }
                        }
                    }
                    var serieselect = Settings.SelectSingleNode("selectserie");
                    if (serieselect != null)
                    {
                        // Series selection works like movie selection, with its own defaults of 30
                        // minutes and a minimum of 2.
                        m_series2select = true;
                        var serisel = serieselect.Attributes["duration"];
                        if (serisel != null && int.TryParse(serisel.Value, out j1))
                        { m_serieselectduration = j1;}
                        serisel = serieselect.Attributes["minumum"];
                        if (serisel != null && int.TryParse(serisel.Value, out j1))
                        { m_serieselectminimum = j1; }
                        serisel = serieselect.Attributes["contains"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.ToLower();
                            m_serieselectcontains = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                        serisel = serieselect.Attributes["unselect"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.ToLower();
                            m_serieunselect = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                        serisel = serieselect.Attributes["musthave"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.Replace(" ", "");
                            m_serieselectmusthave = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_serieselectmusthave.Length; i++)
                            {
                                m_serieselectmusthave[i] = element(m_serieselectmusthave[i]);
                            }
                        }
                        else
                        { m_serieselectmusthave = new string[] { "title" }; }
                        serisel = serieselect.Attributes["optional"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.Replace(" ", "");
                            m_serieselectoptional = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_serieselectoptional.Length; i++)
                            {
                                m_serieselectoptional[i] = element(m_serieselectoptional[i]);
                            }
                        }
                        serisel = serieselect.Attributes["addif"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.Replace(" ", "");
                            m_serieselectaddif = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i < m_serieselectaddif.Length; i++)
                            {
                                m_serieselectaddif[i] = element(m_serieselectaddif[i]);
                            }
                        }
                    }
                    var moviematch = Settings.SelectSingleNode("matchmovie");
                    if (moviematch != null)
                    {
                        var movsel = moviematch.Attributes["minimum"];
                        if (movsel != null && int.TryParse(movsel.Value, out j1))
                        { m_moviematchminimum = j1; }
                        // Must-match names are normalised by element(), and default to title when
                        // the attribute is missing.
                        movsel = moviematch.Attributes["mustmatch"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.Replace(" ", "");
                            m_moviematchmust = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        for(int i=0; i < m_moviematchmust.Length; i++)
                            {
                                m_moviematchmust[i] = element(m_moviematchmust[i]);
                            }
                        }
                        else
                        { m_moviematchmust = new string[] { "title" }; }
                        // The optional match names are kept as written, which is how the compare
                        // methods look for "productiondate", "actor" and "director".
                        movsel = moviematch.Attributes["optional"];
                        if (movsel != null)
                        {
                            contains = movsel.Value.Replace(" ", "");
                            m_moviematchoptional = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                    var seriematch = Settings.SelectSingleNode("matchserie");
                    if (seriematch != null)
                    {
                        var serisel = seriematch.Attributes["minimum"];
                        if (serisel != null && int.TryParse(serisel.Value, out j1))
                        { m_seriematchminimum = j1; }
                        serisel = seriematch.Attributes["mustmatch"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.Replace(" ", "");
                            m_seriematchmust = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        for(int i=0; i < m_seriematchmust.Length; i++)
                            {
                                m_seriematchmust[i] = element(m_seriematchmust[i]);
                            }
                        }
                        else
                        { m_seriematchmust = new string[] { "title" }; }
                        serisel = seriematch.Attributes["optional"];
                        if (serisel != null)
                        {
                            contains = serisel.Value.Replace(" ", "");
                            m_seriematchoptional = contains.Split(splitpoints, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                    var starfix = Settings.SelectSingleNode("mdb-starrating");
                    if (starfix != null)
                    {
                        float fl;
                        var starrat = starfix.Attributes["subtract"];
                        if (starrat != null)
                        {
                            contains = starrat.Value.Replace(" ", "");
                            // Values are parsed with decimal points allowed, in the program's
                            // inside culture; an unparsable value keeps its default.
                            if (float.TryParse(contains, System.Globalization.NumberStyles.AllowDecimalPoint,
                                                            Program.CultureInside, out fl))
                            { m_starratingsubtract = fl; }
                        }
                        starrat = starfix.Attributes["multiply"];
                        if (starrat != null)
                        {
                            contains = starrat.Value.Replace(" ", "");
                            if (float.TryParse(contains, System.Globalization.NumberStyles.AllowDecimalPoint,
                                                            Program.CultureInside, out fl))
                            { m_starratingmultiply = fl; }
                        }
                        starrat = starfix.Attributes["max"];
                        if (starrat != null)
                        {
                            contains = starrat.Value.Replace(" ", "");
                            if (float.TryParse(contains, System.Globalization.NumberStyles.AllowDecimalPoint,
                                                            Program.CultureInside, out fl))
                            { m_starratingmax = fl; }
                        }
                    }
                }
            }

            /// <summary>
            /// Maps a configured name to the XMLTV element name. Anything containing "subtitle"
            /// except "subtitles" becomes "sub-title", anything with "date" becomes "date", and
            /// anything with "episode" becomes "episode-num". Later checks win, and other names
            /// pass through with their case kept; "ProductionDate" gives "date".
            /// </summary>
            public string element(string candidate)
            {
                string output = candidate;
                candidate=candidate.ToLower();
                if(candidate.Contains("subtitle") && candidate!="subtitles")
                {
                    output = "sub-title";
                }
                if (candidate.Contains("date"))
                {
                    output="date";
                }
                if (candidate.Contains("episode"))
                {
                    output = "episode-num";
                }
                return output;
            }

        }

        /// <summary>
        /// Parsed site ini: site settings, the search URL template, the show-id rules, detail URL
        /// templates p1 to p6, scrape rules per element, and the ordered list of modify and loop
        /// operations. Scrape rules are kept per element in dictionaries keyed 0, 1, 2 in file
        /// order, and each rule is the '|'-separated text inside its braces.
        /// </summary>
        public class MdbIni
        {
            string m_siteurl;
            CultureInfo m_cultureinfo;
            Encoding m_encoder;
            /// <summary>
            /// Threshold, from matchfactor, that each similarity score in the matching code has to
            /// reach.
            /// </summary>
            int m_stringmatch;
            string m_grabengine;
            string[] m_urlprimarysearch;
            Dictionary<int, string[]> m_mdbshowid;
            string[] m_urlmdbp1;
            string[] m_urlmdbp2;
            string[] m_urlmdbp3;
            string[] m_urlmdbp4;
            string[] m_urlmdbp5;
            string[] m_urlmdbp6;
            Dictionary<int, string[]> m_mdbtitle;
            Dictionary<int, string[]> m_mdbsubtitle;
            Dictionary<int, string[]> m_mdbepisodeid;
            Dictionary<int, string[]> m_mdbepisode;
            Dictionary<int, string[]> m_mdbproductiondate;
            Dictionary<int, string[]> m_mdbactor;
            Dictionary<int, string[]> m_mdbdirector;
            Dictionary<int, string[]> m_mdbstarrating;
            Dictionary<int, string[]> m_mdbstarratingvotes;
            Dictionary<int, string[]> m_mdbcommentsummary;
            Dictionary<int, string[]> m_mdbreview;
            Dictionary<int, string[]> m_mdbplot;
            Dictionary<int, string[]> m_mdbdescription;
            Dictionary<int, string[]> m_mdbshowicon;
            Dictionary<int, string[]> m_mdbvariableelement;
            Dictionary<int, string[]> m_mdbtemp_1;
            Dictionary<int, string[]> m_mdbtemp_2;
            Dictionary<int, string[]> m_mdbtemp_3;
            Dictionary<int, string[]> m_mdbtemp_4;
            Dictionary<int, string[]> m_mdbtemp_5;
            Dictionary<int, string[]> m_mdbtemp_6;
            /// <summary>
            /// Modify and loop lines, keyed by their position among such lines in the file;
            /// ScrubOperations runs the subsets that SelectedOperations picks.
            /// </summary>
            Dictionary<int, string> m_operations = new Dictionary<int, string>();
            Utils utils = Program.utils;

            public string SiteUrl { get { return m_siteurl; } }
            public CultureInfo CultureInfo { get { return m_cultureinfo; } }
            public Encoding Encoder { get { return m_encoder; } }
            public int StringMatch { get { return m_stringmatch; } }
            public string GrabEngine { get { return m_grabengine; } }
            public string[] UrlPrimarySearch { get { return m_urlprimarysearch; } }
            public Dictionary<int, string[]> MdbShowId { get { return m_mdbshowid; } }
            public string[] UrlMdbP1 { get { return m_urlmdbp1; } }
            public string[] UrlMdbP2 { get { return m_urlmdbp2; } }
            public string[] UrlMdbP3 { get { return m_urlmdbp3; } }
            public string[] UrlMdbP4 { get { return m_urlmdbp4; } }
            public string[] UrlMdbP5 { get { return m_urlmdbp5; } }
            public string[] UrlMdbP6 { get { return m_urlmdbp6; } }
            public Dictionary<int, string[]> MdbTitle { get { return m_mdbtitle; } }
            public Dictionary<int, string[]> MdbSubTitle { get { return m_mdbsubtitle; } }
            public Dictionary<int, string[]> MdbEpisodeId { get { return m_mdbepisodeid; } }
            public Dictionary<int, string[]> MdbEpisode { get { return m_mdbepisode; } }
            public Dictionary<int, string[]> MdbProductionDate { get { return m_mdbproductiondate; } }
            public Dictionary<int, string[]> MdbActor { get { return m_mdbactor; } }
            public Dictionary<int, string[]> MdbDirector { get { return m_mdbdirector; } }
            public Dictionary<int, string[]> MdbStarRating { get { return m_mdbstarrating; } }
            public Dictionary<int, string[]> MdbStarRatingVotes { get { return m_mdbstarratingvotes; } }
            public Dictionary<int, string[]> MdbCommentSummary { get { return m_mdbcommentsummary; } }
            public Dictionary<int, string[]> MdbReview { get { return m_mdbreview; } }
            public Dictionary<int, string[]> MdbPlot { get { return m_mdbplot; } }
            public Dictionary<int, string[]> MdbDescription { get { return m_mdbdescription; } }
            public Dictionary<int, string[]> MdbShowIcon { get { return m_mdbshowicon; } }
            public Dictionary<int, string[]> MdbVariable_Element { get { return m_mdbvariableelement; } }
            public Dictionary<int, string[]> MdbTemp_1 { get { return m_mdbtemp_1; } }
            public Dictionary<int, string[]> MdbTemp_2 { get { return m_mdbtemp_2; } }
            public Dictionary<int, string[]> MdbTemp_3 { get { return m_mdbtemp_3; } }
            public Dictionary<int, string[]> MdbTemp_4 { get { return m_mdbtemp_4; } }
            public Dictionary<int, string[]> MdbTemp_5 { get { return m_mdbtemp_5; } }
            public Dictionary<int, string[]> MdbTemp_6 { get { return m_mdbtemp_6; } }
            public Dictionary<int, string> Operations { get { return m_operations; } }

            /// <summary>
            /// Each line is cut at its last '}', lines starting with '*' are skipped, escaped pipes
            /// are masked, and the text after the first '{' is split on '|'. For example,
            /// mdb_title.scrub {a|p1|b|c} yields {a, p1, b, c}, added as the next title rule;
            /// Convert2Scrub later reads "p1" as its page name. A missing file is logged, and every
            /// rule stays null.
            /// </summary>
            public MdbIni(string Path)
            {
                if (File.Exists(Path))
                {

                    string initext = System.IO.File.ReadAllText(Path);

                    string txtvar;
                    var loops = false;
                    StringReader inireader = new StringReader(initext);
                    while ((txtvar = inireader.ReadLine()) != null)
                    {
                        int iend = txtvar.LastIndexOf("}");
                        if (iend != -1) { txtvar = txtvar.Substring(0, iend); }
                        if (!txtvar.StartsWith("*"))
                        {
                            txtvar = txtvar.Replace("\\|", "!??!");
                            // With no '{' in the line, IndexOf gives -1, so the whole line is
                            // taken.
                            string suburl = txtvar.Substring(txtvar.IndexOf("{") + 1);
                            string[] suburls = suburl.Split('|');
                            // Lines with no content after the brace are ignored.
                            if (suburls.Length > 1 || suburl != "")
                            {
                                // Each key=value pair is read on its own; a bad pair is logged and
                                // the other pairs still apply.
                                if (txtvar.StartsWith("site"))
                                {
                                    foreach (string urls in suburls)
                                    {
                                        try
                                        {
                                            if (urls.ToLower().Contains("url=")) { m_siteurl = urls.Split('=')[1]; }
                                            if (urls.ToLower().Contains("cultureinfo=")) { m_cultureinfo = new CultureInfo(urls.Split('=')[1]); }
                                            if (urls.ToLower().Contains("charset=")) { m_encoder = Encoding.GetEncoding(urls.Split('=')[1]); }
                                            if (urls.ToLower().Contains("matchfactor=")) { m_stringmatch = int.Parse(urls.Split('=')[1]); }
                                            if (urls.ToLower().Contains("grabengine=")) { m_grabengine = urls.Split('=')[1]; }
                                        }
                                        catch (Exception ex)
                                        {
                                            utils.Log("the line " + txtvar + "} contains errors");
                                            utils.Log(ex.Message);
                                        }
                                    }
                                }
                                // A plain line sets the template, and a .modify line joins the
                                // operations list in file order.
                                if (txtvar.StartsWith("url_primarysearch"))
                                {
                                    if (!txtvar.StartsWith("url_primarysearch.modify")) { m_urlprimarysearch = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p1"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p1.modify")) { m_urlmdbp1 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p2"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p2.modify")) { m_urlmdbp2 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p3"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p3.modify")) { m_urlmdbp3 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p4"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p4.modify")) { m_urlmdbp4 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p5"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p5.modify")) { m_urlmdbp5 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                if (txtvar.StartsWith("url_mdb_p6"))
                                {
                                    if (!txtvar.StartsWith("url_mdb_p6.modify")) { m_urlmdbp6 = suburls; }
                                    else { m_operations[m_operations.Count] = txtvar; }
                                }
                                // Any number of show_id.scrub lines are kept, and GetShowID runs
                                // them all.
                                if (txtvar.StartsWith("show_id"))
                                {
                                    if (txtvar.StartsWith("show_id.scrub"))
                                    {
                                        if (m_mdbshowid == null) { m_mdbshowid = new Dictionary<int, string[]>(); m_mdbshowid[0] = suburls; }
                                        else { m_mdbshowid[m_mdbshowid.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("show_id.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_title"))
                                {
                                    if (txtvar.StartsWith("mdb_title.scrub"))
                                    {
                                        if (m_mdbtitle == null) { m_mdbtitle = new Dictionary<int, string[]>(); m_mdbtitle[0] = suburls; }
                                        else { m_mdbtitle[m_mdbtitle.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_title.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_subtitle"))
                                {
                                    if (txtvar.StartsWith("mdb_subtitle.scrub"))
                                    {
                                        if (m_mdbsubtitle == null) { m_mdbsubtitle = new Dictionary<int, string[]>(); m_mdbsubtitle[0] = suburls; }
                                        else { m_mdbsubtitle[m_mdbsubtitle.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_subtitle.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_episode_id"))
                                {
                                    if (txtvar.StartsWith("mdb_episode_id.scrub"))
                                    {
                                        if (m_mdbepisodeid == null) { m_mdbepisodeid = new Dictionary<int, string[]>(); m_mdbepisodeid[0] = suburls; }
                                        else { m_mdbepisodeid[m_mdbepisodeid.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_episode_id.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                // The extra test keeps mdb_episode_id lines out of the episode
                                // rules.
                                if (txtvar.StartsWith("mdb_episode") & !txtvar.StartsWith("mdb_episode_id"))
                                {
                                    if (txtvar.StartsWith("mdb_episode.scrub"))
                                    {
                                        if (m_mdbepisode == null) { m_mdbepisode = new Dictionary<int, string[]>(); m_mdbepisode[0] = suburls; }
                                        else { m_mdbepisode[m_mdbepisode.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_episode.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_productiondate"))
                                {
                                    if (txtvar.StartsWith("mdb_productiondate.scrub"))
                                    {
                                        if (m_mdbproductiondate == null) { m_mdbproductiondate = new Dictionary<int, string[]>(); m_mdbproductiondate[0] = suburls; }
                                        else { m_mdbproductiondate[m_mdbproductiondate.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_productiondate.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                // In the same way, vote lines are kept out of the star-rating
                                // rules.
                                if (txtvar.StartsWith("mdb_starrating") && !txtvar.Contains("votes"))
                                {
                                    if (txtvar.StartsWith("mdb_starrating.scrub"))
                                    {
                                        if (m_mdbstarrating == null) { m_mdbstarrating = new Dictionary<int, string[]>(); m_mdbstarrating[0] = suburls; }
                                        else { m_mdbstarrating[m_mdbstarrating.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_starrating.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_starratingvotes"))
                                {
                                    if (txtvar.StartsWith("mdb_starratingvotes.scrub"))
                                    {
                                        if (m_mdbstarratingvotes == null) { m_mdbstarratingvotes = new Dictionary<int, string[]>(); m_mdbstarratingvotes[0] = suburls; }
                                        else { m_mdbstarratingvotes[m_mdbstarratingvotes.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_starratingvotes.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_actor"))
                                {
                                    if (txtvar.StartsWith("mdb_actor.scrub"))
                                    {
                                        if (m_mdbactor == null) { m_mdbactor = new Dictionary<int, string[]>(); m_mdbactor[0] = suburls; }
                                        else { m_mdbactor[m_mdbactor.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_actor.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_director"))
                                {
                                    if (txtvar.StartsWith("mdb_director.scrub"))
                                    {
                                        if (m_mdbdirector == null) { m_mdbdirector = new Dictionary<int, string[]>(); m_mdbdirector[0] = suburls; }
                                        else { m_mdbdirector[m_mdbdirector.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_director.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_commentsummary"))
                                {
                                    if (txtvar.StartsWith("mdb_commentsummary.scrub"))
                                    {
                                        if (m_mdbcommentsummary == null) { m_mdbcommentsummary = new Dictionary<int, string[]>(); m_mdbcommentsummary[0] = suburls; }
                                        else { m_mdbcommentsummary[m_mdbcommentsummary.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_commentsummary.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_review"))
                                {
                                    if (txtvar.StartsWith("mdb_review.scrub"))
                                    {
                                        if (m_mdbreview == null) { m_mdbreview = new Dictionary<int, string[]>(); m_mdbreview[0] = suburls; }
                                        else { m_mdbreview[m_mdbreview.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_review.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_plot"))
                                {
                                    if (txtvar.StartsWith("mdb_plot.scrub"))
                                    {
                                        if (m_mdbplot == null) { m_mdbplot = new Dictionary<int, string[]>(); m_mdbplot[0] = suburls; }
                                        else { m_mdbplot[m_mdbplot.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_plot.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_description"))
                                {
                                    if (txtvar.StartsWith("mdb_description.scrub"))
                                    {
                                        if (m_mdbdescription == null) { m_mdbdescription = new Dictionary<int, string[]>(); m_mdbdescription[0] = suburls; }
                                        else { m_mdbdescription[m_mdbdescription.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_description.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_showicon"))
                                {
                                    if (txtvar.StartsWith("mdb_showicon.scrub"))
                                    {
                                        if (m_mdbshowicon == null) { m_mdbshowicon = new Dictionary<int, string[]>(); m_mdbshowicon[0] = suburls; }
                                        else { m_mdbshowicon[m_mdbshowicon.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_showicon.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_variable_element"))
                                {
                                    if (txtvar.StartsWith("mdb_variable_element.scrub"))
                                    {
                                        if (m_mdbvariableelement == null) { m_mdbvariableelement = new Dictionary<int, string[]>(); m_mdbvariableelement[0] = suburls; }
                                        else { m_mdbvariableelement[m_mdbvariableelement.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_variable_element.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_1"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_1.scrub"))
                                    {
                                        if (m_mdbtemp_1 == null) { m_mdbtemp_1 = new Dictionary<int, string[]>(); m_mdbtemp_1[0] = suburls; }
                                        else { m_mdbtemp_1[m_mdbtemp_1.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_1.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_2"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_2.scrub"))
                                    {
                                        if (m_mdbtemp_2 == null) { m_mdbtemp_2 = new Dictionary<int, string[]>(); m_mdbtemp_2[0] = suburls; }
                                        else { m_mdbtemp_2[m_mdbtemp_2.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_2.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_3"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_3.scrub"))
                                    {
                                        if (m_mdbtemp_3 == null) { m_mdbtemp_3 = new Dictionary<int, string[]>(); m_mdbtemp_3[0] = suburls; }
                                        else { m_mdbtemp_3[m_mdbtemp_3.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_3.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_4"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_4.scrub"))
                                    {
                                        if (m_mdbtemp_4 == null) { m_mdbtemp_4 = new Dictionary<int, string[]>(); m_mdbtemp_4[0] = suburls; }
                                        else { m_mdbtemp_4[m_mdbtemp_4.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_4.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_5"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_5.scrub"))
                                    {
                                        if (m_mdbtemp_5 == null) { m_mdbtemp_5 = new Dictionary<int, string[]>(); m_mdbtemp_5[0] = suburls; }
                                        else { m_mdbtemp_5[m_mdbtemp_5.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_5.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                if (txtvar.StartsWith("mdb_temp_6"))
                                {
                                    if (txtvar.StartsWith("mdb_temp_6.scrub"))
                                    {
                                        if (m_mdbtemp_6 == null) { m_mdbtemp_6 = new Dictionary<int, string[]>(); m_mdbtemp_6[0] = suburls; }
                                        else { m_mdbtemp_6[m_mdbtemp_6.Count] = suburls; }
                                    }
                                    if (txtvar.StartsWith("mdb_temp_6.modify"))
                                    {
                                        m_operations[m_operations.Count] = txtvar;
                                    }
                                }
                                // Loop lines join the operations in order, and a loop line ending
                                // in "|end" makes the loop ends get computed after reading.
                                if (txtvar.StartsWith("loop"))
                                {
                                    m_operations[m_operations.Count] = txtvar;
                                    if (txtvar.EndsWith("|end")) { loops = true; }
                                }
                                if (txtvar.StartsWith("end_loop"))
                                {
                                    m_operations[m_operations.Count] = txtvar;
                                }




                            }
                        }
                    }
                    // Loop ends are computed first, and then all operations are converted into the
                    // form Scrub uses before being stored back.
                    if (loops) { PostProcess.siteini.CalcLoopEnd(m_operations,Path, utils);}
                    m_operations = PostProcess.siteini.ConvertIniCommands(m_operations,utils);
                }
                else
                {
                    utils.Log("\nMDB ini file - " + Path + " - doesn't exist");
                    utils.Log("Check filename and location!");
                    utils.Log("Cannot run MDB postprocessor");
                    Console.WriteLine("\nMDB ini file - " + Path + " - doesn't exist\n");
                    Console.WriteLine("Cannot run MDB postprocessor");
                }
            }


        }


    }
}
