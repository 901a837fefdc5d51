namespace MilaBex.Foundation.Core.Indexes
{
    using Sitecore;
    using Sitecore.ContentSearch;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class IndexResolver : IIndexResolver
    {
        /// <summary>
        /// Returns the first MilaBex index whose crawler root is the context item or one of its
        /// ancestors, and otherwise the first MilaBex index found.
        /// </summary>
        public string GetCurrentIndexCoreName()
        {
            // Index types are matched by class name only, so a renamed or subclassed type will not
            // be found.
            IEnumerable<ISearchIndex> searchableIndexes = ContentSearchManager.Indexes.Where(x => x.GetType().Name.Equals("MilaBexSearchIndex") || x.GetType().Name.Equals("SwitchOnRebuildMilaBexCloudSearchIndex"));
            foreach (ISearchIndex searchableIndex in searchableIndexes)
            {
                foreach (IProviderCrawler crawler in searchableIndex.Crawlers)
                {
                    // Any crawler that is not a SitecoreItemCrawler gives null here and the next
                    // call throws.
                    var itemCrawler = crawler as SitecoreItemCrawler;
                    if (IsAncestorOrSelf(itemCrawler.RootItem, Context.Item))
                    {
                        return searchableIndex.Name;
                    }
                }
            }
            // Throws only when no MilaBex index is configured at all.
            if (!searchableIndexes.Any())
                throw new Exception("No MilaBex index is configured yet. Please open the MilaBex configuration page and make sure you have at least one.");
            return searchableIndexes.First().Name;
        }

        private bool IsAncestorOrSelf(Sitecore.Data.Items.Item ancestor, Sitecore.Data.Items.Item descendant)
        {
            // Compares the ID paths, so a rename or move of the display path has no effect. It is
            // a plain prefix test without a separator check.
            return descendant.Paths.LongID.StartsWith(ancestor.Paths.LongID, StringComparison.InvariantCulture);
        }

    }
}
