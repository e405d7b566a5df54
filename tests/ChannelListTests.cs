/*
 * Checks that a run writes tvsite.channels.xml from the channel list at the top of the site's
 * index page. It then checks that entries copied from that file into the config are grabbed as
 * they stand.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace LorveTro.Tests
{
    public class ChannelListTests
    {
        [Fact]
        public void SiteChannelsAreListedForTheConfigAndCanBeGrabbed()
        {
            using (Site site = new Site())
            {
                site.Run();
                XmlDocument list = new XmlDocument();
                list.Load(site.Folder + "tvsite.channels.xml");
                XmlNodeList channels = list.SelectNodes("/settings/channel");
                Assert.Equal(3, channels.Count);
                Assert.Equal("3", channels[2].Attributes["site_id"].Value);
                Assert.Equal("Channel Three", channels[2].Attributes["xmltv_id"].Value);
                Assert.Equal("Channel Three", channels[2].InnerText);
                Assert.Equal("tvsite", channels[2].Attributes["site"].Value);

                string config = File.ReadAllText(site.Folder + "LorveTro++.config.xml");
                // Keeps the config text before the first channel element and appends the first and
                // third listed channels, so the file now names only sites 1 and 3. The next guide
                // therefore has 2 channels: 16 programmes under the xmltv_id Channel One and 10
                // under Channel Three.
                config = config.Substring(0, config.IndexOf("  <channel ")) + channels[0].OuterXml + channels[2].OuterXml + "</settings>";
                File.WriteAllText(site.Folder + "LorveTro++.config.xml", config);
                File.Delete(site.Folder + "guide.xml");
                site.Run();
                XmlDocument guide = site.Guide();
                Assert.Equal(2, guide.SelectNodes("/tv/channel").Count);
                Assert.Equal(16, guide.SelectNodes("/tv/programme[@channel='Channel One']").Count);
                Assert.Equal(10, guide.SelectNodes("/tv/programme[@channel='Channel Three']").Count);
            }
        }
    }
}
