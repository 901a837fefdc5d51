/*
 * Declares a contract for refreshing dependent search-index entries when an indexed item is
 * deleted or updated, within a provider update context.
 */
using System.Collections.Generic;
using Sitecore;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;

namespace MilaBex.Feature.Connector.Index.Solr
{
    public interface IIndexDependencies
    {
        void UpdateDependentsUponDelete(IProviderUpdateContext context, IIndexableUniqueId uniqueId);

        void UpdateDependentsUponUpdate(IProviderUpdateContext context, IIndexable indexable);

        /// <summary>
        /// Returns the dependencies for the given unique id; passing the indexable is optional,
        /// defaulting to null.
        /// </summary>
        IReadOnlyCollection<IIndexableUniqueId> GetIndexedItemDependencies(IIndexableUniqueId indexableUniqueId,
            IIndexable indexable = null);
    }
}
