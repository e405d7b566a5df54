// Stand-in for the TV listing web sites and the movie-database site that LorveTro reads, which
// cannot be reached here. A small web server on 127.0.0.1 that generates its pages from
// listings.txt (or the data file named on the command line), read anew for every request:
//   /guide/{id}/{yyyy-MM-dd}           a day's index page of a channel, with the list of the
//                                      site's channels at its top (also POST /guide with
//                                      date= and channel= in the form, and /closed/..., which
//                                      robots.txt disallows, and /member/..., which needs the
//                                      cookie session=lorvetro)
//   /show/{id}/{yyyy-MM-dd}/{HHmm}     the detail page of a show (with the year of a film that
//                                      the movie database knows)
//   /mdb/search?q={title}              search results of the movie database
//   /mdb/title/{film id}               the page of a film
//   /robots.txt
// Usage: mono ListingSite.exe <port> [data file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ListingSite
{
    /// <summary>
    /// Serves one request at a time: Main blocks in GetContext, hands each context to Answer, logs
    /// any exception and then closes the response. Answer picks a page builder from the first path
    /// segment and the number of segments. Index, Detail, Search and Film each call Records, which
    /// rereads the whole data file and splits every line that begins with the given kind and a bar
    /// on '|', so field 0 is the kind. A builder that returns null ends in 404, unless Answer has
    /// already set another status, such as the 403 for a missing session cookie.
    /// </summary>
    class Program
    {
        static string dataFile;

        static void Main(string[] args)
        {
            dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "listings.txt");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listing site on http://127.0.0.1:" + args[0] + "/ from " + dataFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
                try { Answer(context); }
                catch (Exception ex) { Console.WriteLine(ex); }
                context.Response.Close();
            }
        }

        static List<string[]> Records(string kind)
        {
            List<string[]> records = new List<string[]>();
            foreach (string line in File.ReadAllLines(dataFile, Encoding.UTF8))
            {
                if (line.StartsWith(kind + "|")) { records.Add(line.Split('|')); }
            }
            return records;
        }

        static string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string page = null;
            if (request.HttpMethod == "POST" && path[0] == "guide")
            {
                string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                var values = HttpUtility.ParseQueryString(form);
                page = Index(values["channel"], values["date"]);
            }
            else if (path[0] == "robots.txt")
            {
                page = "User-agent: *\nDisallow: /closed/\n";
            }
            else if ((path[0] == "guide" || path[0] == "closed") && path.Length == 3)
            {
                page = Index(path[1], path[2]);
            }
            else if (path[0] == "member" && path.Length == 3)
            {
                Cookie cookie = request.Cookies["session"];
                if (cookie != null && cookie.Value == "lorvetro") { page = Index(path[1], path[2]); }
                else { context.Response.StatusCode = 403; }
            }
            else if (path[0] == "show" && path.Length == 4)
            {
                page = Detail(path[1], path[2], path[3]);
            }
            else if (path[0] == "mdb" && path.Length == 2 && path[1] == "search")
            {
                page = Search(request.QueryString["q"] ?? "");
            }
            else if (path[0] == "mdb" && path.Length == 3 && path[1] == "title")
            {
                page = Film(path[2]);
            }
            if (page == null)
            {
                if (context.Response.StatusCode == 200) { context.Response.StatusCode = 404; }
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(page);
            context.Response.ContentType = path[0] == "robots.txt" ? "text/plain" : "text/html; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static string Index(string channel, string date)
        {
            StringBuilder html = new StringBuilder("<html><body>\n<ul class=\"channels\">\n");
            foreach (string[] other in Records("channel"))
            {
                html.Append("<li class=\"channel\"><span class=\"id\">" + other[1] + "</span><span class=\"name\">" + Encode(other[2]) + "</span></li>\n");
            }
            html.Append("</ul>\n<h1 class=\"date\">" + Encode(date) + "</h1>\n<ul class=\"guide\">\n");
            foreach (string[] show in Records("show"))
            {
                if (show[1] != channel) { continue; }
                html.Append("<li class=\"show\"><span class=\"start\">" + show[2] + "</span><span class=\"stop\">" + show[3] + "</span>"
                    + "<a class=\"title\" href=\"/show/" + channel + "/" + Encode(date) + "/" + show[2].Replace(":", "") + "\">" + Encode(show[4]) + "</a></li>\n");
            }
            return html.Append("</ul>\n</body></html>\n").ToString();
        }

        static string Detail(string channel, string date, string time)
        {
            foreach (string[] show in Records("show"))
            {
                if (show[1] != channel || show[2].Replace(":", "") != time) { continue; }
                StringBuilder html = new StringBuilder("<html><body><div class=\"detail\">\n");
                html.Append("<h1 class=\"title\">" + Encode(show[4]) + "</h1>\n");
                if (show[5] != "") { html.Append("<h2 class=\"subtitle\">" + Encode(show[5]) + "</h2>\n"); }
                html.Append("<p class=\"desc\">" + Encode(show[9]) + "</p>\n<ul class=\"credits\">\n");
                if (show[7] != "") { html.Append("<li class=\"director\">" + Encode(show[7]) + "</li>\n"); }
                foreach (string actor in show[8].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    html.Append("<li class=\"actor\">" + Encode(actor) + "</li>\n");
                }
                html.Append("</ul>\n<span class=\"category\">" + Encode(show[6]) + "</span>\n");
                foreach (string[] film in Records("film"))
                {
                    if (film[2] == show[4]) { html.Append("<span class=\"year\">" + film[3] + "</span>\n"); }
                }
                return html.Append("</div></body></html>\n").ToString();
            }
            return null;
        }

        static string Search(string query)
        {
            StringBuilder html = new StringBuilder("<html><body><ul class=\"results\">\n");
            foreach (string[] film in Records("film"))
            {
                if (film[2].ToLower().Contains(query.ToLower().Trim()) && query.Trim() != "")
                {
                    html.Append("<li class=\"result\"><a href=\"/mdb/title/" + film[1] + "\">" + Encode(film[2]) + "</a> (" + film[3] + ")</li>\n");
                }
            }
            return html.Append("</ul></body></html>\n").ToString();
        }

        static string Film(string id)
        {
            foreach (string[] film in Records("film"))
            {
                if (film[1] != id) { continue; }
                StringBuilder html = new StringBuilder("<html><body><div class=\"film\">\n");
                html.Append("<h1 class=\"title\">" + Encode(film[2]) + "</h1>\n<span class=\"year\">" + film[3] + "</span>\n");
                html.Append("<span class=\"director\">" + Encode(film[4]) + "</span>\n");
                foreach (string actor in film[5].Split(',')) { html.Append("<span class=\"actor\">" + Encode(actor) + "</span>\n"); }
                html.Append("<span class=\"rating\">" + film[6] + "</span>\n<span class=\"votes\">" + film[7] + "</span>\n");
                html.Append("<p class=\"plot\">" + Encode(film[8]) + "</p>\n");
                return html.Append("</div></body></html>\n").ToString();
            }
            return null;
        }
    }
}
