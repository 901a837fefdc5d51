// Stand-in for Sitecore.ContentSearch.SolrProvider (host): the Solr index, its update context, schema holder and summaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.ContentSearch.SolrNetExtension.Cloud;
using Sitecore.ContentSearch.SolrProvider.SolrConnectors;
using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
using Sitecore.ContentSearch.SolrNetExtension;
using SolrNet;
using SolrNet.Schema;

namespace Sitecore.ContentSearch.SolrProvider
{
    /// <summary>Marks an index kept on SolrCloud.</summary>
    public interface ISolrCloudIndex
    {
    }

    /// <summary>
    /// An index on one Solr core. Solr is reached through the connector (solrConnector: its operations factory and core
    /// admin) or, without one, through the operations factory given to the constructor. The Solr part is set up by
    /// InitializeSolr() on Initialize() or on first use.
    /// </summary>
    public class SolrSearchIndex : ISearchIndex
    {
        private readonly object sync = new object();
        private readonly ISolrOperationsFactory solrOperationsFactory;
        private ISolrConnector solrConnector;
        private SolrIndexSchema schema;
        private bool initialized;
        private ISearchIndexSummary summary;

        public SolrSearchIndex(string name, string core, IIndexPropertyStore propertyStore) : this(name, core, propertyStore, (string)null) { }

        public SolrSearchIndex(string name, string core, IIndexPropertyStore propertyStore, ISolrOperationsFactory solrOperationsFactory)
            : this(name, core, propertyStore, null, solrOperationsFactory) { }

        public SolrSearchIndex(string name, string core, IIndexPropertyStore propertyStore, string group) : this(name, core, propertyStore, group, null) { }

        public SolrSearchIndex(string name, string core, IIndexPropertyStore propertyStore, string group, ISolrOperationsFactory solrOperationsFactory)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Core = core ?? throw new ArgumentNullException(nameof(core));
            PropertyStore = propertyStore;
            Group = group;
            this.solrOperationsFactory = solrOperationsFactory;
        }

        public string Name { get; }
        public string Core { get; }
        public string Group { get; }
        public IIndexPropertyStore PropertyStore { get; set; }
        public ProviderIndexConfiguration Configuration { get; set; }
        public IList<IProviderCrawler> Crawlers { get; } = new List<IProviderCrawler>();
        public ISolrOperations<Dictionary<string, object>> SolrOperations { get; private set; }
        public ISolrCoreAdminEx SolrAdmin { get; private set; }

        internal ISolrConnector Connector
        {
            get
            {
                EnsureInitialized();
                return solrConnector;
            }
        }

        public void AddCrawler(IProviderCrawler crawler) => Crawlers.Add(crawler);

        public virtual void Initialize() => EnsureInitialized();

        protected void EnsureInitialized()
        {
            lock (sync)
                if (!initialized)
                    initialized = InitializeSolr();
        }

        protected virtual bool InitializeSolr()
        {
            InitializeSolrOperation();
            InitializeSolrAdmin();
            return true;
        }

        protected void InitializeSolrOperation()
        {
            ISolrOperationsFactory factory = solrConnector?.OperationsFactory ?? solrOperationsFactory
                ?? throw new InvalidOperationException("The index " + Name + " has neither a Solr connector nor an operations factory.");
            SolrOperations = factory.GetSolrOperations(Core);
        }

        protected void InitializeSolrAdmin() => SolrAdmin = solrConnector?.CoreAdmin;

        public virtual void Rebuild()
        {
            EnsureInitialized();
            PerformRebuild(true, true, IndexingOptions.Default, CancellationToken.None);
        }

        protected virtual void PerformRebuild(bool resetIndex, bool optimizeOnComplete, IndexingOptions indexingOptions, CancellationToken cancellationToken)
        {
            if (!ShouldStartIndexing(indexingOptions)) return;
            using (new RebuildIndexingTimer(PropertyStore))
            {
                if (resetIndex) Reset();
                using (IProviderUpdateContext context = CreateUpdateContext())
                {
                    foreach (IProviderCrawler crawler in Crawlers)
                        crawler.RebuildFromRoot(context, indexingOptions, cancellationToken);
                    context.Commit();
                }
                if (optimizeOnComplete) OptimizeIndex();
            }
        }

