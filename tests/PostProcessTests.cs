/*
 * Checks the two post-processes that run after the grab. MDB looks up films on the stub's /mdb
 * pages and keeps a local database under mdb. REX rewrites each programme through its templates
 * into guide.rex.xml. The tests change mdb.config.xml, tvmdb.ini, the data file or the run flags
 * in the config, and check the extra guide files and the output. A missing post-process folder
 * ends the run with exit code 1.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace LorveTro.Tests
{
    public class PostProcessTests
    {
        [Fact]
        public void MdbPassWritesTheFoundDetailsAndKeepsALocalDatabase()
        {
            using (Site site = new Site())
            {
                string output = site.Run();
                // With the default MDB config, 6 programmes qualify as movies, and none as series.
                Assert.Contains("Found 6 movie - and 0 serie candidates.", output);
                XmlDocument result = site.Guide("guide.mdb.xml");
                XmlNode film = result.SelectSingleNode("/tv/programme[@channel='One' and title='Silent Harbour']");
                // The rating, the year and the plot sentence come from the stub film page. Unknown
                // Film Title finds no match and gets no rating. Garden Time is not a candidate, so
                // no credits are added to it.
                Assert.Equal("7.8/10", film.SelectSingleNode("star-rating[@system='mdb']/value").InnerText);
                Assert.Equal("Ken Lee", film.SelectSingleNode("credits/director").InnerText);
                Assert.Equal(2, film.SelectNodes("credits/actor").Count);
                Assert.EndsWith("A keeper of a lonely lighthouse finds a message in a bottle.", film["desc"].InnerText);
                Assert.Equal("2019", film["date"].InnerText);
                Assert.Null(result.SelectSingleNode("/tv/programme[title='Unknown Film Title']/star-rating"));
                Assert.Null(result.SelectSingleNode("/tv/programme[@channel='One' and title='Garden Time']/credits"));

                XmlDocument local = new XmlDocument();
                local.Load(site.Folder + "mdb/localmdb.xml");
                // The local database keeps each matched film under its showid with the rating and
                // the date of entry. It records a failed search with a count of attempts, which
                // reads 2 after this first run.
                Assert.Equal("6.9", local.SelectSingleNode("/shows/show[showid='1002']/star-rating").InnerText);
                Assert.Equal(System.DateTime.Today.ToString("yyyyMMdd"), local.SelectSingleNode("/shows/show[showid='1002']/entry-date").InnerText);
                Assert.Equal("2", local.SelectSingleNode("/shows/no-match[searchstring='Unknown Film Title + Nobody']/attempts").InnerText);

                // The second run matches from the local database and makes no web lookup, yet it
                // still gives the same rating.
                output = site.Run();
                Assert.Contains("Match in local MDB, show_id = 1001", output);
                Assert.DoesNotContain("Match in 127.0.0.1", output);
                Assert.Equal("7.8/10", site.Guide("guide.mdb.xml").SelectSingleNode("/tv/programme[title='Silent Harbour']/star-rating/value").InnerText);
            }
        }

        [Fact]
        public void MdbSelectionFollowsDurationContainsAndExcludedChannels()
        {
            using (Site site = new Site())
            {
                // Removing the exclusion of One+1 adds its two copied films: 6 candidates become
                // 8.
                site.Edit("mdb/mdb.config.xml", "<channel update=\"\" xmltv_id=\"One+1\"/>", "");
                Assert.Contains("Found 8 movie - and 0 serie candidates.", site.Run());
                // A minimum duration of 150 minutes leaves no candidate. Duration 90 with
                // contains="drama" instead of movie gives 4.
                site.Edit("mdb/mdb.config.xml", "duration=\"90\"", "duration=\"150\"");
                Assert.Contains("Found 0 movie - and 0 serie candidates.", site.Run());
                site.Edit("mdb/mdb.config.xml", "duration=\"150\" minumum=\"1\" contains=\"movie\"", "duration=\"90\" minumum=\"1\" contains=\"drama\"");
                Assert.Contains("Found 4 movie - and 0 serie candidates.", site.Run());
            }
        }

        [Fact]
        public void MdbMatchesWithoutOptionalListOrMatchSection()
        {
            using (Site site = new Site())
            {
                // Without the optional director list the match still succeeds on the web and then
                // from the local database. Without the matchmovie section and the local database,
                // the pass still finishes.
                site.Edit("mdb/mdb.config.xml", " optional=\"director\"", "");
                Assert.Contains("Match in 127.0.0.1", site.Run());
                Assert.Contains("Match in local MDB, show_id = 1001", site.Run());
                site.Edit("mdb/mdb.config.xml", "<matchmovie minimum=\"1\" mustmatch=\"title\"/>", "");
                File.Delete(site.Folder + "mdb/localmdb.xml");
                Assert.Contains("Finished Postprocess MDB", site.Run());
            }
        }

        [Fact]
        public void MdbSubTitleWithQuotesIsStoredInTheLocalDatabase()
        {
            using (Site site = new Site())
            {
                // Puts double quotes into the plot. The added scrub reads the subtitle from the
                // plot paragraph, and the quotes must survive into the sub-title of the local
                // database entry.
                site.Edit(site.Data, "a message in a bottle", "a \"message\" in a bottle");
                File.AppendAllText(site.Folder + "mdb/tvmdb.ini", "mdb_subtitle.scrub {single|p1|<p class=\"plot\">||</p>|</p>}\n");
                site.Run();
                XmlDocument local = new XmlDocument();
                local.Load(site.Folder + "mdb/localmdb.xml");
                Assert.Contains("\"message\"", local.SelectSingleNode("/shows/show[showid='1001']/sub-title").InnerText);
            }
        }

        [Fact]
        public void RexPassRewritesEveryProgrammeByItsTemplates()
        {
            using (Site site = new Site())
            {
                site.Run();
                XmlDocument result = site.Guide("guide.rex.xml");
                Assert.Equal(44, result.SelectNodes("/tv/programme").Count);
                // On Rocky 2 the templates append the year to the title, add a second desc with
                // the cast and set the director. On Morning News they leave one desc and give a
                // sub-title.
                XmlNode film = result.SelectSingleNode("/tv/programme[@channel='Two' and @start='" + Site.Time(0, "17:00") + "']");
                Assert.Equal("Rocky 2 1979", film["title"].InnerText);
                Assert.Equal("With Rob Ring.", film.SelectNodes("desc")[1].InnerText);
                Assert.Equal("Sam Fist", film.SelectSingleNode("credits/director").InnerText);
                XmlNode news = result.SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "06:00") + "']");
                Assert.Equal("Morning News", news["title"].InnerText);
                Assert.Equal(1, news.SelectNodes("desc").Count);
                Assert.Equal("Headlines", news["sub-title"].InnerText);
            }
        }

        [Fact]
        public void WithoutGrabThePostProcessesRunOnTheGuideOfAnEarlierRun()
        {
            using (Site site = new Site())
            {
                site.Run();
                File.Delete(site.Folder + "guide.rex.xml");
                // Turning off grab and MDB leaves only REX. It works on the guide of the first
                // run, so the renamed quiz show in the data file does not reach guide.rex.xml.
                site.Edit("LorveTro++.config.xml", "rex|run=true|grab=true", "rex|run=true");
                site.Edit("LorveTro++.config.xml", "mdb|run=true|grab=true", "mdb|run=false");
                site.Edit(site.Data, "|Quiz Hour|", "|Quiz Night|");
                string output = site.Run();
                Assert.Contains("No EPG update requested!", output);
                Assert.Equal(2, site.Guide("guide.rex.xml").SelectNodes("/tv/programme[@channel='One' and title='Quiz Hour']").Count);
            }
        }

        [Fact]
        public void MissingPostProcessFolderStopsTheProgram()
        {
            using (Site site = new Site())
            {
                Directory.Delete(site.Folder + "rex", true);
                string output;
                // Without the rex folder the program exits with 1. guide.mdb.xml is still written,
                // so the MDB pass is not prevented by the missing REX folder.
                Assert.Equal(1, StartTests.Run(site.Folder, out output));
                Assert.Contains("Cannot run REX postprocess", output);
                Assert.True(File.Exists(site.Folder + "guide.mdb.xml"));
            }
        }
    }
}
