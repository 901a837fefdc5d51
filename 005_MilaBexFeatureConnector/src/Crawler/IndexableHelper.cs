/*
 * Decides whether an indexable item falls under the root of a MilaBexItemCrawler, either for one
 * crawler or for any such crawler of an index. An item is covered when it is the root itself or
 * one of its descendants in the same database.
 */
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
using System;
using System.Linq;

namespace MilaBex.Feature.Connector.Crawler
{
    public static class IndexableHelper
    {
        public static bool Covers(this ISearchIndex index, SitecoreIndexableItem itemIndexable)
        {
            Assert.ArgumentNotNull(index, nameof(index));
            Assert.ArgumentNotNull(itemIndexable, nameof(itemIndexable));

            // Only MilaBexItemCrawler crawlers count; an index with none covers nothing.
            var crawlers = index.Crawlers.OfType<MilaBexItemCrawler>();
            return crawlers.Any(crawler => CoversInternal(crawler, itemIndexable));
        }
        public static bool Covers(this MilaBexItemCrawler crawler, SitecoreIndexableItem itemIndexable)
        {
            Assert.ArgumentNotNull(crawler, nameof(crawler));
            Assert.ArgumentNotNull(itemIndexable, nameof(itemIndexable));

            return CoversInternal(crawler, itemIndexable);
        }

        private static bool CoversInternal(this MilaBexItemCrawler crawler, SitecoreIndexableItem itemIndexable)
        {
            // Security is switched off so that resolving the root and reading the item do not
            // depend on the current user's access rights.
            using (new SecurityDisabler())
            {
                var item = itemIndexable.Item;

                var root = crawler.RootItem;
                // An unresolvable root is logged with the crawler's configured database and root,
                // and the item counts as not covered.
                if (root == null)
                {
                    CrawlingLog.Log.Warn("A root item can't be resolved for crawler with defined root '{0}:{1}'".FormatWith(crawler.Database, crawler.Root));
                    return false;
                }

                return IsAncestorOrSelf(root, item);
            }
        }
        private static bool IsAncestorOrSelf(Sitecore.Data.Items.Item ancestor, Sitecore.Data.Items.Item descendant)
        {
            // LongID is the chain of item IDs from the top of the tree, so a prefix match means
            // ancestry: root "/{A}/{B}" covers "/{A}/{B}/{C}" but not "/{A}/{X}". Database names
            // are compared ignoring case.
            return descendant.Database.Name.Equals(ancestor.Database.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   descendant.Paths.LongID.StartsWith(ancestor.Paths.LongID, StringComparison.InvariantCulture);
        }

    }
}
