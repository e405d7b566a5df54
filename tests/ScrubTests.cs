/*
 * Runs the program end to end against a Site fixture. Each test edits the site's tvsite.ini or
 * data, calls Run, and checks the guide XML or the log. Steps inside a test build on one another:
 * later edits change configuration that earlier steps set up, and each Run reads the files as they
 * stand at that point.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace LorveTro.Tests
{
    public class ScrubTests
    {
        [Fact]
        public void DetailScrubsOfBlocksSortingNamesAndTitleLanguages()
        {
            using (Site site = new Site())
            {
                // Empties the field after multi in the director scrub. The Ken Lee assertion below
                // then shows that the director is still found without it.
                site.Edit("tvsite.ini", "director.scrub {multi|<ul class=\"credits\">|", "director.scrub {multi||");
                // The actor scrub now uses excludeblock=0,1 and li class delimiters. The film is
                // then expected to yield exactly two actors.
                site.Edit("tvsite.ini", "actor.scrub {multi|<ul class=\"credits\">|<li class=\"actor\">|</li>|</ul>}", "actor.scrub {multi(excludeblock=0,1)|<li class=\"|\">|</li>|</li>}");
                // Appends a Dutch original title, a string sort of actors driven by a sort_by
                // scrub that targets actor, and a name-style cleanup of actors.
                File.AppendAllText(site.Folder + "tvsite.ini", "index_titleoriginal.scrub {single(lang=nl)|<a class=\"title\"|\">|</a>|</a>}\n"
                    + "actor.modify {sort(string)}\nsort_by.scrub {single(target=\"actor\")|<none>||</none>|</none>}\n"
                    + "actor.modify {cleanup(style=name)}\n");
                // Turns John Doe into lowercase john with a doubled space before li. The John Li
                // assertion therefore checks that the name cleanup fixes both case and spacing.
                site.Edit(site.Data, "|John Doe,Jane Roe|", "|john  li,Jane Roe|");
                site.Run();
                Assert.Equal("John Li", site.Guide().SelectSingleNode("/tv/programme[title='The Long Road']/credits/actor").InnerText);
                XmlNode film = site.Guide().SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "20:00") + "']");
                Assert.Equal("Ken Lee", film.SelectSingleNode("credits/director").InnerText);
                XmlNodeList actors = film.SelectNodes("credits/actor");
                Assert.Equal(2, actors.Count);
                // With sort(string) in effect, Ada Sea must come before Max Ship.
                Assert.Equal("Ada Sea", actors[0].InnerText);
                Assert.Equal("Max Ship", actors[1].InnerText);
                Assert.Equal("Silent Harbour", film.SelectSingleNode("title[@lang='nl']").InnerText);

                // Adds a subdetail page reached through the index title link, plus a German title
                // taken from it. An addstart modifier puts 7 in front of the sort_by value.
                File.AppendAllText(site.Folder + "tvsite.ini", "index_urlsubdetail {url|http://127.0.0.1:" + site.Port + "|<a class=\"title\" href=\"||\"|\">}\n"
                    + "subdetail_titleoriginal.scrub {single(lang=de)|<h1 class=\"title\">||</h1>|</h1>}\n"
                    + "sort_by.modify {addstart(target=\"actor\")|7}\n");
                site.Edit("tvsite.ini", "actor.modify {sort(string)}", "actor.modify {sort(int)}");
                // Deleting the file ensures that the guide read after the second Run comes from
                // that run.
                File.Delete(site.Folder + "guide.xml");
                site.Run();
                film = site.Guide().SelectSingleNode("/tv/programme[@channel='One' and @start='" + Site.Time(0, "20:00") + "']");
                Assert.NotNull(film.SelectSingleNode("title[@lang='de']"));
                // The actor count stays at two after switching to sort(int).
                Assert.Equal(2, film.SelectNodes("credits/actor").Count);
            }
        }

        [Fact]
        public void IndexSplitTakesTheEntryThatFindsShows()
        {
            using (Site site = new Site())
            {
                // Puts a split entry for a list that holds no shows ahead of the working one. A
                // count of 44 programmes shows that the entry which finds shows is the one used.
                site.Edit("tvsite.ini", "index_showsplit.scrub", "index_showsplit.scrub {multi|<ul class=\"none\">|<li class=\"show\">|</li>|</ul>}\nindex_showsplit.scrub");
                site.Run();
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);

                // Replaces the working split entry, so that only the empty one is left. The
                // program must log the missing index page and throw no exception.
                site.Edit("tvsite.ini", "index_showsplit.scrub {multi|<ul class=\"guide\">|<li class=\"show\">|</li>|</ul>}", "index_showsplit.modify {remove|x}");
                site.Run();
                Assert.Contains("no indexpage for this channel!", site.Log);
                Assert.DoesNotContain("Exception", site.Log);
            }
        }
    }
}
