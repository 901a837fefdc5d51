namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using global::MilaBex.Feature.Connector.Index.Solr;
    using Sitecore.ContentSearch.SolrNetExtension;
    using Sitecore.ContentSearch.SolrNetExtension.Impl;
    using Sitecore.ContentSearch.SolrProvider;
    using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
    using SolrNet;
    using SolrNet.Impl;
    using System;
    using System.Linq;

    /// <summary>
    /// Extension of solr factory for milabex operation
    /// </summary>
    /// <typeparam name="T">The type returned from the index</typeparam>
    /// <seealso cref="T:Sitecore.ContentSearch.SolrProvider.SolrNetIntegration.ISolrFactory{T}" />
    public class MilaBexSolrFactory<T> : ISolrFactory<T>
    {
        private readonly DefaultSolrLocator<T> locator;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexSolrFactory{T}" /> class.
        /// </summary>
        /// <param name="locator">The locator.</param>
        public MilaBexSolrFactory(DefaultSolrLocator<T> locator)
        {
            this.locator = locator;
        }

        /// <summary>
        /// Creates a connection.
        /// </summary>
        /// <param name="serverUrl">The connection string.</param>
        /// <returns>The connection interface</returns>
        public ISolrConnectionEx CreateConnection(string serverUrl)
        {
            // POST mode is always off here, so connections from this factory send GET requests.
            return new MilaBexSolrConnectionEx(serverUrl, false)
            {
                Timeout = -1,
                Cache = this.GetSolrCache()
            };
        }

        /// <summary>
        /// Creates the solr operations.
        /// </summary>
        /// <param name="connection">The connection</param>
        /// <returns>The opeartions interface</returns>
        public ISolrOperationsEx<T> CreateServer(ISolrConnection connection)
        {
            // The basic server is wrapped with the locator's mapping manager and validator, which
            // convert between Solr documents and T.
            return new SolrServerEx<T>(
                    this.CreateBasicServer(connection),
                    this.locator.MappingManager,
                    this.locator.MappingValidator);
        }

        /// <summary>
        /// Creates the basic MilaBex server interface
        /// </summary>
        /// <param name="connection">The SOLR connection</param>
        /// <returns>The basic MilaBex server interface</returns>
        public ISolrBasicOperationsEx<T> CreateBasicServer(ISolrConnection connection)
        {
            // The spell-check handler is passed to the constructor and the suggest handler is set
            // afterwards. Both come from SolrContentSearchManager.
            SolrQueryExecuterEx<T> queryExecuter = new SolrQueryExecuterEx<T>(locator.ResponseParser, connection, locator.QuerySerializer, locator.FacetQuerySerializer, locator.MoreLikeThisHandlerQueryResultParser, locator.SuggestHandlerQueryResultParser, SolrContentSearchManager.SpellCheckHandler)
            {
                SuggestHandler = SolrContentSearchManager.SuggestHandler
            };

            return new MilaBexSolrBasicServerEx<T>(connection, queryExecuter, this.locator.DocumentSerializer, this.locator.SchemaParser, this.locator.HeaderParser, this.locator.QuerySerializer, this.locator.DihStatusParser, this.locator.ExtractResponseParser);
        }

        /// <summary>
        /// Creates a basic read-only  server.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public ISolrBasicReadOnlyOperations<T> CreateBasicReadOnlyServer(ISolrConnection connection)
        {
            // The full server is returned; only the return type limits callers to read operations.
            return CreateBasicServer(connection);
        }

        /// <summary>
        /// Creates the core admin.
        /// </summary>
        /// <param name="connection">The SOLR connection</param>
        /// <returns></returns>
        public ISolrCoreAdminEx CreateCoreAdmin(ISolrConnection connection)
        {
            // The header and status parsers come from the shared locator.
            return new MilaBexCoreAdminEx(connection, locator.HeaderParser, locator.StatusResponseParser);
        }

        /// <summary>
        /// Gets the solr cache.
        /// </summary>
        /// <returns>The solr cache object</returns>
        private ISolrCache GetSolrCache()
        {
            // A NullCache stores nothing, so every Get reaches the server.
            return new NullCache();
        }
    }
}
