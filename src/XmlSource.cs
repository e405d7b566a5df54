/*
 * Loads the previous guide, or an empty tv document when the file does not exist, and splits its
 * programmes into one document per distinct xmltv_id of the config rows, each a channel root
 * holding imported copies. Pass false means the guide could not be read, and XChannels is then
 * empty. updatexchannel can be called again later to refill one channel from any guide document,
 * and it reuses the same XmlDocument, so holders of the earlier reference see the new content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LorveTro
{
    /// <summary>
    /// The guide written by the previous run, and per configured channel a document
    /// &lt;channel id="xmltv_id"&gt; with that channel's stored programmes.
    /// </summary>
    class XmlSource
    {
        public bool Pass = true;
        public XmlDocument XSource = new XmlDocument();
        public Dictionary<string, XmlDocument> XChannels = new Dictionary<string, XmlDocument>();

        public XmlSource(Config config, Utils utils)
        {
            XSource.XmlResolver = null;
            try
            {
                // A missing file counts as an empty guide, not as a failure.
                if (File.Exists(config.XmltvFile)) { XSource.Load(config.XmltvFile); }
                else { XSource.LoadXml("<tv/>"); }
            }
            catch (Exception ex)
            {
                Pass = false;
                utils.Log("Cannot read " + config.XmltvFile);
                utils.Log(ex.Message);
                Console.WriteLine("Cannot read " + config.XmltvFile + ", see logfile for details");
                return;
            }
            foreach (System.Data.DataRow row in config.Channels.Rows)
            {
                string xmltv_id = row["xmltv_id"].ToString();
                // Rows sharing an xmltv_id produce one document.
                if (!XChannels.ContainsKey(xmltv_id)) { updatexchannel(XSource, xmltv_id); }
            }
        }

        /// <summary>
        /// Fills the channel document of xmltv_id anew, in place, from the programmes in source.
        /// </summary>
        public void updatexchannel(XmlDocument source, string xmltv_id)
        {
            XmlDocument xc;
            // An existing document is refilled rather than replaced.
            if (!XChannels.TryGetValue(xmltv_id, out xc))
            {
                xc = new XmlDocument();
                xc.AppendChild(xc.CreateElement("channel"));
            }
            XmlElement root = xc.DocumentElement;
            // RemoveAll also drops attributes, hence the id is set again.
            root.RemoveAll();
            root.SetAttribute("id", xmltv_id);
            foreach (XmlNode programme in source.SelectNodes("/tv/programme[@channel = \"" + xmltv_id + "\"]"))
            {
                // ImportNode copies deeply, so source stays unchanged.
                root.AppendChild(xc.ImportNode(programme, true));
            }
            XChannels[xmltv_id] = xc;
        }
    }
}
