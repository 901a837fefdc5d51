// Stand-in for Sitecore.Kernel (host): IDs, items, languages and the in-memory databases (loaded by ItemLoader).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;

namespace Sitecore
{
    public static class ItemIDs
    {
        public static readonly ID RootID = new ID("{11111111-1111-1111-1111-111111111111}");
        public static readonly ID ContentRoot = new ID("{0DE95AE4-41AB-4D01-9EB0-67441B7C2450}");
        public static readonly ID LayoutRoot = new ID("{EB2E4FFD-2761-4653-B052-26A64D385227}");
        public static readonly ID DevicesRoot = new ID("{E18F4BC6-46A2-4842-898B-B6613733F06F}");
        public static readonly ID MediaLibraryRoot = new ID("{3D6658D8-A0BF-4E75-B3E2-D050FABCF4E1}");
        public static readonly ID TemplateRoot = new ID("{3C1715FE-6A13-4FCF-845F-DE308BA9741D}");
    }

    public static class TemplateIDs
    {
        public static readonly ID Template = new ID("{AB86861A-6030-46C5-B394-E8F99E8B87DB}");
        public static readonly ID TemplateSection = new ID("{E269FBB5-3750-427A-9149-7AA950B49301}");
        public static readonly ID TemplateField = new ID("{455A3E98-A627-4B40-8035-E683A0331AC7}");
        public static readonly ID StandardTemplate = new ID("{1930BBEB-7805-471A-A3BE-4858AC7CF696}");
        public static readonly ID Folder = new ID("{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}");
        public static readonly ID Device = new ID("{B6F7EEB4-E8D7-476F-8936-5ACE6A76F20B}");
        public static readonly ID RuleElement = new ID("{27D06C1E-C641-4195-9479-110AE8618FAC}");
        public static readonly ID File = new ID("{962B53C4-F93B-4DF9-9821-415C867B8903}");
    }

    public static class FieldIDs
    {
        public static readonly ID BaseTemplate = new ID("{12C33F3F-86C5-43A5-AEB4-5598CEC45116}");
        public static readonly ID DisplayName = new ID("{B5E02AD9-D56F-4C41-A065-A133DB87BDEB}");
        public static readonly ID LayoutField = new ID("{F1A1FE9E-A60C-4DDB-A3A0-BB5B29FE732E}");
        public static readonly ID FinalLayoutField = new ID("{04BF00DB-F5FB-41F7-8AB7-22408372A981}");
        public static readonly ID FieldType = new ID("{AB162CC0-DC80-4ABF-8871-998EE5D7BA32}");
    }
}

namespace Sitecore.Globalization
{
    public sealed class Language : IEquatable<Language>
    {
        private Language(string name) { Name = name; }
        public string Name { get; }
        public static Language Parse(string name) { Assert.ArgumentNotNullOrEmpty(name, nameof(name)); return new Language(name); }
        public bool Equals(Language other) => other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => Equals(obj as Language);
        public override int GetHashCode() => Name.ToLowerInvariant().GetHashCode();
        public override string ToString() => Name;
    }
}

namespace Sitecore.Data
{
    public sealed class ID : IEquatable<ID>
    {
        public ID(Guid guid) { Guid = guid; }
        public ID(string value) : this(System.Guid.Parse(value.Trim())) { }
        public Guid Guid { get; }
        public static readonly ID Null = new ID(Guid.Empty);
        public static ID NewID => new ID(Guid.NewGuid());
        public bool IsNull => Guid == Guid.Empty;
        public static ID Parse(string value) => new ID(value);
        public static bool TryParse(string value, out ID id)
        {
            id = value != null && Guid.TryParse(value.Trim(), out Guid g) ? new ID(g) : null;
            return id != null;
        }
        public static bool IsID(string value) => TryParse(value, out _);
        public bool Equals(ID other) => !(other is null) && Guid == other.Guid;
        public override bool Equals(object obj) => Equals(obj as ID);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(ID a, ID b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ID a, ID b) => !(a == b);
        public override string ToString() => Guid.ToString("B").ToUpperInvariant();
    }

