/*
 * Extends Sitecore's search provider update context with one extra method that takes a rebuild
 * timestamp.
 */
using Sitecore.Configuration;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.ContentSearch;
using Sitecore;
using Sitecore.Abstractions;

namespace MilaBex.Feature.Connector.Crawler
{
    public interface IMilaBexUpdateContext : IProviderUpdateContext
    {
        /// <summary>
        /// The timestamp is a plain string, so implementers and callers must agree on its format.
        /// </summary>
        void ClearIndexAfterRebuild(string rebuildTimestamp);
    }
}
