/*
 * Runs the updater end to end under mono in a new temporary folder, with a local HTTP listener
 * that answers its single request with the given zip or a 404. While the updater runs, xdotool and
 * xclip copy the text of each open message box and press Return to close it. Afterwards the helper
 * checks that the launched program ran and that update.zip is gone. The first test checks replaced
 * and added files and the completion message, and the second checks that a 404 or a non-zip body
 * leaves data.txt unchanged.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AutoUpdater
{
    public class UpdateTests
    {
        // Run the updater as the README starts it, in a new app folder, against a zip served here (404 when null);
        // shown gets the text of each message box, copied with Ctrl+C before Return closes it
        static string RunUpdater(byte[] zip, out string shown)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "data.txt"), "old");
            // The path of the program the updater starts is built from the folder and a string
            // from LicenseVerifier; it is written as a shell script that creates "started" in its
            // working directory, which proves it was run.
            string program = folder + Licensing.Verification.LicenseVerifier.ReadStringAt(228);
            File.WriteAllText(program, "#!/bin/sh\ntouch started\n");
            Process.Start("chmod", "+x " + program).WaitForExit();

            // Binding to port 0 lets the system pick a free port, which is released again so that
            // HttpListener can take it.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Only one context is awaited, so only the first request gets an answer.
            listener.GetContextAsync().ContinueWith(delegate (Task<HttpListenerContext> request)
            {
                HttpListenerResponse response = request.Result.Response;
                if (zip == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    response.OutputStream.Write(zip, 0, zip.Length);
                }
                response.Close();
            });

            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\" " + url + "update.zip");
            info.UseShellExecute = false;
            info.WorkingDirectory = folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            shown = "";
            using (Process updater = Process.Start(info))
            {
                // Each turn waits up to a second, so polling lasts at most 60 seconds and reads at
                // most 60 message boxes.
                for (int i = 0; i < 60 && !updater.WaitForExit(1000); i++)
                {
                    ProcessStartInfo keys = new ProcessStartInfo("sh", "-c \"xdotool key ctrl+c; sleep 0.3; timeout 2 xclip -o -selection clipboard; xdotool key Return\"");
                    keys.UseShellExecute = false;
                    keys.RedirectStandardOutput = true;
                    using (Process copy = Process.Start(keys))
                    {
                        shown += copy.StandardOutput.ReadToEnd();
                    }
                }
                // If the updater is still running after the polling, the test fails.
                Assert.True(updater.HasExited);
            }
            listener.Stop();
            // Waits up to 5 seconds (50 times 100 ms), since the started script may finish after
            // the updater has exited.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(folder, "started")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(folder, "started")));
            // The downloaded zip must be deleted after both success and failure.
            Assert.False(File.Exists(Path.Combine(folder, "update.zip")));
            return folder;
        }

        [Fact]
        public void UpdateReplacesFilesAndStartsTheProgram()
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                // The entry "sub/new.txt" checks that the updater creates missing subfolders.
                foreach (string name in new string[] { "data.txt", "sub/new.txt" })
                {
                    using (Stream entry = archive.CreateEntry(name).Open())
                    {
                        entry.Write(Encoding.ASCII.GetBytes("new"), 0, 3);
                    }
                }
            }

            string shown;
            string folder = RunUpdater(zip.ToArray(), out shown);

            Assert.Contains("Update complete.", shown);
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "data.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "sub", "new.txt")));
        }

        [Fact]
        public void FailedDownloadOrUnzipShowsTheErrorLeavesTheFolderAndStartsTheProgram()
        {
            string shown;
            string folder = RunUpdater(null, out shown);

            // With no zip, the listener returns 404, and that status must appear in the shown
            // error text.
            Assert.Contains("(404)", shown);
            Assert.DoesNotContain("Update complete.", shown);
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "data.txt")));

            // This body downloads normally but cannot be opened as a zip, so it tests the unzip
            // failure.
            folder = RunUpdater(Encoding.ASCII.GetBytes("not a zip"), out shown);

            Assert.DoesNotContain("Update complete.", shown);
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "data.txt")));
        }
    }
}