        /// <summary>Indexing starts only once the Solr part is set up.</summary>
        protected bool ShouldStartIndexing(IndexingOptions indexingOptions)
        {
            if (!initialized) CrawlingLog.Log.Warn("[Index=" + Name + "] Indexing skipped: the index is not initialized.");
            return initialized;
        }

        /// <summary>Deletes this index's documents (by _indexname).</summary>
        public virtual void Reset()
        {
            EnsureInitialized();
            SolrOperations.Delete(new SolrQueryByField("_indexname", Name));
            SolrOperations.Commit();
        }

        public virtual IProviderUpdateContext CreateUpdateContext()
        {
            EnsureInitialized();
            return new SolrUpdateContext(this, SolrOperations);
        }

        protected void OptimizeIndex() => SolrOperations.Optimize();

        /// <summary>The summary set up with the index, else a new one from GetIndexSummary().</summary>
        public virtual ISearchIndexSummary Summary
        {
            get
            {
                EnsureInitialized();
                return summary ?? GetIndexSummary();
            }
        }

        protected virtual ISearchIndexSummary GetIndexSummary() => new SolrIndexSummary(RequestStatus(), this);

        protected virtual IClusterStateProvider GetClusterStateProvider() => (solrConnector as ISolrCloudConnector)?.CollectionStateReader;

        protected internal virtual CoreResult RequestStatus() => SolrAdmin?.Status(Core).FirstOrDefault();
    }

    /// <summary>Sends each change to the core at once; Commit makes them visible.</summary>
    public class SolrUpdateContext : IProviderUpdateContext
    {
        private readonly ISolrOperations<Dictionary<string, object>> solr;

        public SolrUpdateContext(SolrSearchIndex solrSearchIndex, ISolrOperations<Dictionary<string, object>> solr)
        {
            Index = solrSearchIndex;
            this.solr = solr ?? throw new ArgumentNullException(nameof(solr));
        }

        public ISearchIndex Index { get; }
        public virtual void AddDocument(object itemToAdd) => solr.Add((Dictionary<string, object>)itemToAdd);
        /// <summary>A document with the same _uniqueid replaces the stored one.</summary>
        public virtual void UpdateDocument(object itemToUpdate) => AddDocument(itemToUpdate);
        public virtual void Delete(IIndexableUniqueId id) => solr.Delete(id.Value.ToString());
        public virtual void Commit() => solr.Commit();
        public virtual void Optimize() => solr.Optimize();
        public virtual void Dispose() { }
    }

    public class SolrIndexSchema
    {
        public SolrIndexSchema(SolrSchema schema) { SolrSchema = schema ?? throw new ArgumentNullException(nameof(schema)); }
        public SolrSchema SolrSchema { get; }
    }

    /// <summary>From a core STATUS: its document count; healthy when Solr reports the index current.</summary>
    public class SolrIndexSummary : ISearchIndexSummary
    {
        private readonly CoreResult status;

        public SolrIndexSummary(CoreResult status, SolrSearchIndex index)
        {
            this.status = status ?? throw new ArgumentNullException(nameof(status));
        }

        public long NumberOfDocuments => status.Index.DocumentCount;
        public bool IsHealthy => status.Index.Current;
    }

    /// <summary>Read live: the document count of the core's status (the index's RequestStatus); healthy when every replica of the index's collection is active.</summary>
    public class SolrCloudIndexSummary : ISearchIndexSummary
    {
        private readonly SolrSearchIndex index;
        private readonly IClusterStateProvider clusterStateProvider;

        public SolrCloudIndexSummary(SolrSearchIndex index, IClusterStateProvider clusterStateProvider)
        {
            this.index = index ?? throw new ArgumentNullException(nameof(index));
            this.clusterStateProvider = clusterStateProvider ?? throw new ArgumentNullException(nameof(clusterStateProvider));
        }

        public long NumberOfDocuments => index.RequestStatus().Index.DocumentCount;

        public bool IsHealthy
        {
            get
            {
                ClusterState state = clusterStateProvider.GetClusterState();
                string name = state.Aliases.TryGetValue(index.Core, out List<string> targets) ? targets.FirstOrDefault() : index.Core;
                return name != null && state.Collections.TryGetValue(name, out CollectionState collection)
                    && collection.Shards.Count > 0 && collection.Shards.SelectMany(s => s.Replicas).All(r => r.State == "active");
            }
        }
    }
}
