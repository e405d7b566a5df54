/*
 * Checks the config options that change a run. These are the debug, verify, timing and skip-robots
 * characters of mode, one-show-only, each channel's period and include/exclude filters, and update
 * modes. Each test changes the default config, runs once or twice, and checks the guide and the
 * output. With the default data, a full grab gives 44 programmes.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace LorveTro.Tests
{
    public class OptionTests
    {
        [Fact]
        public void ModeDebugWritesTheDebugFileInsteadOfTheGuide()
        {
            using (Site site = new Site())
            {
                // Mode d sends the result to guide.debug.xml, and guide.xml is not written at all.
                site.Edit("LorveTro++.config.xml", "<mode></mode>", "<mode>d</mode>");
                site.Run();
                Assert.False(File.Exists(site.Folder + "guide.xml"));
                Assert.Equal(44, site.Guide("guide.debug.xml").SelectNodes("/tv/programme").Count);
            }
        }

        [Fact]
        public void ModeVerifyRunsTheUpdateAgainAndModeTimingPrintsTheTime()
        {
            using (Site site = new Site())
            {
                site.Edit("LorveTro++.config.xml", "<mode></mode>", "<mode>v m</mode>");
                string output = site.Run();
                // Mode v prints a line of 16 dots while verifying, and mode m adds a time per
                // update. The guide is unchanged, with 44 programmes.
                Assert.Contains("Verifying result and performing remaining updates\n................\n", output);
                Assert.Contains(" sec/update", output);
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);
            }
        }

        [Fact]
        public void OneShowOnlyKeepsTheShowsRunningAtItsTime()
        {
            using (Site site = new Site())
            {
                // Only shows running at 20:30 are kept: Silent Harbour on One and Unknown Film
                // Title on Two, on each of the 2 days, which gives 4 programmes outside One+1.
                site.Edit("LorveTro++.config.xml", "<update></update>", "<update></update><oneshowonly>20:30</oneshowonly>");
                string output = site.Run();
                Assert.Contains("One-Show-Only mode for show around 20:30", output);
                XmlDocument guide = site.Guide();
                Assert.Equal(2, guide.SelectNodes("/tv/programme[@channel='One' and title='Silent Harbour']").Count);
                Assert.Equal(2, guide.SelectNodes("/tv/programme[@channel='Two' and title='Unknown Film Title']").Count);
                Assert.Equal(4, guide.SelectNodes("/tv/programme[@channel!='One+1']").Count);
            }
        }

        [Fact]
        public void PeriodIncludeAndExcludeKeepOnlyTheShowsTheyName()
        {
            using (Site site = new Site())
            {
                // On One, the period 09:00-13:00 keeps 4 programmes and cuts The Long Road to stop
                // at 13:00. Exclude drops Quiz Hour, and the log names the word it matched.
                site.Edit("LorveTro++.config.xml", "xmltv_id=\"One\">", "xmltv_id=\"One\" period=\"09:00-13:00\" exclude=\"quiz\">");
                // Include keeps only titles containing rocky, which leaves Rocky 2 on each of the
                // 2 days.
                site.Edit("LorveTro++.config.xml", "xmltv_id=\"Two\">", "xmltv_id=\"Two\" include=\"rocky\">");
                site.Run();
                XmlDocument guide = site.Guide();
                Assert.Equal(4, guide.SelectNodes("/tv/programme[@channel='One']").Count);
                Assert.Empty(guide.SelectNodes("/tv/programme[title='Quiz Hour']"));
                XmlNode road = guide.SelectSingleNode("/tv/programme[@channel='One' and title='The Long Road']");
                Assert.Equal(Site.Time(0, "13:00"), road.Attributes["stop"].Value);
                Assert.Equal(2, guide.SelectNodes("/tv/programme[@channel='Two']").Count);
                Assert.Equal(2, guide.SelectNodes("/tv/programme[@channel='Two' and title='Rocky 2']").Count);
                Assert.Contains("skipped ; showtitle contains quiz", site.Log);
            }
        }

        [Fact]
        public void UpdateModeOfTheConfigHoldsForEveryChannel()
        {
            using (Site site = new Site())
            {
                // Clearing Three's update="none" still leaves it skipped while the global update
                // is empty.
                site.Edit("LorveTro++.config.xml", "update=\"none\"", "update=\"\"");
                Assert.Contains("Three skipped, no update requested!", site.Run());
                // Update i in the config applies to every channel, so Three is updated too and
                // gets 10 programmes.
                site.Edit("LorveTro++.config.xml", "<update></update>", "<update>i</update>");
                string output = site.Run();
                Assert.Contains("Update requested for - 4 - out of - 4 - channels", output);
                Assert.Contains("Update mode - i - for all channels", output);
                Assert.Equal(10, site.Guide().SelectNodes("/tv/programme[@channel='Three']").Count);
            }
        }
    }
}
