/*
 * Builds the guide that is written out. The constructor writes one channel element per distinct
 * xmltv_id, taking the display name from that id's first row and the icon from the previous guide,
 * then copies over the previous guide's programmes of those channels. Later calls add programmes
 * built from a Show, remove or retime programmes matched by channel, start and stop, replace a
 * channel's icon and save files. The config given to the constructor supplies the output paths, so
 * an object from the parameterless constructor must not call Write or WriteChannelListFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// The guide being written: the configured channels and their programmes in XMLTV form.
    /// </summary>
    class XmlTarget
    {
        public XmlDocument XTarget = new XmlDocument();
        private Config config;

        public XmlTarget()
        {
        }

        public XmlTarget(XmlDocument source, Config config)
        {
            this.config = config;
            XmlElement tv = XTarget.CreateElement("tv");
            tv.SetAttribute("generator-info-name", config.NameVersionAuthor);
            XTarget.AppendChild(tv);

            List<string> ids = new List<string>();
            foreach (System.Data.DataRow row in config.Channels.Rows)
            {
                string xmltv_id = row["xmltv_id"].ToString();
                // A later row with the same id adds no channel element, so the first row's display
                // name is used.
                if (ids.Contains(xmltv_id)) { continue; }
                ids.Add(xmltv_id);
                XmlElement channel = XTarget.CreateElement("channel");
                channel.SetAttribute("id", xmltv_id);
                Add(channel, "display-name", row["display_name"].ToString(), null, null);
                XmlNode oldchannel = source.SelectSingleNode("/tv/channel[@id = \"" + xmltv_id + "\"]");
                // Only the old icon is carried over; the display name always comes from the
                // config.
                if (oldchannel != null && oldchannel["icon"] != null) { channel.AppendChild(XTarget.ImportNode(oldchannel["icon"], true)); }
                tv.AppendChild(channel);
            }
            // Programmes of channels no longer configured are dropped; the rest keep their source
            // order after all channel elements.
            foreach (XmlNode programme in source.SelectNodes("/tv/programme"))
            {
                if (ids.Contains(programme.Attributes["channel"].Value)) { Insert(programme); }
            }
        }

        /// <summary>
        /// A null text leaves the element empty; the attribute is set only for a non-empty value,
        /// so an empty language writes no lang attribute.
        /// </summary>
        private XmlElement Add(XmlElement parent, string name, string text, string attribute, string value)
        {
            XmlElement element = XTarget.CreateElement(name);
            if (text != null) { element.InnerText = text; }
            if (attribute != null && value != null && value != "") { element.SetAttribute(attribute, value); }
            parent.AppendChild(element);
            return element;
        }

        private void AddAll(XmlElement parent, string name, Dictionary<int, string> values)
        {
            foreach (string value in values.Values)
            {
                if (value != "") { Add(parent, name, value, null, null); }
            }
        }

        /// <summary>
        /// Adds a programme built from show, its elements in the order of the XMLTV DTD.
        /// </summary>
        public void Insert(Show show)
        {
            XmlElement p = XTarget.CreateElement("programme");
            p.SetAttribute("start", show.Start);
            p.SetAttribute("stop", show.Stop);
            p.SetAttribute("channel", show.Channel);
            // The title is written even when empty, unlike the optional elements below.
            Add(p, "title", show.Title, "lang", show.Lang);
            if (show.TitleOriginal != "") { Add(p, "title", show.TitleOriginal, "lang", show.TitleLanguage); }
            if (show.SubTitle != "") { Add(p, "sub-title", show.SubTitle, "lang", show.Lang); }
            if (show.Description != "") { Add(p, "desc", show.Description, "lang", show.Lang); }
            // Credits are built detached and attached only when they have at least one child, so
            // no empty credits element is written.
            XmlElement credits = XTarget.CreateElement("credits");
            AddAll(credits, "director", show.Directors);
            AddAll(credits, "actor", show.Actors);
            AddAll(credits, "writer", show.Writers);
            AddAll(credits, "producer", show.Producers);
            AddAll(credits, "composer", show.Composers);
            AddAll(credits, "presenter", show.Presenters);
            AddAll(credits, "commentator", show.Commentators);
            if (credits.HasChildNodes) { p.AppendChild(credits); }
            if (show.ProductionDate != "") { Add(p, "date", show.ProductionDate, null, null); }
            foreach (string category in show.Category.Values)
            {
                if (category != "") { Add(p, "category", category, "lang", show.Lang); }
            }
            if (show.ShowIcon != "") { Add(p, "icon", null, "src", show.ShowIcon); }
            if (show.EpisodeNum != "") { Add(p, "episode-num", show.EpisodeNum, "system", show.EpisodeNumSystem); }
            if (show.VideoAspect != "" || show.VideoQuality != "")
            {
                XmlElement video = Add(p, "video", null, null, null);
                if (show.VideoAspect != "") { Add(video, "aspect", show.VideoAspect, null, null); }
                if (show.VideoQuality != "") { Add(video, "quality", show.VideoQuality, null, null); }
            }
            // These three are written when their field is not null, whatever the field holds.
            if (show.PreviousShown != null) { Add(p, "previously-shown", null, null, null); }
            if (show.Premiere != null) { Add(p, "premiere", "", null, null); }
            if (show.Subtitles != null) { Add(p, "subtitles", null, "type", show.SubtitlesType); }
            foreach (KeyValuePair<int, string> rating in show.RatingValue)
            {
                // Every rating carries the same system attribute, and gets an icon only when the
                // same key has a non-empty entry in RatingIcon.
                XmlElement r = Add(p, "rating", null, "system", show.RatingSystem);
                Add(r, "value", rating.Value, null, null);
                if (show.RatingIcon.ContainsKey(rating.Key) && show.RatingIcon[rating.Key] != "") { Add(r, "icon", null, "src", show.RatingIcon[rating.Key]); }
            }
            foreach (KeyValuePair<int, string> star in show.StarRating)
            {
                if (star.Value == "") { continue; }
                // A star rating without an entry in StarRatingSystem gets no system attribute.
                string system = show.StarRatingSystem.ContainsKey(star.Key) ? show.StarRatingSystem[star.Key] : "";
                XmlElement s = Add(p, "star-rating", null, "system", system);
                Add(s, "value", star.Value, null, null);
            }
            // New programmes are appended after all existing ones; nothing here sorts them by
            // channel or time.
            XTarget.DocumentElement.AppendChild(p);
        }

        public void Insert(XmlNode programme)
        {
            // Imports a deep copy, so the given node's document is left unchanged.
            XTarget.DocumentElement.AppendChild(XTarget.ImportNode(programme, true));
        }

        /// <summary>
        /// Removes all programmes of a channel.
        /// </summary>
        public void Remove(string xmltv_id)
        {
            // Matches every programme whose channel attribute equals xmltv_id exactly.
            foreach (XmlNode programme in new Utils.Isolator(XTarget.SelectNodes("/tv/programme[@channel = \"" + xmltv_id + "\"]")))
            {
                programme.ParentNode.RemoveChild(programme);
            }
        }

        /// <summary>
        /// Removes the programme of the target that node, a programme of a channel document,
        /// stands for.
        /// </summary>
        public void Remove(XmlNode node)
        {
            XmlNode programme = Find(node);
            if (programme != null) { programme.ParentNode.RemoveChild(programme); }
        }

        private XmlNode Find(XmlNode node)
        {
            // The channel comes from the node's own attribute or, when that is missing, from the
            // id of its document's root.
            string channel = node.Attributes["channel"] != null ? node.Attributes["channel"].Value : node.OwnerDocument.DocumentElement.GetAttribute("id");
            // Start and stop must equal the target's strings exactly, so the same time written
            // differently does not match; only the first match is returned.
            return XTarget.SelectSingleNode("/tv/programme[@channel = \"" + channel + "\" and @start = \"" + node.Attributes["start"].Value + "\" and @stop = \"" + node.Attributes["stop"].Value + "\"]");
        }

        /// <summary>
        /// Sets the start or stop time of the target's programme that node stands for.
        /// </summary>
        public void CorrectShowTime(XmlNode node, string startstop, string time, Config config)
        {
            XmlNode programme = Find(node);
            // When no programme matches, nothing changes.
            if (programme != null) { programme.Attributes[startstop].Value = time; }
        }

        public void InsertChannelLogo(UpdatedChannel uchan)
        {
            XmlElement channel = (XmlElement)XTarget.SelectSingleNode("/tv/channel[@id = \"" + uchan.Name + "\"]");
            if (channel == null) { return; }
            // Any existing icon is replaced; a null or empty Logo gives an icon element with no
            // src.
            if (channel["icon"] != null) { channel.RemoveChild(channel["icon"]); }
            Add(channel, "icon", null, "src", uchan.Logo);
        }

        /// <summary>
        /// Writes the site's channels, found in its index page, as channel entries for the config
        /// file into [site].channels.xml beside the config. The site ids go to the ini's
        /// IndexSiteIdAllocs names, the channel names to its IndexSiteChannelAllocs names, where
        /// channel_name stands for the display name.
        /// </summary>
        public void WriteChannelListFile(string siteChannels, string siteIds, ChannelToUpdate chan, string nameVersionAuthor)
        {
            XmlDocument list = new XmlDocument();
            list.AppendChild(list.CreateXmlDeclaration("1.0", "UTF-8", null));
            list.AppendChild(list.CreateComment(" channels of " + chan.Site + ", made by " + nameVersionAuthor.Replace("--", "-") + " on " + DateTime.Now.ToString("yyyy-MM-dd") + " "));
            XmlElement settings = list.CreateElement("settings");
            list.AppendChild(settings);
            string[] channels = siteChannels.Split('|');
            string[] ids = siteIds.Split('|');
            // Names and ids pair by index, and surplus entries of the longer list are ignored:
            // "A|B|C" with "1|2" gives two channels.
            for (int i = 0; i < channels.Length && i < ids.Length; i++)
            {
                XmlElement channel = list.CreateElement("channel");
                channel.SetAttribute("update", "i");
                channel.SetAttribute("site", chan.Site);
                // Every name in IndexSiteIdAllocs receives the same id as an attribute.
                foreach (string alloc in chan.ScrubStrings.IndexSiteIdAllocs) { channel.SetAttribute(alloc.Trim(), ids[i].Trim()); }
                foreach (string alloc in chan.ScrubStrings.IndexSiteChannelAllocs)
                {
                    if (alloc.Trim() == "channel_name") { channel.InnerText = channels[i].Trim(); }
                    else { channel.SetAttribute(alloc.Trim(), channels[i].Trim()); }
                }
                settings.AppendChild(channel);
            }
            // An existing list file of that site is overwritten.
            list.Save(config.ConfigIniLogPath + chan.Site + ".channels.xml");
        }

        /// <summary>
        /// Saves the guide to the config's xmltv file; "debug" saves it beside it as
        /// [name].debug.xml instead. Returns true when the file could not be written.
        /// </summary>
        public bool Write(params string[] debug)
        {
            string path = config.XmltvFile;
            // For example "guide.xml" becomes "guide.debug.xml".
            if (debug.Length > 0 && debug[0] == "debug") { path = Path.ChangeExtension(path, ".debug.xml"); }
            return Write(path, XTarget, false);
        }

        /// <summary>
        /// Saves doc to path, UTF-8 and indented. Returns true when the file could not be
        /// written; the reason is logged unless silent.
        /// </summary>
        public bool Write(string path, XmlDocument doc, bool silent)
        {
            try
            {
                // UTF8Encoding(false) writes no byte order mark.
                using (XmlTextWriter writer = new XmlTextWriter(path, new UTF8Encoding(false)))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.Save(writer);
                }
                return false;
            }
            catch (Exception ex)
            {
                // With no Program.utils the failure is reported only by the return value.
                if (!silent && Program.utils != null) { Program.utils.Log("Cannot write " + path + " : " + ex.Message); }
                return true;
            }
        }
    }
}
