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
        private readonly Process stub;

        internal static string BinFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Site).Assembly.CodeBase).LocalPath); }
        }

        public Site()
        {
            string repository = Path.GetFullPath(Path.Combine(BinFolder, "..", "..", "..", ".."));
            string root = Path.Combine(Path.GetTempPath(), "lorvetro-" + Path.GetRandomFileName());
            Folder = Path.Combine(root, "example") + "/";
            Data = Path.Combine(root, "listings.txt");
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            foreach (string file in Directory.GetFiles(Path.Combine(repository, "example"), "*", SearchOption.AllDirectories))
            {
                string copy = Folder + file.Substring(Path.Combine(repository, "example").Length + 1);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.WriteAllText(copy, File.ReadAllText(file).Replace("127.0.0.1:8750", "127.0.0.1:" + Port));
            }
            File.Copy(Path.Combine(repository, "stubs", "ListingSite", "listings.txt"), Data);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "ListingSite.exe") + "\" " + Port + " \"" + Data + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            stub = Process.Start(start);
            stub.OutputDataReceived += (sender, e) => { };
            stub.BeginOutputReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (TcpClient client = new TcpClient("127.0.0.1", Port)) { break; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Replaces text in a file of the folder, for example a setting of the config.
        /// </summary>
        public void Edit(string file, string text, string replacement)
        {
            string path = file.StartsWith("/") ? file : Folder + file;
            string content = File.ReadAllText(path);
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
            return DateTime.Today.AddDays(days).ToString("yyyyMMdd") + hourminute.Replace(":", "") + "00 +0000";
        }

        public void Dispose()
        {
            try { stub.Kill(); } catch (InvalidOperationException) { }
        }
    }
}
