// Stand-in for the host (Sitecore's web application): boot and per-request context inside the ASP.NET application domain.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore;
using Sitecore.Abstractions;
using Sitecore.Configuration;
using Sitecore.ContentSearch;
using Sitecore.Data;
using Sitecore.DependencyInjection;
using Sitecore.Globalization;
using Sitecore.Mvc.Presentation;
using Sitecore.Pipelines;
using Sitecore.Sites;

namespace SitecoreHost
{
    [Serializable]
    public class Request
    {
        public string Method, RawUrl;
        public string[][] Headers;
        public byte[] Body;
        public int Port;
    }

    [Serializable]
    public class Response
    {
        public int Status = 200;
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body = new byte[0];
    }

    /// <summary>Created by ApplicationHost in the site's application domain, where the stand-in's statics live.</summary>
    public class Bridge : MarshalByRefObject
    {
        private static readonly object Gate = new object();

        public override object InitializeLifetimeService() => null;

        /// <summary>Configuration from the site, services configurators, indexes, then the initialize pipeline.</summary>
        public void Boot(string site)
        {
            ConfigReader.SiteRoot = site;
            var services = new ServiceCollection();
            services.AddSingleton(new BaseSettings());
            services.AddSingleton(new BaseLog());
            services.AddOptions();
            services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
            services.AddHealthChecks();
            foreach (XmlElement node in Factory.GetConfigNodes("services/configurator[@type]").OfType<XmlElement>())
                ((IServicesConfigurator)Factory.CreateObject(node, true)).Configure(services);
            ServiceLocator.ServiceProvider = services.BuildServiceProvider();
            ContentSearchManager.Initialize();
            CorePipeline.Run("initialize", new PipelineArgs());
        }

        /// <summary>One request at a time: the host's admin pages here, everything else through ASP.NET.</summary>
        public Response Process(Request request)
        {
            // Requests go through one at a time under this lock, unlike ASP.NET under IIS, which
            // runs requests in parallel, so each request waits for the one before it to finish.
            lock (Gate)
            {
                int q = request.RawUrl.IndexOf('?');
                string path = Uri.UnescapeDataString(q < 0 ? request.RawUrl : request.RawUrl.Substring(0, q));
                NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? "" : request.RawUrl.Substring(q + 1));
                try
                {
                    if (path.StartsWith("/sitecore/admin/", StringComparison.OrdinalIgnoreCase)) return Admin.Handle(path, query);
                    SetContext(path, query);
                    var worker = new WorkerRequest(request, path, q < 0 ? "" : request.RawUrl.Substring(q + 1));
                    HttpRuntime.ProcessRequest(worker);
                    if (!worker.Done.Wait(TimeSpan.FromMinutes(5))) throw new TimeoutException("No response within 5 minutes.");
                    return worker.Response;
                }
                catch (Exception e)
                {
                    return Admin.Page(500, "Error", "<pre>" + HttpUtility.HtmlEncode(e.ToString()) + "</pre>");
                }
                finally { ClearContext(); }
            }
        }

        /// <summary>
        /// The context site (sc_site, default "website"), its database, the language (sc_lang) and the context item
        /// (item: path or ID, default the site's start item); under /api/sitecore/ also the rendering
        /// (datasource: path or ID; parameters: the rendering parameters as a query-string).
        /// </summary>
        private static void SetContext(string path, NameValueCollection query)
        {
            SiteContext site = SiteContextFactory.GetSiteContext(query["sc_site"] ?? "website");
            Context.Site = site;
            Context.Database = site?.Database ?? Database.GetDatabase("web");
            string language = query["sc_lang"] ?? site?.SiteInfo.Language;
            Context.Language = Language.Parse(string.IsNullOrEmpty(language) ? "en" : language);
            Context.Item = Context.Database?.GetItem(query["item"] ?? site?.StartPath);
            if (path.StartsWith("/api/sitecore/", StringComparison.OrdinalIgnoreCase))
                RenderingContext.Current = new RenderingContext
                {
                    Rendering = new Rendering { DataSource = query["datasource"] ?? "", Parameters = new RenderingParameters(query["parameters"]) }
                };
        }

        private static void ClearContext()
        {
            Context.Site = null;
            Context.Database = null;
            Context.Item = null;
            Context.Language = Language.Parse("en");
            RenderingContext.CurrentOrNull = null;
        }
    }

    /// <summary>Hands one request to ASP.NET and collects its status, headers and body.</summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly Request request;
        private readonly MemoryStream body = new MemoryStream();
        public readonly Response Response = new Response();
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public WorkerRequest(Request request, string path, string query) : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            this.request = request;
        }

        private string Header(string name) => request.Headers.FirstOrDefault(h => h[0].Equals(name, StringComparison.OrdinalIgnoreCase))?[1];
        public override string GetHttpVerbName() => request.Method;
        public override string GetRawUrl() => request.RawUrl;
        public override string GetServerName() => "127.0.0.1";
        public override int GetLocalPort() => request.Port;
        public override string GetRemoteAddress() => "127.0.0.1";
        public override string GetKnownRequestHeader(int index) => Header(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => Header(name);
        public override string[][] GetUnknownRequestHeaders() => request.Headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        public override byte[] GetPreloadedEntityBody() => request.Body;
        public override int GetPreloadedEntityBodyLength() => request.Body.Length;
        public override int GetTotalEntityBodyLength() => request.Body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;
        public override void SendStatus(int statusCode, string statusDescription) => Response.Status = statusCode;
        public override void SendKnownResponseHeader(int index, string value) => Response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
        public override void SendUnknownResponseHeader(string name, string value) => Response.Headers.Add(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => body.Write(data, 0, length);
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(buffer, 0, buffer.Length);
                body.Write(buffer, 0, read);
            }
        }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest()
        {
            Response.Body = body.ToArray();
            Done.Set();
        }
    }
}
