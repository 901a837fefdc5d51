namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using global::MilaBex.Feature.Connector.Index.Solr;
    using Sitecore;
    using Sitecore.ContentSearch.SolrNetExtension;
    using Sitecore.ContentSearch.SolrProvider.Abstractions;
    using Sitecore.ContentSearch.SolrProvider.SolrConnectors;
    using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Override connector to allow MilaBex features
    /// </summary>
    public class MilaBexSolrConnector : ISolrConnector, ISolrCloudConnector
    {
        /// <summary>
        /// The is initialized
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// the solr settings
        /// </summary>
        private MilaBexSolrSpecificSettings _MilaBexSolrSettings;
        /// <summary>
        /// The solr locator
        /// </summary>
        private DefaultSolrLocator<Dictionary<string, object>> _Locator;
        /// <summary>
        /// The collection state reader
        /// </summary>
        private Sitecore.ContentSearch.SolrNetExtension.Cloud.IClusterStateProvider _CollectionStateReader;

        /// <summary>
        /// Gets the core administrator.
        /// </summary>
        /// <value>
        /// The core administrator.
        /// </value>
        public virtual ISolrCoreAdminEx CoreAdmin { get; protected set; }

        /// <summary>
        /// Gets the operations factory.
        /// </summary>
        /// <value>
        /// The operations factory.
        /// </value>
        public virtual ISolrOperationsFactory OperationsFactory { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is online; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsOnline
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the inner connection.
        /// </summary>
        /// <value>
        /// The inner connection.
        /// </value>
        protected ISolrConnectionEx InnerConnection { get; private set; }

        /// <summary>
        /// Gets the collection state reader.
        /// </summary>
        /// <returns>
        /// The state of the Solr cluster.
        /// </returns>
        public Sitecore.ContentSearch.SolrNetExtension.Cloud.IClusterStateProvider CollectionStateReader
        {
            get
            {
                return _CollectionStateReader;
            }
        }

        /// <summary>
        /// Initializes the specified Solr address.
        /// </summary>
        /// <param name="solrAddress">The Solr address.</param>
        public virtual void Initialize(string solrAddress)
        {
            // Later calls are ignored, so the first address stays in force for the lifetime of
            // this instance.
            if (isInitialized)
            {
                return;
            }

            _Locator = new DefaultSolrLocator<Dictionary<string, object>>();
            _MilaBexSolrSettings = new MilaBexSolrSpecificSettings();
            // The settings keep the raw address and build their SolrAddress from it lazily.
            _MilaBexSolrSettings.SetDefaultSolrAddress(solrAddress);


            ISolrFactory<Dictionary<string, object>> factory = this.GetSolrFactory();

            // Order matters here: BuildCoreAdmin and the collection state reader both read
            // InnerConnection, which BuildConnection sets.
            this.BuildConnection(solrAddress, factory);
            this.BuildCoreAdmin(solrAddress, factory);
            // The operations factory gets the raw address and creates its own connection per core,
            // separate from InnerConnection.
            this.BuildOperationsFactory(solrAddress, factory);

            _CollectionStateReader = this.CreateDefaultCollectionStateReader();
            // The flag is set last, so a failure part-way leaves the instance uninitialised and a
            // later call runs every step again.
            isInitialized = true;
        }

        /// <summary>
        /// Gets the solr factory.
        /// </summary>
        /// <returns>The solr facotry</returns>
        protected virtual ISolrFactory<Dictionary<string, object>> GetSolrFactory()
        {
            // The factory is built on the same locator, so every connection shares its mapping,
            // parsers and serializers.
            return new MilaBexSolrFactory<Dictionary<string, object>>(_Locator);
        }

        /// <summary>
        /// Builds the operations factory.
        /// </summary>
        /// <param name="solrAddress">The solr address.</param>
        /// <param name="solrFactory">The solr factory.</param>
        protected virtual void BuildOperationsFactory(string solrAddress, ISolrFactory<Dictionary<string, object>> solrFactory)
        {
            OperationsFactory = new MilaBexSolrOperationsFactory(solrAddress, solrFactory);
        }

        /// <summary>
        /// Builds the core admin.
        /// </summary>
        /// <param name="solrAddress">The solr address.</param>
        /// <param name="solrFactory">The solr factory.</param>
        protected virtual void BuildCoreAdmin(string solrAddress, ISolrFactory<Dictionary<string, object>> solrFactory)
        {
            CoreAdmin = solrFactory.CreateCoreAdmin(InnerConnection);
        }

        internal virtual bool IsSolrLive(ISolrHealthChecker healthChecker)
        {
            return healthChecker.IsSolrLive(true);
        }

        #region "Private Methods"

        /// <summary>
        /// Builds the connection.
        /// </summary>
        /// <param name="solrAddress">The solr address.</param>
        /// <param name="solrFactory">The solr factory.</param>
        private void BuildConnection(string solrAddress, ISolrFactory<Dictionary<string, object>> solrFactory)
        {
            InnerConnection = solrFactory.CreateConnection(solrAddress);
        }

        /// <summary>
        /// Creates the default collection state reader.
        /// </summary>
        /// <returns>
        /// The <see cref="T:Sitecore.ContentSearch.SolrNetExtension.Cloud.IClusterStateProvider" />.
        /// </returns>
        private Sitecore.ContentSearch.SolrNetExtension.Cloud.IClusterStateProvider CreateDefaultCollectionStateReader()
        {
            // Cluster state is read through the same inner connection, and the replies are parsed
            // as JSON.
            return new Sitecore.ContentSearch.SolrNetExtension.Cloud.ClusterStateProviders.SolrNodeClusterStateProvider(this.InnerConnection, new Sitecore.ContentSearch.SolrNetExtension.Cloud.JsonClusterStateParser());
        }
        #endregion
    }
}
