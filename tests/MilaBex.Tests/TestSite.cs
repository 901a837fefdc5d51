using System;
using System.IO;
using Sitecore.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaBex.Tests
{
    /// <summary>
    /// Lays the parts' site files and the tests' own host settings out in the test's base directory (the web root the
    /// module's code resolves its paths against) and boots the stand-in on them.
    /// </summary>
    public static class TestSite
    {
        public static string Root => AppDomain.CurrentDomain.BaseDirectory;

        public static void Reset()
        {
            string repo = Path.GetFullPath(Path.Combine(Root, "..", "..", "..", "..", ".."));
            foreach (string folder in new[] { "App_Config", "App_Data", "Content", "Views", "sitecore" })
                if (Directory.Exists(Path.Combine(Root, folder))) Directory.Delete(Path.Combine(Root, folder), true);
            foreach (string part in Directory.GetDirectories(repo, "00*"))
                Copy(Path.Combine(part, "site"));
            Copy(Path.Combine(repo, "tests", "MilaBex.Tests", "site"));
            ConfigReader.SiteRoot = Root;
        }

        public static string PathOf(string relative) => Path.Combine(Root, relative);

        private static void Copy(string from)
        {
            if (!Directory.Exists(from)) return;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(Root, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
        }
    }
}
