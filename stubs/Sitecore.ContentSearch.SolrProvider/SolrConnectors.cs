// Stand-in for Sitecore.ContentSearch.SolrProvider (host): connector and factory contracts, the SolrNet locator, Solr settings.
using System.Collections.Generic;
using Sitecore.ContentSearch.Abstractions;
using Sitecore.ContentSearch.SolrNetExtension;
using Sitecore.ContentSearch.SolrNetExtension.Cloud;
using Sitecore.ContentSearch.SolrProvider.Abstractions;
using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
using SolrNet;
using SolrNet.Impl;
using SolrNet.Mapping;
using SolrNet.Mapping.Validation;
using Settings = Sitecore.Configuration.Settings;

namespace Sitecore.ContentSearch.SolrProvider
{
    public static class SolrContentSearchManager
    {
        public static DefaultSolrSpecificSettings SolrSettings { get; } = new DefaultSolrSpecificSettings();
        public static string SpellCheckHandler => Settings.GetSetting("ContentSearch.Solr.SpellCheckHandler", "/spell");
        public static string SuggestHandler => Settings.GetSetting("ContentSearch.Solr.SuggestHandler", "/suggest");
    }
}

namespace Sitecore.ContentSearch.SolrProvider.Abstractions
{
    /// <summary>The Solr address from the connection string "solr.search" (of the given settings, else of the host's config).</summary>
    public class DefaultSolrSpecificSettings
    {
        private readonly ISettings settings;

        public DefaultSolrSpecificSettings() { }

        public DefaultSolrSpecificSettings(ISettings settings) { this.settings = settings; }

        public virtual SolrAddress SolrAddress() =>
            new SolrAddress(settings != null ? settings.GetConnectionString("solr.search") : Settings.GetConnectionString("solr.search"));
    }

    /// <summary>A Solr connection string: the URL, then options such as ";solrCloud=true".</summary>
    public class SolrAddress
    {
        public SolrAddress(string connectionString)
        {
            string[] parts = (connectionString ?? "").Split(';');
            Url = parts[0].Trim();
            for (int i = 1; i < parts.Length; i++)
            {
                string[] option = parts[i].Split('=');
                if (option.Length == 2 && option[0].Trim().Equals("solrCloud", System.StringComparison.OrdinalIgnoreCase))
                    IsSolrCloud = option[1].Trim().Equals("true", System.StringComparison.OrdinalIgnoreCase);
            }
        }

        public string Url { get; }
        public bool IsSolrCloud { get; }
    }
}

namespace Sitecore.ContentSearch.SolrProvider.SolrConnectors
{
    public interface ISolrConnector
    {
        ISolrCoreAdminEx CoreAdmin { get; }
        ISolrOperationsFactory OperationsFactory { get; }
    }

    public interface ISolrCloudConnector : ISolrConnector
    {
        IClusterStateProvider CollectionStateReader { get; }
    }
}

namespace Sitecore.ContentSearch.SolrNetExtension
{
    /// <summary>Operations per core. Kept in this namespace, which is the one every caller imports.</summary>
    public interface ISolrOperationsFactory
    {
        ISolrOperationsEx<Dictionary<string, object>> GetSolrOperations(string core);
    }
}

namespace Sitecore.ContentSearch.SolrProvider.SolrNetIntegration
{
    public interface ISolrFactory<T>
    {
        ISolrConnectionEx CreateConnection(string serverUrl);
        ISolrOperationsEx<T> CreateServer(ISolrConnection connection);
        ISolrCoreAdminEx CreateCoreAdmin(ISolrConnection connection);
    }

    /// <summary>The SolrNet parts a factory builds servers from; documents are Dictionary&lt;string, object&gt;.</summary>
    public class DefaultSolrLocator<T>
    {
        public IReadOnlyMappingManager MappingManager { get; } = new MappingManager();
        public IMappingValidator MappingValidator { get; } = new MappingValidator();
        public ISolrAbstractResponseParser<T> ResponseParser { get; } = new DefaultResponseParser<T>();
        public ISolrQuerySerializer QuerySerializer { get; } = new DefaultQuerySerializer();
        public ISolrFacetQuerySerializer FacetQuerySerializer { get; } = new DefaultFacetQuerySerializer();
        public ISolrMoreLikeThisHandlerQueryResultsParser<T> MoreLikeThisHandlerQueryResultParser { get; } = new SolrMoreLikeThisHandlerQueryResultsParser<T>();
        public ISolrSuggestHandlerQueryResultsParser SuggestHandlerQueryResultParser { get; } = new SolrSuggestHandlerQueryResultsParser();
        public ISolrDocumentSerializer<T> DocumentSerializer { get; } = new SolrDocumentSerializer<T>();
        public ISolrSchemaParser SchemaParser { get; } = new SolrSchemaParser();
        public ISolrHeaderResponseParser HeaderParser { get; } = new HeaderResponseParser();
        public ISolrStatusResponseParser StatusResponseParser { get; } = new SolrStatusResponseParser();
        public ISolrDIHStatusParser DihStatusParser { get; } = new SolrDIHStatusParser();
        public ISolrExtractResponseParser ExtractResponseParser { get; } = new ExtractResponseParser();
    }
}
