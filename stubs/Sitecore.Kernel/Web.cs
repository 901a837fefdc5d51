// Stand-in for Sitecore.Kernel (host): Context, sites, item and media URLs, MVC rendering context, SXA controller, services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Jobs;
using Sitecore.Sites;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;

namespace Sitecore
{
    /// <summary>The request's context; the host sets these per request (ConfigReader.Reset() puts back the defaults).</summary>
    public static class Context
    {
        public static Database Database { get; set; }
        public static Item Item { get; set; }
        public static Language Language { get; set; } = Language.Parse("en");
        public static SiteContext Site { get; set; }
        public static ClientPage ClientPage { get; set; } = new ClientPage();
        /// <summary>The job the calling thread runs, or null.</summary>
        public static Job Job => JobManager.Current;

        internal static void Reset()
        {
            Database = null;
            Item = null;
            Language = Language.Parse("en");
            Site = null;
            ClientPage = new ClientPage();
        }
    }
}

namespace Sitecore.Web
{
    /// <summary>A site from config: sites/site with attributes name, rootPath, startItem, database, hostName, language.</summary>
    public class SiteInfo
    {
        public SiteInfo(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties, StringComparer.OrdinalIgnoreCase);
        }
        public Dictionary<string, string> Properties { get; }
        private string Get(string name) => Properties.TryGetValue(name, out string value) ? value : "";
        public string Name => Get("name");
        public string RootPath => Get("rootPath");
        public string StartItem => Get("startItem");
        public string Database => Get("database");
        public string HostName => Get("hostName");
        public string Language => Get("language");
    }
}

namespace Sitecore.Sites
{
    public static class SiteContextFactory
    {
        /// <summary>The sites of the current configuration, in config order.</summary>
        public static List<SiteInfo> Sites => Factory.GetConfigNodes("sites/site").OfType<XmlElement>()
            .Select(e => new SiteInfo(e.Attributes.OfType<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value))).ToList();

        public static SiteContext GetSiteContext(string name)
        {
            SiteInfo info = Sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            return info == null ? null : new SiteContext(info);
        }
    }

    public class SiteContext
    {
        public SiteContext(SiteInfo siteInfo) { SiteInfo = siteInfo; }
        public static SiteContext Current => Context.Site;
        public SiteInfo SiteInfo { get; }
        public string Name => SiteInfo.Name;
        public string RootPath => SiteInfo.RootPath;
        public string StartItem => SiteInfo.StartItem;
        /// <summary>RootPath followed by StartItem, e.g. /sitecore/content/site + /home.</summary>
        public string StartPath => (RootPath.TrimEnd('/') + "/" + StartItem.TrimStart('/')).TrimEnd('/');
        public string HostName => SiteInfo.HostName;
        public Database Database => Data.Database.GetDatabase(SiteInfo.Database);
    }
}

namespace Sitecore.Links
{
    public class UrlOptions
    {
        public SiteContext Site { get; set; }
        public bool AlwaysIncludeServerUrl { get; set; }
        public bool ShortenUrls { get; set; } = true;
    }

    public static class LinkManager
    {
        public static UrlOptions GetDefaultUrlOptions() => new UrlOptions();

        public static string GetItemUrl(Item item) => GetItemUrl(item, GetDefaultUrlOptions());

        /// <summary>
        /// The item's path below the site's start item ("/" for the start item itself; the full path for items outside
        /// the site), lower-cased with spaces as '-'; with AlwaysIncludeServerUrl prefixed by http://{first host name}.
        /// The site is options.Site, else Context.Site.
        /// </summary>
        public static string GetItemUrl(Item item, UrlOptions options)
        {
            SiteContext site = options?.Site ?? Context.Site;
            string path = item.Paths.FullPath;
            string start = site?.StartPath;
            string url = path;
            if (!string.IsNullOrEmpty(start) && path.Equals(start, StringComparison.OrdinalIgnoreCase)) url = "/";
            else if (!string.IsNullOrEmpty(start) && path.StartsWith(start + "/", StringComparison.OrdinalIgnoreCase)) url = path.Substring(start.Length);
            url = url.ToLowerInvariant().Replace(' ', '-');
            if (options?.AlwaysIncludeServerUrl == true)
            {
                string host = (site?.HostName ?? "").Split('|').FirstOrDefault(h => h.Length > 0 && !h.Contains("*"));
                url = "http://" + (host ?? "localhost") + url;
            }
            return url;
        }
    }
}

namespace Sitecore.Resources.Media
{
    public static class MediaManager
    {
        /// <summary>"/-/media/{path below /sitecore/media library}.{Extension}", lower-cased with spaces as '-'.</summary>
        public static string GetMediaUrl(MediaItem media)
        {
            const string library = "/sitecore/media library";
            string path = media.InnerItem.Paths.FullPath;
            if (path.StartsWith(library, StringComparison.OrdinalIgnoreCase)) path = path.Substring(library.Length);
            string extension = media.Extension;
            return "/-/media" + path.ToLowerInvariant().Replace(' ', '-') + (string.IsNullOrEmpty(extension) ? "" : "." + extension);
        }
    }
}

namespace Sitecore.Mvc.Presentation
{
    public class RenderingContext
    {
        /// <summary>The rendering being rendered, set by the host; null outside a rendering.</summary>
        public static RenderingContext CurrentOrNull { get; set; }
        public static RenderingContext Current
        {
            get => CurrentOrNull ?? throw new InvalidOperationException("There is no rendering context.");
            set => CurrentOrNull = value;
        }
        public Rendering Rendering { get; set; } = new Rendering();
    }

    public class Rendering
    {
        public string DataSource { get; set; } = "";
        public RenderingParameters Parameters { get; set; } = new RenderingParameters("");
    }

    /// <summary>Rendering parameters from a query-string ("a=1&amp;b=2"); an absent key gives null.</summary>
    public class RenderingParameters
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public RenderingParameters(string parameters)
        {
            var parsed = HttpUtility.ParseQueryString(parameters ?? "");
            foreach (string key in parsed.AllKeys.Where(k => k != null)) values[key] = parsed[key];
        }
        public string this[string key]
        {
            get => values.TryGetValue(key, out string value) ? value : null;
            set => values[key] = value;
        }
    }
}

namespace Sitecore.XA.Foundation.Mvc.Controllers
{
    public class StandardController : Controller
    {
        public virtual ActionResult Index() => View();
    }
}

namespace Sitecore.DependencyInjection
{
    public static class ServiceLocator
    {
        /// <summary>Set by the host once the services configurators have run.</summary>
        public static IServiceProvider ServiceProvider { get; set; }
    }

    public interface IServicesConfigurator
    {
        void Configure(IServiceCollection serviceCollection);
    }
}

namespace Sitecore.HealthCheck.DependencyInjection
{
    /// <summary>Adds health check registrations to the service collection's HealthCheckServiceOptions.</summary>
    public class HealthChecksBuilder : IHealthChecksBuilder
    {
        public HealthChecksBuilder(IServiceCollection services) { Services = services; }
        public IServiceCollection Services { get; }
        public IHealthChecksBuilder Add(HealthCheckRegistration registration)
        {
            Services.Configure<HealthCheckServiceOptions>(o => o.Registrations.Add(registration));
            return this;
        }
    }
}

namespace Sitecore.Data.Comparers
{
    // The namespace exists because part 005 (RenderedContent) imports it; nothing there uses a type from it.
    internal static class NamespaceMarker { }
}

namespace Sitecore.Data.Serialization.Presets
{
    // The namespace exists because part 005 (RenderedContent) imports it; nothing there uses a type from it.
    internal static class NamespaceMarker { }
}
