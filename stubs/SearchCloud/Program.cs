// Stand-in server for the hosted search service: start-up, HTTP plumbing and routing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchCloud
{
    public static class Program
    {
        private static readonly object Gate = new object();
        private static RestApi api;
        private static SolrServer solr;

        public static void Main(string[] args)
        {
            var dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "searchcloud.json");
            var port = args.Length > 1 ? int.Parse(args[1]) : 80;
            api = new RestApi(Json.Parse(File.ReadAllText(dataFile)));
            solr = new SolrServer(api.Apps, port);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("SearchCloud listening on http://127.0.0.1:" + port + "/ with " + dataFile);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var req = new Req(context.Request);
                lock (Gate) reply = Route(req);
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.ToString());
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + reply.Status);
            reply.Send(context.Response);
        }

        private static Reply Route(Req r)
        {
            if (r.Method == "OPTIONS") return new Reply(204, "text/plain", "");
            if (r.Path == "/" || r.Path == "/health") return Reply.Text(200, "SearchCloud stand-in is up");
            if (r.Path.StartsWith("/api/rest/")) return api.Handle(r);
            if (r.Path.StartsWith("/hosted/")) return api.HostedPage(r);
            if (r.Path.StartsWith("/solr/")) return solr.Handle(r, r.Path.Substring(6));
            var shared = Regex.Match(r.Path, @"^/(\d+)/([^/]+)/(emselect|emsuggest)$");
            if (shared.Success) return solr.Shared(r, shared.Groups[1].Value, shared.Groups[2].Value);
            return Reply.Text(404, "Not found: " + r.Path);
        }
    }

    /// <summary>One request, read whole: decoded path, query (plus a form body), body and auth header.</summary>
    public class Req
    {
        public readonly string Method, Path, Body, ContentType;
        public readonly NameValueCollection Q;
        private readonly string authorization;

        public Req(HttpListenerRequest r)
        {
            Method = r.HttpMethod;
            ContentType = r.ContentType ?? "";
            using (var reader = new StreamReader(r.InputStream, Encoding.UTF8)) Body = reader.ReadToEnd();
            var raw = r.RawUrl;
            var q = raw.IndexOf('?');
            Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
            Q = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
            if (ContentType.StartsWith("application/x-www-form-urlencoded")) Q.Add(HttpUtility.ParseQueryString(Body));
            authorization = r.Headers["Authorization"];
        }

        public string Auth(string scheme) =>
            authorization != null && authorization.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(scheme.Length + 1).Trim() : null;

        public string[] Basic()
        {
            try
            {
                var pair = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(Auth("Basic") ?? ""));
                var colon = pair.IndexOf(':');
                return colon < 0 ? null : new[] { pair.Substring(0, colon), pair.Substring(colon + 1) };
            }
            catch (FormatException) { return null; }
        }
    }

    public class Reply
    {
        public readonly int Status;
        public readonly string ContentType, Body;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        public Reply(int status, string contentType, string body) { Status = status; ContentType = contentType; Body = body; }

        public static Reply Text(int status, string text) => new Reply(status, "text/plain; charset=utf-8", text);
        public static Reply Json(int status, JToken body) => new Reply(status, "application/json; charset=utf-8", SearchCloud.Json.Write(body));
        public static Reply Challenge(string realm, string text)
        {
            var reply = Text(401, text);
            reply.Headers["WWW-Authenticate"] = "Basic realm=\"" + realm + "\"";
            return reply;
        }

        public void Send(HttpListenerResponse response)
        {
            var bytes = new UTF8Encoding(false).GetBytes(Body);
            response.StatusCode = Status;
            response.ContentType = ContentType;
            response.Headers["Access-Control-Allow-Origin"] = "*";
            response.Headers["Access-Control-Allow-Headers"] = "Authorization, Content-Type";
            foreach (var header in Headers) response.Headers[header.Key] = header.Value;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    public static class Json
    {
        public const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.FFF'Z'";

        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        public static string Write(JToken token)
        {
            var sw = new StringWriter();
            using (var writer = new JsonTextWriter(sw) { DateFormatString = DateFormat }) token.WriteTo(writer);
            return sw.ToString();
        }
    }
}
