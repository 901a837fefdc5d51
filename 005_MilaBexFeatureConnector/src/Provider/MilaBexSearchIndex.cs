using Sitecore.Configuration;
using Sitecore.Diagnostics;
using SolrNet;
using SolrNet.Impl;
using System;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.ContentSearch.Utilities;
using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
using System.Threading;
using Sitecore.ContentSearch.SolrNetExtension;
using System.Reflection;
using Sitecore.ContentSearch.SolrNetExtension.Impl;
using Sitecore.ContentSearch.SolrProvider.SolrConnectors;
using Sitecore.ContentSearch.SolrNetExtension.Cloud;
using MilaBex.Foundation.Core.Configuration;
using System.Collections.Generic;
using MilaBex.Feature.Connector.Index.MilaBex;
using System.Linq;
using System.Web;
using MilaBex.Feature.Connector.Helpers;

namespace MilaBex.Feature.Connector.Provider
{
    // Custom Solr search index, with connector to MilaBex
    public class MilaBexSearchIndex : SolrSearchIndex
    {
        public MilaBexSolrConnector SolrConnector { get; set; }

        private IMilaBexConfigurationHandler _ConfigurationHandler;
        private DefaultSolrLocator<Dictionary<string, object>> _Locator;
        private ISolrOperationsFactory _OperationsFactory;
        private string _DefaultSolrAddress;
        private MilaBexSolrFactory<Dictionary<string, object>> _SolrFactory;
        private ISolrOperationsEx<Dictionary<string, object>> _SolrOperations;
        private MilaBexSolrSpecificSettings _MilaBexSolrSettings;
        protected IClusterStateProvider _ClusterStateProvider;
        private bool _ResetDuringRebuild;

        #region Constructors
        public MilaBexSearchIndex(string name, string core, IIndexPropertyStore propertyStore) 
            : base(name, core, propertyStore)
        {
            Init();
        }

        public MilaBexSearchIndex(string name, string core, IIndexPropertyStore propertyStore, ISolrOperationsFactory solrOperationsFactory) 
            : base(name, core, propertyStore, solrOperationsFactory)
        {
            Init();
        }

        public MilaBexSearchIndex(string name, string core, IIndexPropertyStore propertyStore, string group) 
            : base(name, core, propertyStore, group)
        {
            Init();
        }

        public MilaBexSearchIndex(string name, string core, IIndexPropertyStore propertyStore, string group, ISolrOperationsFactory solrOperationsFactory) 
            : base(name, core, propertyStore, group, solrOperationsFactory)
        {
            Init();
        }
        #endregion

        #region Initialize
        private void Init()
        {
            _ConfigurationHandler = new MilaBexConfigurationHandler();

            //Get Dictionary with all core names mapped to MilaBexConfiguration
            var configurations = _ConfigurationHandler.GetMilaBexConfigurationsDictionaryLowercased();

            //Return when there's no configuration to call
            string searchCore = this.Name.ToLower();

            // Lookup is by the lowercased index name, not by Core; when no entry exists every
            // field stays null and later calls on this index fail.
            if (!configurations.ContainsKey(searchCore))
            {
                Log.Error("[MilaBex] Can't initialize index core '" + Core + "'.", this);
                return;
            }

            MilaBexConfiguration config = configurations[searchCore];

            // Decides whether a rebuild empties the index first or deletes stale documents by
            // timestamp afterwards.
            _ResetDuringRebuild = config.ResetDuringRebuild;

            //Build the address to the Solr location
            _DefaultSolrAddress = GetDefaultSolrAddress(config);

            //Solr locator
            _Locator = new DefaultSolrLocator<Dictionary<string, object>>();

            //Use custom Solr factory and add custom settings
            _SolrFactory = new MilaBexSolrFactory<Dictionary<string, object>>(_Locator);

            //Generate operation factory with Solr cores differentiated by index
            _OperationsFactory = new MilaBexSolrOperationsFactory(_DefaultSolrAddress, _SolrFactory);

            //Operation for this core
            _SolrOperations = _OperationsFactory.GetSolrOperations(Core);

            //Get the connector
            SolrConnector = GetConnector();

            //Get a cluster state provider, required for initializing summary
            _ClusterStateProvider = GetClusterStateProvider();

        }

