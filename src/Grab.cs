/*
 * Downloads page content for a scraper in three ways: FTP downloads through FtpWebRequest, HTTP(S)
 * requests through HttpWebRequest, or an external downloader program whose output and log files
 * are read back. The HTTP path can send per-target headers and POST data, follow redirects, keep
 * cookies and decompress the body. Each path retries. The site's retry and timeout values replace
 * the global config values whenever they are nonzero. Cookies are kept in m_cookies across calls
 * and between the urls of one call. A certificate callback is installed process-wide before every
 * network attempt.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using System.IO;
using System.Web;
using System.Text;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;

using System.Diagnostics;

namespace LorveTro
{
  class Grab
  {
    /// <summary>
    /// Cookie set carried from one fetch to the next; the constructor replaces this initial
    /// collection with null, and FetchHtmlPage overwrites it with site cookies or with the cookies
    /// captured after a redirect or two-url fetch.
    /// </summary>
    private CookieCollection m_cookies = new CookieCollection();
    /// <summary>
    /// Set only when a redirect repeats to the same address; after that only the constructor resets
    /// it to empty, so one persistent redirect stays reported for the life of the instance.
    /// </summary>
    private string m_redirectionmessage;
    public string RedirectionMessage
    {
      get { return m_redirectionmessage; }
    }
    public Grab()
    {
      // A null set means no cookies are added to requests until a fetch or the site settings
      // supply some.
      m_cookies = null;
      m_redirectionmessage = "";
    }

    /// <summary>
    /// Reaches the framework's internal networking settings section through reflection and sets its
    /// unsafe-header-parsing field, which affects every request in the process; returns false as
    /// soon as the type, section instance or field is not found, and true only after the value was
    /// written.
    /// </summary>
    public static bool SetUseUnsafeHeaderParsing(bool b)
    {
      Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
      if (assembly == null) //.NET 2
        return false;
      Type type = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
      if (type == null) //.NET 2
        return false;
      object section = type.InvokeMember("Section",
      BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
      if (section == null)
        return false;
      FieldInfo fi = type.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
      if (fi == null)
        return false;
      fi.SetValue(section, b);
      return true;
    }

    /// <summary>
    /// Accepts a server certificate only when no SSL policy error was reported; it is assigned to
    /// ServicePointManager, so it applies to all connections in the process.
    /// </summary>
    public static bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
    System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) 
    { 
      return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; 
    }

    /// <summary>
    /// Downloads one file over FTP as text and returns it. The result is an empty string on
    /// failure, and the server's error text on a 404.
    /// </summary>
    public string FetchFtpFile(string url, string target, SiteIni siteini, string type, Config conf, Utils u)
    {
      string content = "";

      int retry  = conf.Retry;
      if (siteini.Retry != 0) { retry  = siteini.Retry; }

      Console.Write(type);

      string username = "";
      string password = "";
      // Credentials come from a header such as "credentials=bob:pw", giving username "bob" and
      // password "pw"; a comma works as separator too, and only the text between the first and
      // second '=' is used.
      foreach (string header in siteini.UrlIndexHeaders)
      {
        if (header.StartsWith("credentials="))
        {
          if (header.Split('=')[1] != "")
          {
            string credentials = header.Split('=')[1];
            username = credentials.Split(new char[] { ',', ':' })[0];
            if (header.Contains(",") || header.Contains(":"))
            {
              password = credentials.Split(new char[] { ',', ':' })[1];
            }
          }
        }
      }

      int retries  = 0;
      // Config timeouts are in seconds; the request timeout needs milliseconds.
      int timeout = conf.TimeOut * 1000;
      if (siteini.TimeOut != 0) { timeout = siteini.TimeOut * 1000; }
      // Repeats until some content arrives or the attempt count reaches the limit, so an empty
      // file is also retried.
      do
      {
        retries++;
        System.Net.FtpWebResponse response = null;
        try
        {
          System.Net.ServicePointManager.ServerCertificateValidationCallback =  new System.Net.Security.RemoteCertificateValidationCallback(Validator); 
          System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)WebRequest.Create(url);

          request.Method   = System.Net.WebRequestMethods.Ftp.DownloadFile;
          request.Credentials = new System.Net.NetworkCredential(username, password);
          request.Timeout = timeout;

          response = (System.Net.FtpWebResponse)request.GetResponse();
          System.IO.Stream responseStream = response.GetResponseStream();

          System.IO.StreamReader reader = new System.IO.StreamReader(responseStream);
          content = reader.ReadToEnd();

          reader.Close();
          response.Close();
        }
        catch (WebException ex)
        {
          string message = ex.Message;
          switch (message)
          {
            // The error text itself becomes the content, and jumping retries to the limit ends the
            // loop at once.
            case "The remote server returned an error: (404) Not Found.":
              {
                content = ex.Message;
                retries = retry;
                break;
              }
            // A timeout is retried immediately, with no pause.
            case "The operation has timed out":
              {
                Console.WriteLine("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
                break;
              }
            // Content stays empty, so the caller receives "" without further attempts.
            case "The remote server returned an error: (550) File unavailable (e.g., file not found, no access).":
              {
                Console.WriteLine("\nError downloading page: File not (yet) available?");
                retries = retry;
                break;
              }
            default :
              {
                // The pause grows with each attempt: with a 30 s timeout, the second failure
                // sleeps 60 s.
                Console.WriteLine("\nError downloading page: " + ex.Message + "\nPausing " + retries + " of " + retry + " times for " + (retries * timeout / 1000) + " seconds before re-try.");
                Thread.Sleep(timeout * retries);
                break;
              }
          }
        }
        catch (Exception ex)
        {
          u.Log("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
          Console.WriteLine("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
        }
        finally
        {
          if (response != null) { response.Close(); }
        }
      } while (content == "" && (retries < retry));
      return content; 
    }

    /// <summary>
    /// Fetches every non-empty url in turn; html is overwritten each time, so only the last
    /// non-empty url's decoded text is returned. When exactly two urls are given, cookies captured
    /// from the first are sent with the second, unless siteini.Cookies replaces them at the start
    /// of the next url.
    /// </summary>
    public string FetchHtmlPage(string[] urls, string target, SiteIni siteini, string type, Config conf, Utils u)
    {
      string html = "";

      foreach (string url in urls)
      {
        if (url != "")
        {
          if (siteini.Cookies != null) { m_cookies = siteini.Cookies; }
          string method = "GET";
          string contenttype = "application/x-www-form-urlencoded";
          string referer = "";
          string postdata = "";
          Encoding encoding = null;
          // The target chooses which site encoding and header list apply: "mdb" reuses the detail
          // encoding without headers, "robots" forces UTF-8, and any other target leaves the
          // encoding null.
          switch (target)
          {
            case "index":
              {
                encoding = siteini.Encoder[0];
                if (siteini.UrlIndexHeaders != null)
                {
                  foreach (string header in siteini.UrlIndexHeaders)
                  {
                    // Referer and postdata are only taken once method=POST has been seen, so
                    // header order matters: a referer listed before the method line is ignored.
                    // The postdata header only triggers reading the separate post-data setting.
                    if (header.StartsWith("method")) { if (header.Split('=')[1] == "POST") { method = "POST"; } }
                    if (header.StartsWith("contenttype")) { contenttype = header.Replace("contenttype=", ""); }
                    if (method == "POST")
                    {
                      if (header.StartsWith("referer")) { referer = header.Replace("referer=", ""); }
                      if (header.StartsWith("postdata")) { postdata = siteini.UrlIndexPostData.Replace("postdata=", ""); }
                    }
                  }
                }
                break;
              }
            case "detail":
              {
                encoding = siteini.Encoder[1];
                if (siteini.ShowUrlHeaders != null)
                {
                  foreach (string header in siteini.ShowUrlHeaders)
                  {
                    if (header.StartsWith("method")) { if (header.Split('=')[1] == "POST") { method = "POST"; } }
                    if (header.StartsWith("contenttype")) { contenttype = header.Replace("contenttype=", ""); }
                    if (method == "POST")
                    {
                      if (header.StartsWith("referer")) { referer = header.Replace("referer=", ""); }
                      if (header.StartsWith("postdata")) { postdata = siteini.ShowUrlPostData.Replace("postdata=", ""); }
                    }
                  }
                }
                break;
              }
            case "subdetail":
              {
                encoding = siteini.Encoder[2];
                if (siteini.IndexSubdetailUrlHeaders != null)
                {
                  foreach (string header in siteini.IndexSubdetailUrlHeaders)
                  {
                    if (header.StartsWith("method")) { if (header.Split('=')[1] == "POST") { method = "POST"; } }
                    if (header.StartsWith("contenttype")) { contenttype = header.Replace("contenttype=", ""); }
                    if (method == "POST")
                    {
                      if (header.StartsWith("referer")) { referer = header.Replace("referer=", ""); }
                      if (header.StartsWith("postdata")) { postdata = siteini.IndexSubdetailUrlPostData.Replace("postdata=", ""); }
                    }
                  }
                }
                break;
              }
            case "mdb":
              {
                encoding = siteini.Encoder[1];
                break;
              }
            case "robots":
              {
                encoding = System.Text.Encoding.GetEncoding("utf-8");
                break;
              }
          }

          int retry  = conf.Retry;
          if (siteini.Retry != 0) { retry  = siteini.Retry; }
          HttpWebRequest    request  = null;
          // A fresh container for each url; it is shared by all retries and redirect rounds of
          // that url, so cookies set on one attempt are sent on the next.
          CookieContainer   cookies  = new CookieContainer();
          Stream            stream   = null;
          HttpWebResponse   response = null;
          bool              relocated= false;
          Uri               previous = null;
          int               retries  = 0;

          Console.Write(type);
          int timeout = conf.TimeOut * 1000;
          if (siteini.TimeOut != 0) { timeout = siteini.TimeOut * 1000; }

          // Each attempt starts as not relocated; the loop runs again while the page is empty and
          // attempts remain, or whenever a redirect was followed.
          do
          {
            retries++;
            relocated = false;
            try
            {
              System.Net.ServicePointManager.ServerCertificateValidationCallback =  new System.Net.Security.RemoteCertificateValidationCallback(Validator); 
              request = (HttpWebRequest)WebRequest.Create(url);

              // A null proxy keeps the default; "automatic" also keeps the request's default
              // (system) proxy, and any other value is treated as host:port.
              if (conf.Proxy != null) // set proxy
              {
                WebProxy proxy = new WebProxy();
                if (conf.Proxy != "automatic")
                {
                  proxy.Address = new Uri("http://" + conf.Proxy);
                  if ((conf.User != null) && (conf.Password != null))
                  {
                    proxy.Credentials = new System.Net.NetworkCredential(conf.User, conf.Password);
                  }
                  request.Proxy = proxy;
                }
              }

              request.UseDefaultCredentials = true;
              // The allowed time grows with the attempt: the third attempt gets three times the
              // base timeout.
              request.Timeout       = retries * timeout;
              request.CookieContainer = cookies;
              request.UserAgent = conf.UserAgent;
              request.Method    = method;
              request.ContentType = contenttype; //application/x-www-form-urlencoded; text/html; charset=utf-8; application/json
              // post
              if (request.Method == "POST")
              {
                // ascii bytecode
                System.Text.ASCIIEncoding encoding2 = new System.Text.ASCIIEncoding();
                // ASCIIEncoding turns any non-ASCII character in the post data into '?'.
                byte[] bytes = encoding2.GetBytes(postdata);
                // header
                request.ContentLength = bytes.Length;
                request.ContentType = contenttype;
                request.Referer = referer;
                // postdata
                Stream newStream = request.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Flush();
                newStream.Close();
                }
              // cookies
              if (m_cookies != null)
              {
                if (m_cookies.Count > 0)
                {
                  // A non-empty kept cookie set is added to the request's container, so it is
                  // kept by the GetCookies call further down with what the server sets.
                  cookies.Add(m_cookies);
                }
              }

              // Called before every request so the relaxed header parsing is in force when the
              // response headers are read.
              SetUseUnsafeHeaderParsing(true);
              response = (HttpWebResponse)request.GetResponse();
              stream = response.GetResponseStream();
              // The read timeout uses the base value, not the per-attempt multiple.
              stream.ReadTimeout = timeout;
              // Address differs from RequestUri when the request followed a redirect. Example: the
              // first attempt lands on /login, so relocated is true; if the retry lands on /login
              // again, previous matches, the warning is set and the loop may stop.
              relocated = (request.RequestUri != request.Address);
              if (previous == request.Address)
              {
                m_redirectionmessage = "url redirection warning : redirection persists, check url settings!";
                relocated = false;
              }
              previous = request.Address;

              if ((relocated) || (urls.Length == 2))
              {
                // Takes the cookies that apply to the requested url, including those just set by
                // the server, for the next url or call.
                m_cookies = cookies.GetCookies(request.RequestUri);
              }

              //decompress body:
              if (response.ContentEncoding.ToLower().Contains("gzip") || (siteini.Compression == "gzip"))
              {
                stream = new GZipStream(stream, CompressionMode.Decompress);
              }
              else if (response.ContentEncoding.ToLower().Contains("deflate") || (siteini.Compression == "deflate"))
              {
                stream = new DeflateStream(stream, CompressionMode.Decompress);
              }

              StreamReader reader = new StreamReader(stream, encoding);
              html = reader.ReadToEnd();
              reader.Close();
            }
            catch (WebException ex)
            {
              // The error response is closed so its connection is released before the next
              // attempt.
              if (ex.Response != null) { ex.Response.Close(); }
              string message = ex.Message;
              // For robots data any web error takes the robots branch: the check is skipped with
              // an empty result and no retry.
              if (target == "robots") { message = "robots"; }
              switch (message)
              {
                case "The remote server returned an error: (404) Not Found.":
                  {
                    // As on the FTP path, the error text is returned as the page and no more
                    // attempts are made.
                    html = ex.Message;
                    retries = retry;
                    break;
                  }
                case "The operation has timed out":
                  {
                    Console.WriteLine("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
                    break;
                  }
                case "robots":
                  {
                    html = "";
                    Console.WriteLine("\nError downloading robots data: " + ex.Message);
                    Console.WriteLine("skipped robots check");
                    u.Log("\nError downloading robots data: " + ex.Message);
                    u.Log("skipped robots check");
                    retries = retry;
                    break;
                  }
                default :
                  {
                    Console.WriteLine("\nError downloading page: " + ex.Message + "\nPausing " + retries + " of " + retry + " times for " + (retries * timeout / 1000) + " seconds before re-try.");
                    // The pause before the next attempt grows linearly, as on the FTP path.
                    Thread.Sleep(timeout * retries);
                    break;
                  }
              }
            }
            catch (Exception ex)
            {
              u.Log("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
              Console.WriteLine("\nError downloading page: " + ex.Message + " (" + (retries * timeout / 1000) + "sec)" + "\nRetry " + retries + " of " + retry + " times");
            }
            finally
            {
              // Nulling the response keeps the next attempt's finally block from closing it again.
              if (response != null) { response.Close(); response = null; }
            }
          } while (((html == "") && (retries < retry)) || relocated);
        }
        // Entities are decoded once per url, after all attempts, including a returned 404 message.
        html = HttpUtility.HtmlDecode(html);
      }
      return html;
    }

    /// <summary>
    /// Fetches a page by running a batch file from the config log folder, then reads its output
    /// file with the site encoding and scans its log for errors. The index flag picks the index or
    /// detail encoding.
    /// </summary>
    public string FetchHtmlPageWithWget(string url, bool index, SiteIni siteini, string type, Config conf)
    {
      string html = "";

      if (url != "")
      {
        Console.Write(type);
        Encoding encoding = null;
        if (index) { encoding = siteini.Encoder[0]; }
      else { encoding = siteini.Encoder[1]; }

      int retry  = conf.Retry;
      string Retry = retry.ToString();
      // The batch file receives retry count and timeout as text, with the timeout in seconds.
      if (siteini.Retry != 0) { Retry = siteini.Retry.ToString(); }

      string datPath = conf.ConfigIniLogPath + "wget.dat";
      string logPath = conf.ConfigIniLogPath + "wget.log";

      int timeout = conf.TimeOut;
      string timeOut = timeout.ToString();
      if (siteini.TimeOut != 0) { timeOut = siteini.TimeOut.ToString(); }

      string proxy = conf.Proxy;
      // The system proxy for the url is reduced to host:port, and only the first character after
      // the last colon is parsed as a port. For "proxy:8080" this gives 8, so the proxy is kept;
      // when no non-zero digit is found, "none" is passed instead.
      if (proxy == "automatic")
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        IWebProxy systemproxy = request.Proxy;
        proxy = systemproxy.GetProxy(request.RequestUri).ToString();
        proxy = proxy.Replace("http://","").Replace("/","");
        int port = 0;
        try { int.TryParse(proxy.Substring(proxy.LastIndexOf(":") + 1, 1), out port); } catch {};
        if (port <= 0) { proxy = "none"; }
      }

      // Embedded quotes become %22 so the whole url stays one quoted argument.
      string quotedUrl = "\"" + url.Replace("\"", "%22") + "\"";
      string arguments = quotedUrl + " " + conf.ConfigIniLogPath + " " + proxy + " " + Retry + " " + timeOut; 
      string cookie = "none";
      // The positional argument order is url, folder, proxy, retries, timeout, and an optional
      // --load-cookies with a path inside the same folder.
      if (siteini.LoadCookie != null) { cookie = conf.ConfigIniLogPath + siteini.LoadCookie; arguments = quotedUrl + " " + conf.ConfigIniLogPath + " " + proxy + " " + Retry + " " + timeOut + " --load-cookies " + cookie; }
      // Leftover output and log files are removed first so an earlier page or error is not read
      // back.
      try { File.Delete(datPath); } catch {}
      try { File.Delete(logPath); } catch {}

      Process downloader = new Process();
      downloader.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      downloader.StartInfo.FileName = conf.ConfigIniLogPath + "wget.bat";
      downloader.StartInfo.Arguments = arguments; 
      downloader.Start();
      downloader.WaitForExit();
        
      bool downloaded = false; 
      string log  = ""; 
      string errormessage = "";
      int retries = 0;

      downloaded = false;
        // The tool has ended, so the output file is read once it is there; without it the page
        // stays empty.
        do
        {
          try
         {
            html = File.ReadAllText(conf.ConfigIniLogPath + "wget.dat", encoding);
            downloaded = true;
          }
          catch  
          {
          }
        } while (!downloaded && File.Exists(datPath));
      downloader.Close();
      // File.Delete does not throw when the file is already gone, so this is harmless after a
      // failed download.
      File.Delete(datPath);

      if (File.Exists(logPath)) { log = File.ReadAllText(logPath); }
      // Only one message is chosen, checked in this order: "ERROR", then host resolution, then
      // timeout. For a timeout the ten characters from the last "try:" are read, and the number
      // between ": " and ")" gives the retry count, e.g. "try: 3)" yields 3.
      if (log.Contains("ERROR")) { errormessage = "\nError downloading page: " + log.Substring(log.IndexOf("ERROR")).Trim(); }
      else if (log.Contains("unable to resolve host address")) { errormessage = "\nError downloading page: " + log.Substring(log.IndexOf("unable to resolve host address")).Trim(); }
      else if (log.Contains("Connection timed out")) { string s = log.Substring(log.LastIndexOf("try:"), 10); int t = s.IndexOf(": "); retries = int.Parse(s.Substring(t + 2, s.IndexOf(")") - t - 2)); s = retries.ToString(); errormessage = "\nConnection timed out, retried " + s + " time(s)"; }
      string msg = "";
      // An empty page always ends as " : failed", even after a retry count was found.
      if (retries > 0) { if (html != null) { msg = " : succes"; } }
      if (html == "") { msg = " : failed"; }
 
      if (errormessage != "") {Console.WriteLine(errormessage + msg);}

      html = HttpUtility.HtmlDecode(html);
      }
      return html; 
    }

    //debug
    public string FetchHtmlPageWithWget(string url, bool index, SiteIni siteini, string type, Config conf, string dummy)
    {
      string html = "";

      if (url != "")
      {
        Console.Write(type);
        Encoding encoding = null;
        if (index) { encoding = siteini.Encoder[0]; }
        else       { encoding = siteini.Encoder[1]; }
  
        int retry  = conf.Retry;
        string Retry = retry.ToString();
        if (siteini.Retry != 0) { Retry = siteini.Retry.ToString(); }

        string datPath = conf.ConfigIniLogPath + "wget.dat";
        string logPath = conf.ConfigIniLogPath + "wget.log";

        int timeout = conf.TimeOut;
        string timeOut = timeout.ToString();
        if (siteini.TimeOut != 0) { timeOut = siteini.TimeOut.ToString(); }

        string proxy = conf.Proxy;
        if (proxy == "automatic")
        {
          HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
          IWebProxy systemproxy = request.Proxy;
          proxy = systemproxy.GetProxy(request.RequestUri).ToString();
          proxy = proxy.Replace("http://","").Replace("/","");
          int port = 0;
          // Unlike the other overload, this port check is not inside a try block.
          int.TryParse(proxy.Substring(proxy.LastIndexOf(":") + 1, 1), out port);
          if (port <= 0) { proxy = "none"; }
        }

        // Here the proxy, log file and output file are passed as named options; only the proxy and
        // the optional cookie file come from settings.
        string arguments = "--execute=http_proxy=" + proxy + " \"" + url.Replace("\"", "%22") + "\" --output-file=" + conf.ConfigIniLogPath + "wget.log --output-document=" + conf.ConfigIniLogPath + "wget.dat";
        string cookie = "none";
        if (siteini.LoadCookie != null) { cookie = conf.ConfigIniLogPath + siteini.LoadCookie; arguments = arguments + " --load-cookies " + cookie; }

        try { File.Delete(datPath); } catch {}
        try { File.Delete(logPath); } catch {}

        Process downloader = new Process();
        downloader.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        downloader.StartInfo.FileName = conf.ConfigIniLogPath + "wget.exe";
        downloader.StartInfo.Arguments = arguments;
        downloader.Start();
        // Where files are not locked while written (Linux), the output is complete only once the
        // tool has ended.
        downloader.WaitForExit();
    
        bool downloaded = false; 
        string log  = ""; 
        string errormessage = "";
        int retries = 0;

        downloaded = false;
        // Stops once the output file is read, or as soon as the file no longer exists, leaving the
        // page empty.
        do
        {
          try
         {
            html = File.ReadAllText(conf.ConfigIniLogPath + "wget.dat", encoding);
            downloaded = true;
          }
          catch  
          {
          }
        } while (!downloaded && File.Exists(datPath));
        downloader.Close();
        File.Delete(datPath);

        if (File.Exists(logPath)) { log = File.ReadAllText(logPath); }
        // The same log scan as the batch-file variant, with the same priority order and
        // retry-count parsing.
        if (log.Contains("ERROR")) { errormessage = "\nError downloading page: " + log.Substring(log.IndexOf("ERROR")).Trim(); }
        else if (log.Contains("unable to resolve host address")) { errormessage = "\nError downloading page: " + log.Substring(log.IndexOf("unable to resolve host address")).Trim(); }
        else if (log.Contains("Connection timed out")) { string s = log.Substring(log.LastIndexOf("try:"), 10); int t = s.IndexOf(": "); retries = int.Parse(s.Substring(t + 2, s.IndexOf(")") - t - 2)); s = retries.ToString(); errormessage = "\nConnection timed out, retried " + s + " time(s)"; }
        string msg = "";
        if (retries > 0) { if (html != null) { msg = " : succes"; } }
        if (html == "") { msg = " : failed"; }
 
        if (errormessage != "") {Console.WriteLine(errormessage + msg);}

        html = HttpUtility.HtmlDecode(html);
      }
      return html; 
    }
  }
}
