/*
 * Starts the built executable under mono as a child process. It checks how the program handles a
 * missing folder and a malformed config, judged by the exit code, the console text and the log
 * file.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LorveTro.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Runs LorveTro.exe under mono as a user does, returning its exit code and console text.
        /// </summary>
        internal static int Run(string folder, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "LorveTro.exe \"" + folder + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Uses the test assembly's folder as the working directory, so the relative
            // LorveTro.exe is found next to it.
            start.WorkingDirectory = Path.GetDirectoryName(new System.Uri(typeof(StartTests).Assembly.CodeBase).LocalPath);
            using (Process p = Process.Start(start))
            {
                // Reads all output before WaitForExit. Waiting first could block if the child
                // fills the redirected pipe.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void MissingFolderStopsWithExitCode1()
        {
            string output;
            Assert.Equal(1, Run("/no/such/folder", out output));
            Assert.Contains("/no/such/folder/ doesn't exist!", output);
        }

        [Fact]
        public void CorruptConfigIsReportedAndLogged()
        {
            // The trailing slash matters because files are addressed by appending names to this
            // path.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            Directory.CreateDirectory(folder);
            // The filename element is never closed, so reading this config fails with an XML
            // error.
            File.WriteAllText(folder + "LorveTro++.config.xml", "<settings><filename>guide.xml</settings>");
            string output;
            Run(folder, out output);
            Assert.Contains("Error while reading - LorveTro++.config.xml - check existance and/or format", output);
            string log = File.ReadAllText(folder + "LorveTro++.log.txt");
            Assert.Contains("Exception details: System.Xml.XmlException", log);
        }
    }
}