        /// <summary>
        /// Initializes the Solr properties of the index
        /// </summary>
        /// <returns>Always <c>true</c></returns>
        protected override bool InitializeSolr()
        {
            // Use privates here, otherwise we're going around not initializing 'Index'
            FieldInfo fieldSolrConnector = typeof(SolrSearchIndex).GetField("solrConnector", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fieldSolrConnector != null)
            {
                fieldSolrConnector.SetValue(this, SolrConnector);
            }
            else
            {
                Log.Warn("[MilaBex] Could not find 'solrConnector' field in Base class", this);
            }

            FieldInfo fieldSchema = typeof(SolrSearchIndex).GetField("schema", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fieldSchema != null)
            {
                // The cast yields null when the operations object is not a SolrServerEx, and the
                // next line would then throw.
                SolrServerEx<Dictionary<string, object>> server = _SolrOperations as SolrServerEx<Dictionary<string, object>>;

                SolrNet.Schema.SolrSchema schema = server.GetSchema(Name);
                SolrIndexSchema indexSchema = new SolrIndexSchema(schema);

                fieldSchema.SetValue(this, indexSchema);
            }
            else
            {
                Log.Warn("[MilaBex] Could not find 'schema' field in Base class", this);
            }

            // Marking the base as initialized before the operations and admin are set up lets the
            // following calls run without the base re-entering its own initialization.
            FieldInfo fieldInit = typeof(SolrSearchIndex).GetField("initialized", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fieldInit != null)
            {
                fieldInit.SetValue(this, true);
            }
            else 
            { 
                Log.Warn("[MilaBex] Could not find 'initialized' field in Base class", this); 
            }

            //Initialize the Solr operations
            InitializeSolrOperation();

            //Initialize the Solr admin
            InitializeSolrAdmin();

            // Summary creation asserts a cluster state provider, so it must come after Init has
            // set _ClusterStateProvider.
            ISearchIndexSummary summary = GetSolrCloudIndexSummary(_ClusterStateProvider);

            FieldInfo fieldSummary = typeof(SolrSearchIndex).GetField("summary", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fieldSummary != null)
            {
                fieldSummary.SetValue(this, summary);
            }
            else
            {
                Log.Warn("[MilaBex] Could not find 'summary' field in Base class", this);
            }

            return true;
        }

        /// <summary>
        /// Builds a URL with account, password and Solr core to place in the search locator
        /// </summary>
        /// <param name="config">MilaBex configuration comprising location, username and password</param>
        /// <returns>URL to full Solr address. Basic Authentication is included</returns>
        private string GetDefaultSolrAddress(MilaBexConfiguration config)
        {
            string defaultAddress = "";

            try
            {
                // A malformed or null endpoint throws here and the method returns an empty address
                // instead of failing construction.
                Uri uri = new Uri(config.SearchEndpoint);
                
                defaultAddress = uri.Scheme + "://" + HttpUtility.UrlEncode(config.AdminSolrUsername) + ":" +
                HttpUtility.UrlEncode(config.AdminSolrPassword) + "@" + uri.Authority + "/solr";
            }
            catch
            {
                Log.Warn("[MilaBex] Could not find the default Solr address in Base class", this);
            }

            return defaultAddress;
        }

        /// <summary>
        /// Method called after a rebuild has been initiated, re-implemented as this method uses CreateUpdateContext
        /// </summary>
        /// <param name="resetIndex"></param>
        /// <param name="optimizeOnComplete"></param>
        /// <param name="indexingOptions"></param>
        /// <param name="cancellationToken"></param>
        protected override void PerformRebuild(bool resetIndex, bool optimizeOnComplete, IndexingOptions indexingOptions, CancellationToken cancellationToken)
        {
            if (!ShouldStartIndexing(indexingOptions)) return;
            using (new RebuildIndexingTimer(this.PropertyStore))
            {
                //Optional: Reset before rebuild.
                //If false, clean up index after rebuild is completed using the timestamp of the rebuildhelper
                if (_ResetDuringRebuild) Reset();

                using (MilaBexUpdateContext context = CreateMilaBexUpdateContext())
                {
                    //Store timestamp from rebuild moment in rebuild helper
                    MilaBexRebuildHelper.StartRebuild();

                    //Rebuild the core
                    foreach (IProviderCrawler crawler in this.Crawlers)
                    {
                        crawler.RebuildFromRoot(context, indexingOptions, cancellationToken);
                    }

                    // Committing before the stale delete ensures the newly crawled documents are
                    // durable before older ones are removed.
                    context.Commit();

                    //Optional: Clean up index after rebuild using the timestamp of the rebuildhelper
                    if (!_ResetDuringRebuild) context.ClearIndexAfterRebuild(MilaBexRebuildHelper.GetRebuildTimestamp());

                    //Finish the rebuild process in the helper, reset the timestamp
                    MilaBexRebuildHelper.FinishRebuild();
                }
                if (!optimizeOnComplete) return;
                this.OptimizeIndex();
            }
        }

