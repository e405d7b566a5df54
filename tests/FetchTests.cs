/*
 * Covers the ways the program fetches pages: the robots.txt check, a cookie file, POST form data,
 * FTP with credentials, the wget engine, and an HTTP proxy. Each test edits tvsite.ini or the
 * config and then checks the guide, the console output, the log, or a file that a helper program
 * leaves behind. The FTP and proxy tests start an outside server on a free port through
 * site.Start. The wget tests place a link named wget.exe in the site folder.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace LorveTro.Tests
{
    public class FetchTests
    {
        /// <summary>
        /// The start of the HTTP url_index line in tvsite.ini. The FTP test appends the stub's port
        /// so that its edit matches the full index URL.
        /// </summary>
        private const string Index = "url_index {url|http://127.0.0.1:";

        [Fact]
        public void RobotsDisallowWarnsAndTheGrabGoesOnUnlessModeSkipsTheCheck()
        {
            using (Site site = new Site())
            {
                // The stub's robots.txt disallows /closed/ but serves the same index pages there.
                // The grab still yields all 44 programmes, so the warning does not stop it.
                site.Edit("tvsite.ini", "/guide/|channel", "/closed/|channel");
                string output = site.Run();
                Assert.Contains("!! -- Warning : tvsite doesn't allow EPG grabbing !!", output);
                Assert.Contains("Disallow: /closed/", File.ReadAllText(site.Folder + "robots/127.0.0.1:" + site.Port + ".robots"));
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);

                // Mode ! makes the run skip the robots check, so the warning is gone.
                site.Edit("LorveTro++.config.xml", "<mode></mode>", "<mode>!</mode>");
                Assert.DoesNotContain("doesn't allow EPG grabbing", site.Run());
            }
        }

        [Fact]
        public void CookieFileIsSentAndAMissingOneBlocksTheChannel()
        {
            using (Site site = new Site())
            {
                site.Edit("tvsite.ini", "/guide/|channel", "/member/|channel");
                // The stub serves /member/ pages only when the request carries the cookie
                // session=lorvetro. The cookie file below uses the tab-separated Netscape layout:
                // domain, subdomain flag, path, secure flag, expiry 0, name, value.
                site.Edit("tvsite.ini", "|titlematchfactor=90}", "|titlematchfactor=90|loadcookie=cookies.txt}");
                File.WriteAllText(site.Folder + "cookies.txt", "# Netscape HTTP Cookie File\n127.0.0.1\tFALSE\t/\tFALSE\t0\tsession\tlorvetro\n");
                site.Run();
                Assert.Equal(16, site.Guide().SelectNodes("/tv/programme[@channel='One']").Count);

                // Without the cookie file, channel One gets no programmes. The guide still lists
                // all 4 channels, so only that channel's update is dropped.
                File.Delete(site.Folder + "cookies.txt");
                File.Delete(site.Folder + "guide.xml");
                string output = site.Run();
                Assert.Contains("Loadcookie failed! ... Cannot update this channel", output);
                Assert.Contains("Loadcookie failed! ... Cannot update this channel", site.Log);
                Assert.Equal(4, site.Guide().SelectNodes("/tv/channel").Count);
                Assert.Empty(site.Guide().SelectNodes("/tv/programme[@channel='One']"));
            }
        }

        [Fact]
        public void PostDataAsksForTheListingOfTheDateAndChannel()
        {
            using (Site site = new Site())
            {
                // The stub's POST /guide reads the channel and date fields from the form body, so
                // the 16 and 12 programmes can only arrive if the post data carries both values.
                site.Edit("tvsite.ini", "/guide/|channel|/|urldate|}", "/guide|}\nurl_index.headers {method=POST|postdata=date='urldate'&channel='channel'}");
                site.Run();
                Assert.Equal(16, site.Guide().SelectNodes("/tv/programme[@channel='One']").Count);
                Assert.Equal(12, site.Guide().SelectNodes("/tv/programme[@channel='Two']").Count);
            }
        }

        [Fact]
        public void FtpIndexPagesAreFetchedWithTheCredentials()
        {
            using (Site site = new Site())
            {
                string ftp = Path.Combine(site.Folder, "..", "ftp");
                Directory.CreateDirectory(ftp);
                using (WebClient web = new WebClient())
                {
                    // Saves the stub's index pages for channels 1 and 2, for today and tomorrow,
                    // as files named channel-date.html. These names match the new url_index
                    // pattern, with urldate in the yyyy-MM-dd form.
                    foreach (string channel in new[] { "1", "2" })
                    {
                        for (int day = 0; day < 2; day++)
                        {
                            string date = DateTime.Today.AddDays(day).ToString("yyyy-MM-dd");
                            web.DownloadFile("http://127.0.0.1:" + site.Port + "/guide/" + channel + "/" + date, Path.Combine(ftp, channel + "-" + date + ".html"));
                        }
                    }
                }
                int port = Site.FreePort();
                site.Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + ftp + " -u grab -P secret", port);
                site.Edit("tvsite.ini", Index + site.Port + "/guide/|channel|/|urldate|}", "url_index {url|ftp://127.0.0.1:" + port + "/|channel|-|urldate|.html}\nurl_index.headers {credentials=grab:secret}");
                site.Run();
                Assert.Equal(16, site.Guide().SelectNodes("/tv/programme[@channel='One']").Count);
                // The stub puts the director only on the detail page, so this name shows that
                // detail pages were still reached when the index came over FTP.
                Assert.Equal("Ken Lee", site.Guide().SelectSingleNode("/tv/programme[title='Silent Harbour']/credits/director").InnerText);
            }
        }

        [Fact]
        public void WgetEngineFetchesThroughWgetInTheFolder()
        {
            using (Site site = new Site())
            {
                System.Diagnostics.Process.Start("ln", "-s /usr/bin/wget " + site.Folder + "wget.exe").WaitForExit();
                site.Edit("tvsite.ini", "|titlematchfactor=90}", "|titlematchfactor=90|grabengine=wget}");
                site.Run();
                // wget.log in the site folder records the URLs wget fetched; a detail page of
                // channel 2 appearing there shows that detail pages also went through wget.
                Assert.Contains("127.0.0.1:" + site.Port + "/show/2/", File.ReadAllText(site.Folder + "wget.log"));
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);
                Assert.Equal(2, site.Guide().SelectNodes("/tv/programme[@channel='One']/credits[director='Ken Lee']").Count);

                File.Delete(site.Folder + "wget.exe");
                // /bin/false exits with failure and writes nothing, so the index page of One
                // arrives empty and the run reports it.
                System.Diagnostics.Process.Start("ln", "-s /bin/false " + site.Folder + "wget.exe").WaitForExit();
                Assert.Contains("No Index Page data received from One", site.Run());
            }
        }

        [Fact]
        public void ProxyOfTheConfigCarriesTheRequests()
        {
            using (Site site = new Site())
            {
                int port = Site.FreePort();
                string log = Path.Combine(site.Folder, "..", "tinyproxy.log");
                string config = Path.Combine(site.Folder, "..", "tinyproxy.conf");
                File.WriteAllText(config, "Port " + port + "\nListen 127.0.0.1\nAllow 127.0.0.1\nLogFile \"" + log + "\"\nLogLevel Info\n");
                site.Start("/usr/bin/tinyproxy", "-d -c " + config, port);
                System.Diagnostics.Process.Start("ln", "-s /usr/bin/wget " + site.Folder + "wget.exe").WaitForExit();
                site.Edit("LorveTro++.config.xml", "<mode></mode>", "<mode>w</mode><proxy>127.0.0.1:" + port + "</proxy>");
                site.Run();
                Assert.Equal(44, site.Guide().SelectNodes("/tv/programme").Count);
                // A client sending through an HTTP proxy puts the absolute URL in the request
                // line, so this log entry shows the index request for channel 1 today passed
                // through the proxy.
                Assert.Contains("GET http://127.0.0.1:" + site.Port + "/guide/1/" + DateTime.Today.ToString("yyyy-MM-dd"), File.ReadAllText(log));
            }
        }
    }
}
