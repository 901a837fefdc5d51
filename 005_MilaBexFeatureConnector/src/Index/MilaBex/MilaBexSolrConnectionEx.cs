/*
 * Wraps a SolrNet connection so that reads can go out as form-encoded POST bodies instead of GET
 * query strings, and adds basic authentication from credentials embedded in the server URL. The
 * constructor parses the credentials once and fixes the GET-or-POST choice, which Get then checks
 * on each call. GetPost reads ServerURL on every request, so a URL set through the interface
 * property applies to both paths.
 */
namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using HttpWebAdapters;
    using Sitecore.ContentSearch.SolrNetExtension;
    using SolrNet;
    using SolrNet.Exceptions;
    using SolrNet.Impl;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;

    /// <summary>
    /// MilaBex extension for solr connections
    /// </summary>
    public class MilaBexSolrConnectionEx : SolrConnection, ISolrConnectionEx
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexSolrConnectionEx" /> class using the given server URL.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="usePostConnection">If <c>true></c> the POST requests will be made when querying the SOLR API. Default is <c>false</c>.</param>
        public MilaBexSolrConnectionEx(string serverUrl, bool usePostConnection = false) : base(serverUrl)
        {
            _usePostConnection = usePostConnection;
            string[] credentials = this.ExtractUsernameAndPasswordFromURL(serverUrl);
            // A URL without "@" returns null, and a pair that does not split into exactly two
            // parts, such as "user:" or one with a second ":", leaves the default request factory
            // in place, so no credentials are sent.
            if (null != credentials && credentials.Length == 2)
            {
                HttpWebRequestFactory = new BasicAuthHttpWebRequestFactory(credentials[0], HttpUtility.UrlDecode(credentials[1]));
            }
        }

        private readonly bool _usePostConnection;

        /// <summary>
        /// Posts the specified data to relative URL.
        /// </summary>
        /// <param name="relativeUrl">The relative URL.</param>
        /// <param name="parameters">The data.</param>
        /// <returns>The response.</returns>
        /// <exception cref="SolrConnectionException">The <see cref="SolrConnectionException" />.</exception>
        public string Get(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // The POST choice is fixed in the constructor, so a single instance never mixes the
            // two transports.
            if (!this._usePostConnection)
                return base.Get(relativeUrl, parameters);

            return this.GetPost(relativeUrl, parameters);
        }

        private string GetPost(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var urlBuilder = new UriBuilder(this.GetServerURL());
            // Appends to the existing path, so "/solr/core" plus "/schema" becomes
            // "/solr/core/schema".
            urlBuilder.Path += relativeUrl;

            IHttpWebRequest request = HttpWebRequestFactory.Create(urlBuilder.Uri);
            request.Method = HttpWebRequestMethod.POST;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ProtocolVersion = HttpVersion.Version11;
            request.KeepAlive = true;

            string content = string.Join("&", parameters.Select(kv => HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value)).ToArray());

            // The length is the UTF-8 byte count, not the character count, which matches the bytes
            // StreamWriter writes with its default UTF-8 encoding. It is set before the request
            // stream is opened.
            request.ContentLength = Encoding.UTF8.GetByteCount(content);

            try
            {
                // The body must be fully written and its stream closed before GetResponse sends
                // the request.
                using (Stream stream = request.GetRequestStream())
                    using (var writer = new StreamWriter(stream))
                        writer.Write(content);
                    

                using (IHttpWebResponse response = request.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                        using (var responseReader = new StreamReader(responseStream, Encoding.UTF8, true))
                        {
                            return responseReader.ReadToEnd();
                        }
            }
            catch (WebException ex)
            {
                // Wrapping keeps failures on the POST path in the SolrConnectionException type
                // that Get declares.
                throw new SolrConnectionException(ex);
            }
        }

        private string GetServerURL()
        {
            return this.ServerURL;
        }

        private void SetServerURL(string value)
        {
            this.ServerURL = value;
        }

        private string[] ExtractUsernameAndPasswordFromURL(string url)
        {
            string[] splitHttp = url.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            string[] splitForPasswords = splitHttp[1].Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);

            if (splitForPasswords.Length > 1)
            {
                return splitForPasswords[0].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            }

            return null;
        }

        #region ISolrConnectionEx
        /// <summary>
        /// Gets or sets URL of the server that will be used.
        /// </summary>
        /// <value>
        /// The server URL.
        /// </value>
        string ISolrConnectionEx.ServerURL
        {
            get { return base.ServerURL; }
            set { base.ServerURL = value; }
        }
        #endregion
    }
}
