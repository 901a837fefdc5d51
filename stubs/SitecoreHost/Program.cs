// Stand-in for the host (Sitecore's web application): assembles the site folder, boots it and serves it on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace SitecoreHost
{
    public static class Program
    {
        /// <summary>SitecoreHost.exe [port (8080)] [site folder (&lt;repo&gt;/.site)]</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string repo = Path.GetFullPath(bin);
            while (repo != null && !File.Exists(Path.Combine(repo, "MilaBex.sln"))) repo = Path.GetDirectoryName(repo);
            if (repo == null) throw new InvalidOperationException("MilaBex.sln not found above " + bin);
            string site = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(repo, ".site"));
            // The site folder is deleted and rebuilt from the repository's site/ folders and bin/
            // at every start, unlike a deployed host, whose web root stays between starts.
            Assemble(repo, site, bin);

            var bridge = (Bridge)ApplicationHost.CreateApplicationHost(typeof(Bridge), "/", site);
            bridge.Boot(site);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("SitecoreHost serving " + site + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(bridge, context, port));
            }
        }

        /// <summary>A fresh site folder: each numbered part's site/ files, the host's own site/ files, and bin/.</summary>
        private static void Assemble(string repo, string site, string bin)
        {
            string marker = Path.Combine(site, ".sitecorehost");
            if (Directory.Exists(site))
            {
                if (!File.Exists(marker) && Directory.EnumerateFileSystemEntries(site).Any())
                    throw new InvalidOperationException(site + " is not a folder this host assembled; not overwriting it.");
                Directory.Delete(site, true);
            }
            var sources = Directory.GetDirectories(repo).Where(d => char.IsDigit(Path.GetFileName(d)[0])).OrderBy(d => d)
                .Select(d => Path.Combine(d, "site")).Concat(new[] { Path.Combine(repo, "stubs", "SitecoreHost", "site") });
            foreach (string source in sources.Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    Copy(file, Path.Combine(site, file.Substring(source.Length + 1)));
            foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "SitecoreHost.exe")))
                Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
            File.WriteAllText(marker, "Assembled by SitecoreHost at each start.\n");
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
        }

        private static void Serve(Bridge bridge, HttpListenerContext context, int port)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var reply = bridge.Process(new Request
                {
                    Method = request.HttpMethod,
                    RawUrl = request.RawUrl,
                    Headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray(),
                    Body = body.ToArray(),
                    Port = port,
                });
                response.StatusCode = reply.Status;
                foreach (string[] h in reply.Headers)
                {
                    if (h[0].Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = h[1];
                    else if (h[0].Equals("Location", StringComparison.OrdinalIgnoreCase)) response.RedirectLocation = h[1];
                    else if (!new[] { "Content-Length", "Transfer-Encoding", "Connection", "Keep-Alive" }.Contains(h[0], StringComparer.OrdinalIgnoreCase))
                        response.Headers.Add(h[0], h[1]);
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                response.StatusCode = 500;
            }
            Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " -> " + response.StatusCode);
            response.Close();
        }
    }
}