        /// <summary>
        /// Deletes content from the index, but does not recreate the index as a whole
        /// </summary>
        public override void Reset()
        {
            // Only documents tagged with this index name are deleted; the core and its schema stay
            // in place.
            base.SolrOperations.Delete(new SolrQueryByField("_indexname", this.Name));
            base.SolrOperations.Commit();
        }

        /// <summary>
        /// Provides the context and its settings, creates one based per Name of the index. Includes MilaBexSolrOperation instead of SolrOperation
        /// </summary>
        /// <returns>Returns MilaBexUpdateContext</returns>
        private MilaBexUpdateContext CreateMilaBexUpdateContext()
        {
            // Operations are resolved by Core, as in Init.
            return new MilaBexUpdateContext(this, SolrConnector.OperationsFactory.GetSolrOperations(this.Core));
        }

        /// <summary>
        /// Creates the MilaBexConnector, which in itself specifies custom Solr locators
        /// </summary>
        /// <returns>MilaBexConnector</returns>
        private MilaBexSolrConnector GetConnector()
        {
            MilaBexSolrConnector connector = new MilaBexSolrConnector();
            connector.Initialize(_DefaultSolrAddress);
            return connector;
        }
        #endregion

        #region Summary
        /// <summary>
        /// Get the summary, primarily used in Content Search Dashboard
        /// </summary>
        /// <returns>Returns the index summary</returns>
        protected override ISearchIndexSummary GetIndexSummary()
        {
            // The decision reads the global Solr settings, not this index's own address.
            if (SolrContentSearchManager.SolrSettings.SolrAddress().IsSolrCloud)
                return GetSolrCloudIndexSummary(_ClusterStateProvider);

            return GetSolrIndexSummary();
        }

        /// <summary>Gets the cluster state provider.</summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        protected override IClusterStateProvider GetClusterStateProvider()
        {
            ISolrCloudConnector stateProvider = SolrConnector;
            // A missing connector fails the assertion before the null check below.
            Assert.IsNotNull(stateProvider, "stateProvider");
            if (stateProvider?.CollectionStateReader == null)
                throw new InvalidOperationException("The SolrConnector has no cluster state provider");

            return stateProvider.CollectionStateReader;
        }

        /// <summary>
        /// Get server information for the Solr core, there should only be one
        /// </summary>
        /// <returns></returns>
        protected override CoreResult RequestStatus()
        {
            // Single throws if the admin returns zero or more than one status for the core.
            return SolrAdmin.Status(Core).Single();
        }

        /// <summary>
        /// Returns summary for cloud indexes
        /// </summary>
        /// <param name="clusterStateProvider">cluster state provider</param>
        /// <returns>Returns summary for cloud indexes</returns>
        private ISearchIndexSummary GetSolrCloudIndexSummary(IClusterStateProvider clusterStateProvider)
        {
            Assert.IsNotNull(clusterStateProvider, nameof(clusterStateProvider));

            return new SolrCloudIndexSummary(this, clusterStateProvider);
        }

        /// <summary>
        /// Returns summary for system indexes
        /// </summary>
        /// <returns>Returns summary for system indexes</returns>
        private ISearchIndexSummary GetSolrIndexSummary()
        {
            CoreResult status = RequestStatus();
            Assert.IsNotNull(status, nameof(status));

            return new SolrIndexSummary(status, this);
        }
        #endregion

    }
}