    /// <summary>An item's stored state: name, template and field values by field ID.</summary>
    public sealed class ItemData
    {
        public ItemData(ID id, string name, ID templateId) { ID = id; Name = name; TemplateID = templateId; }
        public ID ID { get; }
        public string Name { get; set; }
        public ID TemplateID { get; set; }
        public Dictionary<ID, string> Fields { get; private set; } = new Dictionary<ID, string>();
        public ItemData Clone() => new ItemData(ID, Name, TemplateID) { Fields = new Dictionary<ID, string>(Fields) };
    }

    public class Database
    {
        private static readonly object Sync = new object();
        private static Dictionary<string, Database> databases;
        internal readonly Dictionary<ID, Item> Index = new Dictionary<ID, Item>();

        internal Database(string name) { Name = name; }
        public string Name { get; }
        public DatabaseResources Resources => new DatabaseResources(this);

        /// <summary>"master" and "web"; null for any other name. Loaded from the item files on first use.</summary>
        public static Database GetDatabase(string name)
        {
            lock (Sync)
            {
                if (databases == null) databases = ItemLoader.LoadAll();
                return name != null && databases.TryGetValue(name, out Database db) ? db : null;
            }
        }

        internal static void ResetAll() { lock (Sync) databases = null; }

        public Item GetRootItem() => GetItem(ItemIDs.RootID);
        public Item GetItem(ID id) => !(id is null) && Index.TryGetValue(id, out Item item) ? item : null;

        /// <summary>By ID, or by full path (case-insensitive, e.g. /sitecore/content/home); null for anything else.</summary>
        public Item GetItem(string idOrPath)
        {
            if (string.IsNullOrWhiteSpace(idOrPath)) return null;
            if (ID.TryParse(idOrPath, out ID id)) return GetItem(id);
            string[] parts = idOrPath.Trim().Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!idOrPath.Trim().StartsWith("/") || parts.Length == 0) return null;
            Item item = GetRootItem();
            if (item == null || !parts[0].Equals(item.Name, StringComparison.OrdinalIgnoreCase)) return null;
            foreach (string part in parts.Skip(1))
            {
                item = item.ChildItems.FirstOrDefault(c => c.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
                if (item == null) return null;
            }
            return item;
        }

        internal void Attach(Item item, Item parent)
        {
            item.ParentItem?.ChildItems.Remove(item);
            item.ParentItem = parent;
            parent?.ChildItems.Add(item);
            Index[item.ID] = item;
        }

        internal void Remove(Item item)
        {
            item.ParentItem?.ChildItems.Remove(item);
            item.ParentItem = null;
            Index.Remove(item.ID);
            foreach (Item descendant in item.Axes.GetDescendants()) Index.Remove(descendant.ID);
        }

        public override string ToString() => Name;
    }

    public class DatabaseResources
    {
        internal DatabaseResources(Database database) { Devices = new DeviceRecords(database); }
        public DeviceRecords Devices { get; }
    }

    public class DeviceRecords
    {
        private readonly Database database;
        internal DeviceRecords(Database database) { this.database = database; }
        /// <summary>The items under /sitecore/layout/Devices.</summary>
        public DeviceItem[] GetAll() =>
            database.GetItem(ItemIDs.DevicesRoot)?.ChildItems.Select(i => new DeviceItem(i)).ToArray() ?? new DeviceItem[0];
    }
}

