/*
 * Loads the folder's XML config into public fields, each keeping its default when its element is
 * absent, and gathers every channel element into the Channels table, one string column per
 * attribute. Any load or parse failure ends reading, sets Pass to false and keeps the exception,
 * so fields after the failing one keep their defaults and callers must check Pass first. A
 * non-empty global update value overrides each row's own update attribute, both in counting
 * Chans2Update here and when rows are turned into channels. Summary holds two run counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// Reads the settings of LorveTro++.config.xml in the configuration folder:
    /// filename, mode, logging, user-agent, proxy, retry (with time-out, channel-delay,
    /// index-delay and show-delay), skip, timespan, oneshowonly, update, postprocess and the
    /// channel elements.
    /// </summary>
    class Config
    {
        /// <summary>
        /// False once the file cannot be loaded, has no settings element or a value fails to parse;
        /// Exception holds the cause only when one was thrown, so a missing settings element leaves
        /// it null.
        /// </summary>
        public bool Pass = true;
        public Exception Exception;
        /// <summary>
        /// The folder is joined to file names by plain concatenation, so it must end with a path
        /// separator.
        /// </summary>
        public string ConfigIniLogPath = "";
        public string XmltvFile = "";
        public bool Logging = true;
        public string Mode = "";
        public string Update = "";
        public int Days = 0;
        public DataTable Channels = new DataTable("channels");
        /// <summary>
        /// Counts the rows whose effective update mode (the global Update, else the row's own) is
        /// neither empty nor "none".
        /// </summary>
        public int Chans2Update = 0;
        public bool OneShowOnly = false;
        public DateTime TimeOneShowOnly = DateTime.Today;
        public int ChanDelay = 0;
        public int IndexDelay = 0;
        public int ShowDelay = 0;
        public int Retry = 4;
        public int TimeOut = 10;
        public string Proxy;
        public string User;
        public string Password;
        public string UserAgent = "LorveTro";
        public bool NoSkip = false;
        public TimeSpan HourSkip = TimeSpan.FromHours(12);
        public TimeSpan MinuteSkip = TimeSpan.FromMinutes(0);
        public Dictionary<string, SiteIni> Sites = new Dictionary<string, SiteIni>();
        /// <summary>
        /// Holds one null entry until at least one postprocess element is found.
        /// </summary>
        public string[] PostProcess = new string[1];
        public string NameVersionAuthor = "";

        /// <summary>
        /// One instance per Config, so successive RandomWord calls draw from one sequence instead
        /// of reseeding.
        /// </summary>
        private Random random = new Random();

        public Config()
        {
        }

        public Config(string folder, string nameVersion, string author, DateTime jobStart)
        {
            ConfigIniLogPath = folder;
            NameVersionAuthor = nameVersion + " -- " + author;
            XmltvFile = folder + "guide.xml";
            // Every column is a string, and its name is also the attribute name read from each
            // channel element below.
            foreach (string column in new string[] { "site", "site_id", "xmltv_id", "display_name", "site_channel", "update", "same_as", "offset", "period", "include", "exclude" })
            { Channels.Columns.Add(column, typeof(string)); }

            string path = folder + "LorveTro++.config.xml";
            XmlDocument xconfig = new XmlDocument();
            // With no resolver, external resources such as a referenced DTD are not fetched while
            // loading.
            xconfig.XmlResolver = null;
            XmlNode settings = null;
            try
            {
                xconfig.Load(path);
                settings = xconfig.SelectSingleNode("//settings");
                // A document without settings fails without an exception.
                if (settings == null) { Pass = false; }
            }
            catch (Exception ex)
            {
                Pass = false;
                Exception = ex;
            }
            // On failure Channels keeps its columns but has no rows.
            if (!Pass) { return; }

            try
            {
                string value = Text(settings, "filename");
                // A relative name is resolved against the folder, e.g. "out/tv.xml" becomes folder
                // + "out/tv.xml"; a rooted path is kept as is.
                if (value != "") { XmltvFile = Path.IsPathRooted(value) ? value : folder + value; }
                Mode = Text(settings, "mode");
                // Any value other than "off", in any letter case, and an absent element leave
                // logging on.
                Logging = Text(settings, "logging").ToLower() != "off";
                value = Text(settings, "user-agent");
                if (value != "") { UserAgent = value; }

                XmlNode node = settings.SelectSingleNode("proxy");
                // A proxy element holding only whitespace is ignored, and its user and password
                // are then not read.
                if (node != null && node.InnerText.Trim() != "")
                {
                    Proxy = node.InnerText.Trim();
                    if (node.Attributes["user"] != null) { User = node.Attributes["user"].Value; }
                    if (node.Attributes["password"] != null) { Password = node.Attributes["password"].Value; }
                }

                node = settings.SelectSingleNode("retry");
                if (node != null)
                {
                    // TryParse writes 0 into Retry when the text is not a number; each delay
                    // attribute keeps its previous value when missing or not an integer.
                    int.TryParse(node.InnerText, out Retry);
                    TimeOut = Attribute(node, "time-out", TimeOut);
                    ChanDelay = Attribute(node, "channel-delay", ChanDelay);
                    IndexDelay = Attribute(node, "index-delay", IndexDelay);
                    ShowDelay = Attribute(node, "show-delay", ShowDelay);
                }

                // skip is either "noskip" or "hours,minutes": shows longer than the hours or not
                // longer than the minutes are skipped.
                value = Text(settings, "skip");
                if (value == "noskip") { NoSkip = true; }
                else if (value.Contains(","))
                {
                    // For example "6,3" gives 6 hours and 3 minutes; a part that is not an integer
                    // throws and fails the config, and a value that is neither "noskip" nor
                    // contains a comma keeps the defaults.
                    HourSkip = TimeSpan.FromHours(int.Parse(value.Split(',')[0]));
                    MinuteSkip = TimeSpan.FromMinutes(int.Parse(value.Split(',')[1]));
                }

                value = Text(settings, "timespan");
                // int.Parse throws on a non-number, which ends reading with Pass false.
                if (value != "") { Days = int.Parse(value); }

                value = Text(settings, "oneshowonly");
                if (value != "")
                {
                    OneShowOnly = true;
                    // The value is a time of day such as "20:15", added to today's date; text
                    // TimeSpan cannot parse ends reading.
                    TimeOneShowOnly = DateTime.Today.Add(TimeSpan.Parse(value));
                }

                Update = Text(settings, "update");

                XmlNodeList postprocesses = settings.SelectNodes("postprocess");
                if (postprocesses.Count > 0)
                {
                    PostProcess = new string[postprocesses.Count];
                    for (int i = 0; i < postprocesses.Count; i++) { PostProcess[i] = postprocesses[i].InnerText.Trim(); }
                }

                foreach (XmlNode channel in settings.SelectNodes("channel"))
                {
                    DataRow row = Channels.NewRow();
                    foreach (DataColumn column in Channels.Columns)
                    {
                        // Missing attributes become "" so no cell holds DBNull, and present values
                        // are trimmed.
                        row[column] = channel.Attributes[column.ColumnName] != null ? channel.Attributes[column.ColumnName].Value.Trim() : "";
                    }
                    // The element text overrides any display_name attribute.
                    row["display_name"] = channel.InnerText.Trim();
                    if (row["offset"].ToString() == "") { row["offset"] = "0"; }
                    Channels.Rows.Add(row);

                    string update = Update != "" ? Update : row["update"].ToString();
                    if (update != "" && update != "none") { Chans2Update++; }
                }
            }
            catch (Exception ex)
            {
                Pass = false;
                Exception = ex;
            }
        }

        /// <summary>
        /// Returns the trimmed text of the first child element named name, or "" when there is
        /// none.
        /// </summary>
        private static string Text(XmlNode settings, string name)
        {
            XmlNode node = settings.SelectSingleNode(name);
            return node == null ? "" : node.InnerText.Trim();
        }

        /// <summary>
        /// Returns defaultvalue both when the attribute is absent and when its value is not an
        /// integer.
        /// </summary>
        private static int Attribute(XmlNode node, string name, int defaultvalue)
        {
            int result;
            if (node.Attributes[name] != null && int.TryParse(node.Attributes[name].Value, out result)) { return result; }
            return defaultvalue;
        }

        /// <summary>
        /// A word of random lowercase letters, min to max characters long.
        /// </summary>
        public string RandomWord(int min, int max)
        {
            StringBuilder word = new StringBuilder();
            // Next excludes its upper bound, hence max + 1: min 3 and max 5 give lengths 3, 4 or
            // 5.
            int length = random.Next(min, max + 1);
            // Next(26) gives 0 to 25, so each character falls between 'a' and 'z'.
            for (int i = 0; i < length; i++) { word.Append((char)('a' + random.Next(26))); }
            return word.ToString();
        }
    }

    class Summary
    {
        public int NbrOfUpdates = 0;
        public int NbrOfNewShows = 0;
    }
}
