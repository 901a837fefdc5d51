/*
 * Hands out one Solr operations object per core name, building each one on first request from the
 * endpoint address and caching it in a concurrent dictionary. Changing Endpoint empties the cache,
 * so later requests rebuild against the new address.
 */
using System.Collections.Concurrent;
using Sitecore.ContentSearch.SolrNetExtension;
using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
using Sitecore.Diagnostics;
using System.Collections.Generic;

namespace MilaBex.Feature.Connector.Index.Solr
{
    public class MilaBexSolrOperationsFactory : ISolrOperationsFactory
    {
        private readonly ISolrFactory<Dictionary<string, object>> solrFactory;
        private string endpoint;
        /// <summary>
        /// Cache keyed by core name; entries live until Clear runs.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISolrOperationsEx<Dictionary<string, object>>> innerList = new ConcurrentDictionary<string, ISolrOperationsEx<Dictionary<string, object>>>();

        public MilaBexSolrOperationsFactory(string endpoint, ISolrFactory<Dictionary<string, object>> solrFactory)
        {
            Assert.ArgumentNotNull(solrFactory, "solrFactory");
            this.solrFactory = solrFactory;
            this.endpoint = endpoint;
        }

        protected string Endpoint
        {
            get
            {
                return endpoint;
            }
            set
            {
                // Assigning the current value keeps the cached objects instead of discarding them.
                if (endpoint.Equals(value))
                {
                    return;
                }

                endpoint = value;
                Clear();
            }
        }

        public virtual ISolrOperationsEx<Dictionary<string, object>> GetSolrOperations(string core)
        {
            // An unknown core is created and stored first, so the indexer read below finds it.
            if (!innerList.ContainsKey(core))
            {
                AddCore(core);
            }
            return innerList[core];
        }

        protected void Clear()
        {
            innerList.Clear();
        }

        private void AddCore(string core)
        {
            innerList[core] = CreateOperation(core);
        }

        private ISolrOperationsEx<Dictionary<string, object>> CreateOperation(string core)
        {
            Assert.ArgumentNotNull(core, "core");
            // The URL is the endpoint, a slash and the core, e.g. endpoint "base" and core "books"
            // give "base/books".
            return solrFactory.CreateServer(solrFactory.CreateConnection(Endpoint+"/"+core));
        }
    }
}
