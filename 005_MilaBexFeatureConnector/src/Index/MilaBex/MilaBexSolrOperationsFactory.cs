namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using Sitecore.ContentSearch.SolrNetExtension;
    using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
    using Sitecore.Diagnostics;

    /// <summary>
    /// MilaBex extension for Solr operations factory.
    /// </summary>
    /// <seealso cref="Sitecore.ContentSearch.SolrProvider.SolrOperations.ISolrOperationsFactory" />
    public class MilaBexSolrOperationsFactory : ISolrOperationsFactory
    {
        /// <summary>
        /// The solr factory
        /// </summary>
        private readonly ISolrFactory<System.Collections.Generic.Dictionary<string, object>> solrFactory;

        /// <summary>
        /// ENdpoint
        /// </summary>
        private string endpoint;

        /// <summary>
        /// The cores
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, ISolrOperationsEx<System.Collections.Generic.Dictionary<string, object>>> innerList = new System.Collections.Concurrent.ConcurrentDictionary<string, ISolrOperationsEx<System.Collections.Generic.Dictionary<string, object>>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexSolrOperationsFactory"/> class.
        /// </summary>
        /// <param name="endpoint">The milabex solr endpoint.</param>
        /// <param name="solrFactory">The solr factory.</param>
        public MilaBexSolrOperationsFactory(string endpoint, ISolrFactory<System.Collections.Generic.Dictionary<string, object>> solrFactory)
        {
            // The solr factory is required. The endpoint is not checked here.
            Assert.ArgumentNotNull(solrFactory, "solrFactory");
            this.solrFactory = solrFactory;
            this.endpoint = endpoint;
        }

        /// <summary>
        /// The solr endpoint
        /// </summary>
        protected string Endpoint
        {
            get
            {
                return endpoint;
            }
            set
            {
                // Setting the same address keeps the cached operations. A new address clears them
                // so later cores connect to the new one.
                if (endpoint.Equals(value))
                {
                    return;
                }

                endpoint = value;
                this.Clear();
            }
        }

        /// <summary>
        /// Gets the solr operations.
        /// </summary>
        /// <param name="core">The core.</param>
        /// <returns>
        /// The Solr operations.
        /// </returns>
        public virtual ISolrOperationsEx<System.Collections.Generic.Dictionary<string, object>> GetSolrOperations(string core)
        {
            // Operations for a core are created on its first request and reused afterwards.
            if (!innerList.ContainsKey(core))
            {
                this.AddCore(core);
            }

            return innerList[core];
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected void Clear()
        {
            innerList.Clear();
        }

        /// <summary>
        /// Adds the core.
        /// </summary>
        /// <param name="core">The core.</param>
        private void AddCore(string core)
        {
            // The indexer overwrites any entry already stored under this core name.
            innerList[core] = this.CreateOperation(core);
        }

        /// <summary>
        /// Creates the operation.
        /// </summary>
        /// <param name="core">The core.</param>
        /// <returns>The SOLR operations interface</returns>
        private ISolrOperationsEx<System.Collections.Generic.Dictionary<string, object>> CreateOperation(string core)
        {
            var connection = solrFactory.CreateConnection(Endpoint + "/" + core);
            return solrFactory.CreateServer(connection);
        }
    }
}
