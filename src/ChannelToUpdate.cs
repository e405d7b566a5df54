using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// One configured channel (a row of Config.Channels) with its site ini, its stored listing
    /// and the values the grab run keeps per channel.
    /// </summary>
    class ChannelToUpdate
    {
        public SiteIni ScrubStrings = new SiteIni();
        public XmlDocument xChannel;
        public string Site = "";
        public string Site_Id = "";
        public string Xmltv_Id = "";
        public string DisplayName = "";
        public string SiteChannel = "";
        public string UpdateMode = "none";
        public string AsChannel = "";
        public string Offset = "0";
        public string Period = "";
        public string[] Includes;
        public string[] Excludes;
        // More than one configured row feeds the same xmltv_id; every row after the first must
        // start from what the earlier rows wrote.
        public bool CombiChannel = false;
        public bool NeedsRefUpdate = false;

        public int Pages;
        public string[] UrlIndex;
        public string[] UrlDate;
        public DateTime ActualUrlDate = DateTime.Today;
        public DateTime ShowDate = DateTime.Today;
        public DateTime LocalDate = DateTime.Today;
        public int Day = 0;
        public bool Allowed = true;
        public string timeoffsetswitched = "";
        public bool forwardlookingdstswitched = false;

        public ChannelToUpdate()
        {
        }

        public ChannelToUpdate(Config config, Dictionary<string, XmlDocument> xchannels, int row)
        {
            DataRow channel = config.Channels.Rows[row];
            Site = channel["site"].ToString();
            Site_Id = channel["site_id"].ToString();
            Xmltv_Id = channel["xmltv_id"].ToString();
            DisplayName = channel["display_name"].ToString();
            SiteChannel = channel["site_channel"].ToString();
            AsChannel = channel["same_as"].ToString();
            Offset = channel["offset"].ToString();
            Period = channel["period"].ToString();
            UpdateMode = config.Update != "" ? config.Update : channel["update"].ToString();
            if (UpdateMode == "") { UpdateMode = "none"; }
            if (channel["include"].ToString() != "") { Includes = channel["include"].ToString().Split(','); }
            if (channel["exclude"].ToString() != "") { Excludes = channel["exclude"].ToString().Split(','); }

            for (int r = 0; r < config.Channels.Rows.Count; r++)
            {
                if (r != row && config.Channels.Rows[r]["xmltv_id"].ToString() == Xmltv_Id)
                {
                    CombiChannel = true;
                    if (r < row) { NeedsRefUpdate = true; }
                }
            }

            xChannel = xchannels[Xmltv_Id];

            if (Site != "" && UpdateMode != "none")
            {
                ScrubStrings = new SiteIni(config.ConfigIniLogPath + Site + ".ini", new Utils(config, false));
                if (!config.Sites.ContainsKey(Site)) { config.Sites[Site] = ScrubStrings; }
                LocalDate = DateTime.UtcNow.Add(-ScrubStrings.Offset).Date;
                ShowDate = LocalDate;
            }
        }

        /// <summary>
        /// The placeholder channel of the MDB pass: its ScrubStrings carry the culture, encoding
        /// and match factor of the movie-database site.
        /// </summary>
        public ChannelToUpdate(PostProcess.MdbIni mdbini)
        {
            ScrubStrings.CultureInfo = mdbini.CultureInfo;
            ScrubStrings.Encoder = new Encoding[] { mdbini.Encoder, mdbini.Encoder, mdbini.Encoder };
            ScrubStrings.TitleMatch = mdbini.StringMatch;
        }
    }
}