namespace Sitecore.Collections
{
    public class ChildList : IEnumerable<Item>
    {
        private readonly Item[] items;
        public ChildList(IEnumerable<Item> items) { this.items = items.ToArray(); }
        public int Count => items.Length;
        public Item this[int index] => items[index];
        public IEnumerator<Item> GetEnumerator() => ((IEnumerable<Item>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Sitecore.Data.Items
{
    public class Item
    {
        internal ItemData Data;
        internal Item ParentItem;
        internal readonly List<Item> ChildItems = new List<Item>();

        internal Item(Database database, ItemData data)
        {
            Database = database;
            Data = data;
            Editing = new ItemEditing(this);
        }

        public ID ID => Data.ID;
        public string Name => Data.Name;
        public string DisplayName
        {
            get { string name = Fields[FieldIDs.DisplayName]?.Value; return string.IsNullOrEmpty(name) ? Name : name; }
        }
        public Database Database { get; }
        public ID TemplateID => Data.TemplateID;
        public TemplateItem Template => (TemplateItem)Database.GetItem(TemplateID);
        /// <summary>
        /// The language follows whatever Context.Language is when this is read, unlike Sitecore,
        /// where an item keeps the language it was fetched in.
        /// </summary>
        public Language Language => Context.Language;
        public Item Parent => ParentItem;
        public ID ParentID => ParentItem?.ID ?? ID.Null;
        public bool HasChildren => ChildItems.Count > 0;
        public ChildList Children => new ChildList(ChildItems);
        public ChildList GetChildren() => Children;
        public ItemPath Paths => new ItemPath(this);
        public ItemAxes Axes => new ItemAxes(this);
        public FieldCollection Fields => new FieldCollection(this);
        public ItemEditing Editing { get; }
        public ItemVisualization Visualization => new ItemVisualization(this);
        public string this[string fieldName] => Fields[fieldName]?.Value ?? "";
        public string this[ID fieldId] => Fields[fieldId]?.Value ?? "";

        public Item Add(string name, TemplateItem template)
        {
            Assert.ArgumentNotNullOrEmpty(name, nameof(name));
            Assert.ArgumentNotNull(template, nameof(template));
            var item = new Item(Database, new ItemData(ID.NewID, name, template.ID));
            Database.Attach(item, this);
            return item;
        }

        public void Delete() => Database.Remove(this);
        public override string ToString() => Paths.FullPath;
    }

    public class ItemPath
    {
        private readonly Item item;
        internal ItemPath(Item item) { this.item = item; }
        private IEnumerable<Item> FromRoot()
        {
            var chain = new List<Item>();
            for (Item i = item; i != null; i = i.Parent) chain.Insert(0, i);
            return chain;
        }
        public string FullPath => "/" + string.Join("/", FromRoot().Select(i => i.Name));
        /// <summary>"/{root id}/{child id}/.../{own id}".</summary>
        public string LongID => "/" + string.Join("/", FromRoot().Select(i => i.ID.ToString()));
        public bool IsMediaItem => FullPath.StartsWith("/sitecore/media library/", StringComparison.OrdinalIgnoreCase);
    }

    public class ItemAxes
    {
        private readonly Item item;
        internal ItemAxes(Item item) { this.item = item; }
        /// <summary>All items below, depth first, parents before their children.</summary>
        public Item[] GetDescendants() => item.ChildItems.SelectMany(c => new[] { c }.Concat(c.Axes.GetDescendants())).ToArray();
    }

    /// <summary>Field writes go straight to the item; CancelEdit puts back the state BeginEdit saw.</summary>
    public class ItemEditing
    {
        private readonly Item item;
        private ItemData saved;
        internal ItemEditing(Item item) { this.item = item; }
        public bool IsEditing { get; private set; }
        public void BeginEdit() { saved = item.Data.Clone(); IsEditing = true; }
        /// <summary>
        /// In this stub, EndEdit only drops the saved copy and always returns true, because field
        /// writes have already gone to the item. Sitecore's EndEdit is the step that saves the
        /// edited item.
        /// </summary>
        public bool EndEdit() { saved = null; IsEditing = false; return true; }
        public void CancelEdit()
        {
            if (saved != null) item.Data = saved;
            saved = null;
            IsEditing = false;
        }
    }
}
