using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LorveTro.Tests
{
    /// <summary>
    /// A temporary copy of example/ whose inis point at a stand-in listing site started on a free
    /// port, with its own copy of the site's data file.
    /// </summary>
    internal class Site : IDisposable
    {
        public readonly string Folder;
        public readonly string Data;
        public readonly int Port;
        private readonly System.Collections.Generic.List<Process> servers = new System.Collections.Generic.List<Process>();

        internal static string BinFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Site).Assembly.CodeBase).LocalPath); }
        }

        public Site()
        {
            // Four levels above the test binary's folder are taken as the repository root.
            string repository = Path.GetFullPath(Path.Combine(BinFolder, "..", "..", "..", ".."));
            string root = Path.Combine(Path.GetTempPath(), "lorvetro-" + Path.GetRandomFileName());
            // The trailing slash matters because Edit, Log and Guide append file names directly to
            // Folder.
            Folder = Path.Combine(root, "example") + "/";
            Data = Path.Combine(root, "listings.txt");
            Port = FreePort();
            foreach (string file in Directory.GetFiles(Path.Combine(repository, "example"), "*", SearchOption.AllDirectories))
            {
                // Cutting the source prefix plus its separator leaves the path relative to
                // example/, which is then rooted under Folder.
                string copy = Folder + file.Substring(Path.Combine(repository, "example").Length + 1);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // Every file is read and rewritten as text so the copied inis reach the stub on
                // its chosen port.
                File.WriteAllText(copy, File.ReadAllText(file).Replace("127.0.0.1:8750", "127.0.0.1:" + Port));
            }
            File.Copy(Path.Combine(repository, "stubs", "ListingSite", "listings.txt"), Data);
            Start("mono", "\"" + Path.Combine(BinFolder, "ListingSite.exe") + "\" " + Port + " \"" + Data + "\"", Port);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port, and the listener is stopped so the
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>
        /// Starts a server that the run needs, and waits until it takes connections on port.
        /// </summary>
        public void Start(string file, string arguments, int port)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Process server = Process.Start(start);
            // Both streams are drained asynchronously and discarded, so the child cannot block on
            // a full pipe buffer.
            server.OutputDataReceived += (sender, e) => { };
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            servers.Add(server);
            // This waits at most about 10 seconds (100 tries of 100 ms each), and on timeout it
            // returns without an error.
            for (int i = 0; i < 100; i++)
            {
                try { using (TcpClient client = new TcpClient("127.0.0.1", port)) { break; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Replaces text in a file of the folder, for example a setting of the config.
        /// </summary>
        public void Edit(string file, string text, string replacement)
        {
            // A name starting with "/" is used as an absolute path, and any other name is taken
            // relative to Folder.
            string path = file.StartsWith("/") ? file : Folder + file;
            string content = File.ReadAllText(path);
            // Throwing here stops a mistyped setting from leaving the file silently unchanged.
            if (!content.Contains(text)) { throw new ArgumentException(text + " not in " + path); }
            File.WriteAllText(path, content.Replace(text, replacement));
        }

        public string Run()
        {
            string output;
            StartTests.Run(Folder, out output);
            return output;
        }

        public string Log { get { return File.ReadAllText(Folder + "LorveTro++.log.txt"); } }

        public System.Xml.XmlDocument Guide(string name = "guide.xml")
        {
            System.Xml.XmlDocument guide = new System.Xml.XmlDocument();
            guide.Load(Folder + name);
            return guide;
        }

        /// <summary>
        /// The XMLTV time of today (plus days) at the given hour and minute, at the site's +0000.
        /// </summary>
        public static string Time(int days, string hourminute)
        {
            // For example, Time(1, "06:30") gives tomorrow's local date as yyyyMMdd followed by
            // "063000 +0000".
            return DateTime.Today.AddDays(days).ToString("yyyyMMdd") + hourminute.Replace(":", "") + "00 +0000";
        }

        public void Dispose()
        {
            foreach (Process server in servers)
            {
                // Kill throws InvalidOperationException when the process has already exited, and
                // that case is ignored.
                try { server.Kill(); } catch (InvalidOperationException) { }
            }
        }
    }
}
