// Stand-in for SolrNet's connection layer: real HTTP GET/POST to a Solr server through an IHttpWebRequestFactory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HttpWebAdapters;
using SolrNet.Exceptions;

namespace SolrNet
{
    public interface ISolrConnection
    {
        string Get(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters);
        string Post(string relativeUrl, string s);
        string PostStream(string relativeUrl, string contentType, Stream content, IEnumerable<KeyValuePair<string, string>> getParameters);
    }
}

namespace SolrNet.Impl
{
    public class SolrCacheEntity
    {
        public SolrCacheEntity(string url, string eTag, string data) { Url = url; ETag = eTag; Data = data; }
        public string Url { get; }
        public string ETag { get; }
        public string Data { get; }
    }

    public interface ISolrCache
    {
        SolrCacheEntity this[string url] { get; }
        void Add(SolrCacheEntity entity);
    }

    public class NullCache : ISolrCache
    {
        public SolrCacheEntity this[string url] => null;
        public void Add(SolrCacheEntity entity) { }
    }

    public class SolrConnection : ISolrConnection
    {
        public SolrConnection(string serverUrl)
        {
            ServerURL = serverUrl ?? throw new ArgumentNullException(nameof(serverUrl));
        }

        public string ServerURL { get; set; }

        /// <summary>Request timeout in milliseconds; -1 waits without limit, 0 keeps the framework default.</summary>
        public int Timeout { get; set; } = -1;

        public ISolrCache Cache { get; set; } = new NullCache();

        public IHttpWebRequestFactory HttpWebRequestFactory { get; set; } = new HttpWebAdapters.HttpWebRequestFactory();

        public virtual string Get(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            Uri uri = BuildUri(relativeUrl, parameters);
            IHttpWebRequest request = CreateRequest(uri, HttpWebRequestMethod.GET);
            SolrCacheEntity cached = Cache?[uri.ToString()];
            if (cached?.ETag != null)
                request.Headers[HttpRequestHeader.IfNoneMatch] = cached.ETag;
            try
            {
                return Send(request, null, uri);
            }
            catch (SolrConnectionException e) when (cached != null && (e.InnerException as WebException)?.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.NotModified)
            {
                return cached.Data;
            }
        }

        public virtual string Post(string relativeUrl, string s)
        {
            using (var content = new MemoryStream(new UTF8Encoding(false).GetBytes(s ?? string.Empty)))
                return PostStream(relativeUrl, "text/xml; charset=utf-8", content, null);
        }

        public virtual string PostStream(string relativeUrl, string contentType, Stream content, IEnumerable<KeyValuePair<string, string>> getParameters)
        {
            Uri uri = BuildUri(relativeUrl, getParameters);
            IHttpWebRequest request = CreateRequest(uri, HttpWebRequestMethod.POST);
            request.ContentType = contentType;
            if (content.CanSeek)
                request.ContentLength = content.Length - content.Position;
            return Send(request, content, uri);
        }

        /// <summary>Appends the relative URL (which may carry its own query) to the server URL's path, then the parameters; user info is left out.</summary>
        protected Uri BuildUri(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            string path = relativeUrl ?? string.Empty, query = null;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            var builder = new UriBuilder(ServerURL) { UserName = string.Empty, Password = string.Empty };
            builder.Path = builder.Path.TrimEnd('/') + (path.Length == 0 || path.StartsWith("/") ? path : "/" + path);
            IEnumerable<string> pairs = (parameters ?? Enumerable.Empty<KeyValuePair<string, string>>())
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty));
            if (!string.IsNullOrEmpty(query))
                pairs = new[] { query }.Concat(pairs);
            string queryString = string.Join("&", pairs);
            return new Uri(builder.Uri.GetLeftPart(UriPartial.Path) + (queryString.Length > 0 ? "?" + queryString : string.Empty));
        }

        private IHttpWebRequest CreateRequest(Uri uri, HttpWebRequestMethod method)
        {
            IHttpWebRequest request = HttpWebRequestFactory.Create(uri);
            request.Method = method;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            if (Timeout != 0)
                request.Timeout = Timeout;
            return request;
        }

        private string Send(IHttpWebRequest request, Stream content, Uri uri)
        {
            try
            {
                if (content != null)
                    using (Stream requestStream = request.GetRequestStream())
                        content.CopyTo(requestStream);
                using (IHttpWebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8, true))
                {
                    string data = reader.ReadToEnd();
                    string eTag = response.Headers[HttpResponseHeader.ETag];
                    if (request.Method == HttpWebRequestMethod.GET && eTag != null)
                        Cache?.Add(new SolrCacheEntity(uri.ToString(), eTag, data));
                    return data;
                }
            }
            catch (WebException e)
            {
                throw new SolrConnectionException(e, uri.ToString());
            }
        }
    }
}

namespace SolrNet.Exceptions
{
    public class SolrNetException : Exception
    {
        public SolrNetException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>A failed HTTP exchange with Solr; the message carries Solr's response body when there is one.</summary>
    public class SolrConnectionException : SolrNetException
    {
        public SolrConnectionException(string message, Exception innerException = null, string url = null) : base(message, innerException)
        {
            Url = url;
        }

        public SolrConnectionException(WebException innerException, string url = null)
            : this(BuildMessage(innerException, url), innerException, url)
        {
        }

        public string Url { get; }

        private static string BuildMessage(WebException e, string url)
        {
            string body = null;
            try
            {
                Stream stream = e.Response?.GetResponseStream();
                if (stream != null)
                    using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                        body = reader.ReadToEnd();
            }
            catch (Exception)
            {
                // The body is only informative; the status line is kept in any case.
            }
            string status = (e.Response as HttpWebResponse) != null ? " (HTTP " + (int)((HttpWebResponse)e.Response).StatusCode + ")" : string.Empty;
            return "Solr request" + (url != null ? " to " + url : string.Empty) + " failed" + status + ": " + e.Message
                + (string.IsNullOrEmpty(body) ? string.Empty : Environment.NewLine + body);
        }
    }
}
