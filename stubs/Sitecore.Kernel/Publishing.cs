// Stand-in for Sitecore.Kernel (host): publishing (copies an item subtree between in-memory databases) and the disablers.
using System;
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;

namespace Sitecore.Publishing
{
    public enum PublishMode { Unknown, Full, Incremental, SingleItem, Smart }

    public class PublishOptions
    {
        public PublishOptions(Database sourceDatabase, Database targetDatabase, PublishMode mode, Language language, DateTime publishDate)
        {
            SourceDatabase = sourceDatabase;
            TargetDatabase = targetDatabase;
            Mode = mode;
            Language = language;
            PublishDate = publishDate;
        }
        public Database SourceDatabase { get; }
        public Database TargetDatabase { get; }
        public PublishMode Mode { get; }
        public Language Language { get; }
        public DateTime PublishDate { get; }
        public Item RootItem { get; set; }
        public bool Deep { get; set; }
    }

    public class Publisher
    {
        public Publisher(PublishOptions options) { Assert.ArgumentNotNull(options, nameof(options)); Options = options; }
        public PublishOptions Options { get; }

        /// <summary>
        /// Copies RootItem (default: the source root) to the target: name, template and fields; with Deep its whole subtree,
        /// removing target items under it that the source no longer has. A root new to the target goes under the item
        /// with its parent's ID there; when that parent is missing nothing is published.
        /// </summary>
        public void Publish()
        {
            Assert.ArgumentNotNull(Options.SourceDatabase, "SourceDatabase");
            Assert.ArgumentNotNull(Options.TargetDatabase, "TargetDatabase");
            Item root = Options.RootItem ?? Options.SourceDatabase.GetRootItem();
            Database target = Options.TargetDatabase;
            Item targetParent = root.Parent == null ? null : target.GetItem(root.Parent.ID);
            if (root.Parent != null && targetParent == null)
            {
                Log.Warn("Publish: the parent of " + root.Paths.FullPath + " is not in " + target.Name + "; nothing published.", this);
                return;
            }
            Copy(root, targetParent, target, Options.Deep);
        }

        private static void Copy(Item source, Item targetParent, Database target, bool deep)
        {
            Item item = target.GetItem(source.ID);
            if (item == null) item = new Item(target, source.Data.Clone());
            else item.Data = source.Data.Clone();
            if (targetParent != null && item.Parent != targetParent) target.Attach(item, targetParent);
            else if (targetParent == null) target.Index[item.ID] = item;
            if (!deep) return;
            foreach (Item stale in item.ChildItems.Where(c => source.ChildItems.All(s => s.ID != c.ID)).ToList()) target.Remove(stale);
            foreach (Item child in source.ChildItems) Copy(child, item, target, true);
            item.ChildItems.Sort((a, b) => source.ChildItems.FindIndex(s => s.ID == a.ID).CompareTo(source.ChildItems.FindIndex(s => s.ID == b.ID)));
        }
    }
}

namespace Sitecore.SecurityModel
{
    /// <summary>No access rights exist in the stand-in, so there is nothing to switch off.</summary>
    public class SecurityDisabler : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Sitecore.Data.Events
{
    /// <summary>The stand-in raises no item events, so there is nothing to switch off.</summary>
    public class EventDisabler : IDisposable
    {
        public void Dispose() { }
    }
}
