using System;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// The counters of one channel's update, started from its stored listing.
    /// </summary>
    class UpdatedChannel
    {
        public string Name = "";
        public string Logo;
        public int Shows = 0;
        public int Changed = 0;
        public int Gaps = 0;
        public int Added2Begin = 0;
        public int Added2End = 0;
        public int UnChanged = 0;
        public int Crap = 0;
        public DateTime dtEarliestFrom = DateTime.MinValue;
        public DateTime dtLatestTo = DateTime.MinValue;

        public UpdatedChannel(XmlDocument xChannel, Utils u)
        {
            Name = xChannel.DocumentElement.Attributes["id"].Value;
            XmlNodeList shows = xChannel.SelectNodes("/channel/programme");
            Shows = shows.Count;
            foreach (XmlNode show in shows)
            {
                // Stored times are compared with the site times of the new shows, so the offset
                // is left out.
                DateTime start = u.ConvertToTime(show.Attributes["start"].Value, true);
                DateTime stop = u.ConvertToTime(show.Attributes["stop"].Value, true);
                if (dtEarliestFrom == DateTime.MinValue || start < dtEarliestFrom) { dtEarliestFrom = start; }
                if (stop > dtLatestTo) { dtLatestTo = stop; }
            }
        }

        public UpdatedChannel(XmlDocument xChannel, Utils u, Scrub scrubber) : this(xChannel, u)
        {
            if (scrubber.UrlChannelLogo != "") { Logo = scrubber.UrlChannelLogo; }
        }
    }
}
