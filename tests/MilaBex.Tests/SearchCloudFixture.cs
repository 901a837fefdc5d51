using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace MilaBex.Tests
{
    /// <summary>
    /// The test environment's search service: the SearchCloud stand-in on port 80 (the port its apps' endpoints name),
    /// started for the tests that need it unless one already answers.
    /// </summary>
    public sealed class SearchCloudFixture : IDisposable
    {
        private readonly Process process;

        public SearchCloudFixture()
        {
            if (!IsUp(80)) process = Start(80);
        }

        /// <summary>Starts a SearchCloud with its own data file on the given port and waits until it answers.</summary>
        internal static Process Start(int port)
        {
            string folder = Path.GetFullPath(Path.Combine(TestSite.Root, "..", "..", "..", "..", "..", "stubs", "SearchCloud", "bin", "Debug", "net48"));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "SearchCloud.exe") + "\" \"" + Path.Combine(folder, "searchcloud.json") + "\" " + port)
                { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !IsUp(port); i++) Thread.Sleep(200);
            return process;
        }

        private static bool IsUp(int port)
        {
            try { using (var client = new WebClient()) return client.DownloadString("http://127.0.0.1:" + port + "/health").Length > 0; }
            catch (WebException) { return false; }
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited) process.Kill();
        }
    }

    [CollectionDefinition("SearchCloud")]
    public class SearchCloudCollection : ICollectionFixture<SearchCloudFixture> { }
}
