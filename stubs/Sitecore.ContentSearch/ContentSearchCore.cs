// Stand-in for Sitecore.ContentSearch (host): the index registry, the item crawler's root and the indexable item.
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;

namespace Sitecore.ContentSearch
{
    public static partial class ContentSearchManager
    {
        private static List<ISearchIndex> indexes = new List<ISearchIndex>();

        /// <summary>The registered indexes (EnsureIndexes, if another part implements it, may fill them first).</summary>
        public static IEnumerable<ISearchIndex> Indexes
        {
            get
            {
                EnsureIndexes();
                return indexes.ToArray();
            }
        }

        /// <summary>Replaces the registered indexes.</summary>
        public static void SetIndexes(IEnumerable<ISearchIndex> value) => indexes = value?.ToList() ?? new List<ISearchIndex>();

        static partial void EnsureIndexes();
    }

    public partial interface ISearchIndex
    {
        string Name { get; }
        IList<IProviderCrawler> Crawlers { get; }
    }

    public partial interface IProviderCrawler
    {
    }

    public partial class SitecoreItemCrawler : IProviderCrawler
    {
        /// <summary>Root item path or ID, as set from config.</summary>
        public string Root { get; set; }
        /// <summary>Database name, as set from config.</summary>
        public string Database { get; set; }
        public Item RootItem => global::Sitecore.Data.Database.GetDatabase(Database)?.GetItem(Root);
    }

    public partial class SitecoreIndexableItem
    {
        public SitecoreIndexableItem(Item item)
        {
            Assert.ArgumentNotNull(item, nameof(item));
            Item = item;
        }
        public Item Item { get; }
        public static implicit operator Item(SitecoreIndexableItem indexable) => indexable?.Item;
        public static implicit operator SitecoreIndexableItem(Item item) => item == null ? null : new SitecoreIndexableItem(item);
    }
}
