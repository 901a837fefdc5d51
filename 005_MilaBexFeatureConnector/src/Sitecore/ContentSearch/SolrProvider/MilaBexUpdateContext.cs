using Sitecore.ContentSearch.SolrProvider;
using Sitecore.Diagnostics;
using SolrNet;
using System.Collections.Generic;

//
// Overrides SolrUpdateContext to include deleting data by tag/timestamp
//

namespace Sitecore.ContentSearch.SolrProvider
{
    public class MilaBexUpdateContext : SolrUpdateContext
    {
        public ISolrOperations<Dictionary<string, object>> SolrOperations { get; set; }

        public MilaBexUpdateContext(SolrSearchIndex solrSearchIndex, ISolrOperations<Dictionary<string, object>> solr)
            : base(solrSearchIndex, solr)
        {
            SolrOperations = solr;
        }

        /// <summary>A document added while a rebuild runs carries that rebuild's timestamp, which ClearIndexAfterRebuild keeps.</summary>
        public override void AddDocument(object itemToAdd)
        {
            string rebuildTimestamp = MilaBex.Feature.Connector.Helpers.MilaBexRebuildHelper.GetRebuildTimestamp();
            if (rebuildTimestamp != null && itemToAdd is IDictionary<string, object> document)
                document["rebuildtimestamp_t"] = rebuildTimestamp;
            base.AddDocument(itemToAdd);
        }

        /// <summary>Clears the index immediately through a timestamp.</summary>
        /// <param name="rebuildTimestamp">The tag for a rebuild.</param>
        public virtual void ClearIndexAfterRebuild(string rebuildTimestamp)
        {
            Assert.ArgumentNotNull(rebuildTimestamp, nameof(rebuildTimestamp));

            // The leading minus negates the clause, so the delete matches every document whose
            // rebuildtimestamp_t differs from the current rebuild, i.e. everything not written by
            // this rebuild.
            SolrOperations.Delete(new SolrQuery("-rebuildtimestamp_t:" + rebuildTimestamp));
            // Commit makes the delete visible to searchers; without it the stale documents remain
            // until a later commit.
            SolrOperations.Commit();
        }
    }
}
