/*
 * Checks the core grab against the stub site: channels and programmes written to the guide, times
 * that cross midnight, stops taken from a duration, incremental reruns, and derived channels. With
 * the default data, the guide holds 44 programmes. These are 16 on One, 12 on Two and 16 on One+1,
 * the copy of One. Three is listed in the guide but not updated. Site.Time takes a day offset (0
 * for today, 1 for tomorrow) and a clock time, and gives the expected start or stop stamp.
 */
using System.Xml;
using Xunit;

namespace LorveTro.Tests
{
    public class GrabTests
    {
        [Fact]
        public void GrabWritesChannelsAndProgrammesFromTheSite()
        {
            using (Site site = new Site())
            {
                string output = site.Run();
                // Three carries update="none" in the config, so only 3 of the 4 channels are
                // updated, over 2 days.
                Assert.Contains("Update requested for - 3 - out of - 4 - channels for 2 day(s)", output);
                XmlDocument guide = site.Guide();
                Assert.Equal("Channel Two", guide.SelectSingleNode("/tv/channel[@id='Two']/display-name").InnerText);
                Assert.Equal(4, guide.SelectNodes("/tv/channel").Count);
                Assert.Equal(16, guide.SelectNodes("/tv/programme[@channel='One']").Count);
                Assert.Equal(12, guide.SelectNodes("/tv/programme[@channel='Two']").Count);
                // Silent Harbour at 20:00 on the second day ends at 22:00 and carries its
                // director, its two actors, its category and its description, which only the
                // stub's detail page supplies.
                XmlNode film = guide.SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(1, "20:00") + "']");
                Assert.Equal(Site.Time(1, "22:00"), film.Attributes["stop"].Value);
                Assert.Equal("Silent Harbour", film["title"].InnerText);
                Assert.Equal("Ken Lee", film.SelectSingleNode("credits/director").InnerText);
                Assert.Equal(2, film.SelectNodes("credits/actor").Count);
                Assert.Equal("Movie", film["category"].InnerText);
                Assert.StartsWith("A lighthouse keeper finds a message", film["desc"].InnerText);
                Assert.Equal("Part one", guide.SelectSingleNode("/tv/programme[title='The Long Road']/sub-title").InnerText);
                Assert.Contains("Summary for update of Two", site.Log);
                Assert.Contains("44 shows in 4 channels", site.Log);
                Assert.Contains("Channel Three -- skipped .. no update requested!", site.Log);
            }
        }

        [Fact]
        public void ShowRunningPastMidnightEndsTheNextDay()
        {
            using (Site site = new Site())
            {
                site.Run();
                // Night Jazz starts at 23:30 on day 0 and stops at 01:00, so its stop must fall on
                // day 1, not on day 0.
                XmlNode jazz = site.Guide().SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "23:30") + "']");
                Assert.Equal(Site.Time(1, "01:00"), jazz.Attributes["stop"].Value);
                Assert.Equal("Night Jazz", jazz["title"].InnerText);
            }
        }

        [Fact]
        public void IndexDurationGivesTheStopOfTheShow()
        {
            using (Site site = new Site())
            {
                // With the duration scrub, the stub's stop column is read as a length added to the
                // start. Morning News at 06:00 then ends at 15:00 rather than at its listed stop.
                site.Edit("tvsite.ini", "index_stop.scrub", "index_duration.scrub");
                site.Run();
                XmlNode news = site.Guide().SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "06:00") + "']");
                Assert.Equal(Site.Time(0, "15:00"), news.Attributes["stop"].Value);
            }
        }

        [Fact]
        public void SecondRunKeepsUnchangedShowsAndThirdRunWritesChanges()
        {
            using (Site site = new Site())
            {
                site.Run();
                site.Run();
                // The second run finds the shows already in the guide and leaves them unchanged,
                // and the total stays at 44.
                Assert.Contains("unchanged shows inspected 16", site.Log);
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);

                // Renames Quiz Hour on both days, and moves the boundary between Cooking Live and
                // Rocky 2 on channel 2 from 17:00 to 16:00.
                site.Edit(site.Data, "|Quiz Hour|", "|Quiz Night|");
                site.Edit(site.Data, "show|2|12:00|17:00|Cooking Live|", "show|2|12:00|16:00|Cooking Live|");
                site.Edit(site.Data, "show|2|17:00|19:00|", "show|2|16:00|19:00|");
                site.Run();
                Assert.Contains("CHANGED show corrected", site.Log);
                Assert.Contains("Replaces ----- start = ", site.Log);
                XmlDocument guide = site.Guide();
                Assert.Empty(guide.SelectNodes("/tv/programme[title='Quiz Hour']"));
                Assert.Equal(2, guide.SelectNodes("/tv/programme[@channel='One' and title='Quiz Night']").Count);
                XmlNode rocky = guide.SelectSingleNode("/tv/programme[@channel='Two' and title='Rocky 2']");
                Assert.Equal(Site.Time(0, "16:00"), rocky.Attributes["start"].Value);
                // The changed shows replace the old ones rather than being added beside them, so
                // the count is still 44.
                Assert.Equal(44, guide.SelectNodes("/tv/programme").Count);
            }
        }

        [Fact]
        public void SameAsChannelCopiesTheOtherShiftedByItsOffset()
        {
            using (Site site = new Site())
            {
                site.Run();
                XmlDocument guide = site.Guide();
                Assert.Equal(16, guide.SelectNodes("/tv/programme[@channel='One+1']").Count);
                XmlNode copy = guide.SelectSingleNode("/tv/programme[@channel='One+1' and title='Silent Harbour']");
                // One+1 copies One shifted by one hour: Silent Harbour from 20:00 to 22:00 on day
                // 0 becomes 21:00 to 23:00.
                Assert.Equal(Site.Time(0, "21:00"), copy.Attributes["start"].Value);
                Assert.Equal(Site.Time(0, "23:00"), copy.Attributes["stop"].Value);
            }
        }

        [Fact]
        public void CombinedChannelTakesTheShowsOfBothRowsAndTrimsOverlaps()
        {
            using (Site site = new Site())
            {
                // Gives site 2 the xmltv_id One as well, so both site rows feed channel One. The
                // result is 18 programmes, not 16 + 12, because overlapping shows are trimmed or
                // dropped.
                site.Edit("LorveTro++.config.xml", "site_id=\"2\" xmltv_id=\"Two\">Channel Two", "site_id=\"2\" xmltv_id=\"One\">Channel One");
                site.Run();
                XmlDocument guide = site.Guide();
                Assert.Equal(18, guide.SelectNodes("/tv/programme[@channel='One']").Count);
                XmlNode news = guide.SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "06:00") + "']");
                // Morning News from site 1 is cut to stop at 07:00, where Cartoon Club from site 2
                // begins.
                Assert.Equal(Site.Time(0, "07:00"), news.Attributes["stop"].Value);
                Assert.Equal("Cartoon Club", guide.SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "07:00") + "']/title").InnerText);
                // A rerun of the combined channel keeps 18 programmes, so the merge adds no
                // duplicates.
                site.Run();
                Assert.Equal(18, site.Guide().SelectNodes("/tv/programme[@channel='One']").Count);
            }
        }
    }
}
