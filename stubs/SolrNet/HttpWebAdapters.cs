// Stand-in for SolrNet's HttpWebAdapters: thin wrappers over HttpWebRequest, with a Basic-auth request factory.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HttpWebAdapters
{
    public enum HttpWebRequestMethod { GET, POST, HEAD }

    public interface IHttpWebRequestFactory
    {
        IHttpWebRequest Create(Uri url);
    }

    public interface IHttpWebRequest
    {
        HttpWebRequestMethod Method { get; set; }
        string ContentType { get; set; }
        long ContentLength { get; set; }
        Version ProtocolVersion { get; set; }
        bool KeepAlive { get; set; }
        int Timeout { get; set; }
        WebHeaderCollection Headers { get; }
        Stream GetRequestStream();
        IHttpWebResponse GetResponse();
    }

    public interface IHttpWebResponse : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        WebHeaderCollection Headers { get; }
        Stream GetResponseStream();
    }

    public class HttpWebRequestFactory : IHttpWebRequestFactory
    {
        // Any user:pass@ in the address is dropped from the request URI; authentication travels in headers.
        public virtual IHttpWebRequest Create(Uri url)
        {
            if (!string.IsNullOrEmpty(url.UserInfo))
                url = new UriBuilder(url) { UserName = string.Empty, Password = string.Empty }.Uri;
            return new HttpWebRequestAdapter((HttpWebRequest)WebRequest.Create(url));
        }
    }

    public class BasicAuthHttpWebRequestFactory : HttpWebRequestFactory
    {
        private readonly string authorization;

        public BasicAuthHttpWebRequestFactory(string username, string password)
        {
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public override IHttpWebRequest Create(Uri url)
        {
            IHttpWebRequest request = base.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = authorization;
            return request;
        }
    }

    internal sealed class HttpWebRequestAdapter : IHttpWebRequest
    {
        private readonly HttpWebRequest request;

        public HttpWebRequestAdapter(HttpWebRequest request) { this.request = request; }

        public HttpWebRequestMethod Method
        {
            get => (HttpWebRequestMethod)Enum.Parse(typeof(HttpWebRequestMethod), request.Method);
            set => request.Method = value.ToString();
        }

        public string ContentType { get => request.ContentType; set => request.ContentType = value; }
        public long ContentLength { get => request.ContentLength; set => request.ContentLength = value; }
        public Version ProtocolVersion { get => request.ProtocolVersion; set => request.ProtocolVersion = value; }
        public bool KeepAlive { get => request.KeepAlive; set => request.KeepAlive = value; }
        public int Timeout { get => request.Timeout; set => request.Timeout = request.ReadWriteTimeout = value; }
        public WebHeaderCollection Headers => request.Headers;
        public Stream GetRequestStream() => request.GetRequestStream();
        public IHttpWebResponse GetResponse() => new HttpWebResponseAdapter((HttpWebResponse)request.GetResponse());
    }

    internal sealed class HttpWebResponseAdapter : IHttpWebResponse
    {
        private readonly HttpWebResponse response;

        public HttpWebResponseAdapter(HttpWebResponse response) { this.response = response; }

        public HttpStatusCode StatusCode => response.StatusCode;
        public WebHeaderCollection Headers => response.Headers;
        public Stream GetResponseStream() => response.GetResponseStream();
        public void Dispose() => response.Dispose();
    }
}
