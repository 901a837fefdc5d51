using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace MilaBex.Tests
{
    /// <summary>
    /// The test environment's search service: the SearchCloud stand-in on port 80 (the module drops the port from Solr
    /// addresses), started for the tests that need it unless one already answers.
    /// </summary>
    public sealed class SearchCloudFixture : IDisposable
    {
        private readonly Process process;

        public SearchCloudFixture()
        {
            if (IsUp()) return;
            string exe = Path.GetFullPath(Path.Combine(TestSite.Root, "..", "..", "..", "..", "..", "stubs", "SearchCloud", "bin", "Debug", "net48", "SearchCloud.exe"));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !IsUp(); i++) Thread.Sleep(200);
        }

        private static bool IsUp()
        {
            try { using (var client = new WebClient()) return client.DownloadString("http://127.0.0.1/health").Length > 0; }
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
