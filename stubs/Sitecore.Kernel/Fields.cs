// Stand-in for Sitecore.Kernel (host): fields, typed field views, templates, devices, media items and layouts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Layouts;

namespace Sitecore.Data.Fields
{
    /// <summary>The fields the item's template (with its base templates) defines; any other name or ID gives null.</summary>
    public class FieldCollection : IEnumerable<Field>
    {
        private readonly Item item;
        internal FieldCollection(Item item) { this.item = item; }
        private IEnumerable<TemplateFieldItem> Definitions => item.Template?.Fields ?? new TemplateFieldItem[0];
        public Field this[string name]
        {
            get
            {
                if (ID.TryParse(name, out ID id)) return this[id];
                TemplateFieldItem def = Definitions.FirstOrDefault(f => f.Name.Equals(name ?? "", StringComparison.OrdinalIgnoreCase));
                return def == null ? null : new Field(item, def);
            }
        }
        public Field this[ID id]
        {
            get { TemplateFieldItem def = Definitions.FirstOrDefault(f => f.ID == id); return def == null ? null : new Field(item, def); }
        }
        public IEnumerator<Field> GetEnumerator() => Definitions.Select(d => new Field(item, d)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Field
    {
        internal Field(Item item, TemplateFieldItem definition)
        {
            Item = item;
            ID = definition.ID;
            Name = definition.Name;
            Type = definition.Type;
        }
        public Item Item { get; }
        public ID ID { get; }
        public string Name { get; }
        public string Type { get; }
        public bool HasValue => Item.Data.Fields.ContainsKey(ID);
        /// <summary>Empty when no value is stored; writing needs Item.Editing.BeginEdit().</summary>
        public string Value
        {
            // Only the value stored on the item itself is read. The host also falls back to the
            // template's standard values when the item stores none, which this stub never does.
            get => Item.Data.Fields.TryGetValue(ID, out string value) ? value : "";
            set
            {
                if (!Item.Editing.IsEditing) throw new InvalidOperationException("The item " + Item.Paths.FullPath + " is not in editing mode.");
                Item.Data.Fields[ID] = value ?? "";
            }
        }
        public override string ToString() => Value;
    }

    public abstract class CustomField
    {
        protected CustomField(Field innerField) { InnerField = innerField; }
        public Field InnerField { get; }
        public string Value => InnerField.Value;
    }

    public class ReferenceField : CustomField
    {
        public ReferenceField(Field innerField) : base(innerField) { }
        public ID TargetID => ID.TryParse(Value, out ID id) ? id : ID.Null;
        public Item TargetItem => InnerField.Item.Database.GetItem(Value);
        public static implicit operator ReferenceField(Field field) => field == null ? null : new ReferenceField(field);
    }

    public class CheckboxField : CustomField
    {
        public CheckboxField(Field innerField) : base(innerField) { }
        public bool Checked => Value == "1";
        public static implicit operator CheckboxField(Field field) => field == null ? null : new CheckboxField(field);
    }

    public class MultilistField : CustomField
    {
        public MultilistField(Field innerField) : base(innerField) { }
        /// <summary>The value split on '|', the separator the host stores multilist IDs with, without empty entries.</summary>
        public string[] Items => Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        public Item[] GetItems() => Items.Select(v => InnerField.Item.Database.GetItem(v)).Where(i => i != null).ToArray();
        public static implicit operator MultilistField(Field field) => field == null ? null : new MultilistField(field);
    }

    public class LayoutField : CustomField
    {
        public LayoutField(Field innerField) : base(innerField) { }
        /// <summary>The layout XML of the field; an empty final layout falls back to the item's shared layout (__Renderings).</summary>
        public static string GetFieldValue(Field field)
        {
            if (field == null) return null;
            // A non-empty final layout is returned as stored. The host treats final layout XML as
            // a delta over the shared layout and returns the two merged.
            string value = field.Value;
            if (string.IsNullOrEmpty(value) && field.ID == FieldIDs.FinalLayoutField) value = field.Item[FieldIDs.LayoutField];
            return value;
        }
        public static implicit operator LayoutField(Field field) => field == null ? null : new LayoutField(field);
    }
}

namespace Sitecore.Data.Items
{
    /// <summary>A template: its fields are the template-field items under its section items, plus those of its base
    /// templates ("__Base template", '|'-separated IDs) and of the standard template every template has.</summary>
    public class TemplateItem
    {
        public TemplateItem(Item item) { InnerItem = item; }
        public Item InnerItem { get; }
        public ID ID => InnerItem.ID;
        public string Name => InnerItem.Name;
        public string FullName => InnerItem.Paths.FullPath;

        public TemplateFieldItem[] OwnFields => InnerItem.ChildItems.Where(s => s.TemplateID == TemplateIDs.TemplateSection)
            .SelectMany(s => s.ChildItems).Where(f => f.TemplateID == TemplateIDs.TemplateField)
            .Select(f => new TemplateFieldItem(f)).ToArray();

        public TemplateItem[] BaseTemplates
        {
            get
            {
                InnerItem.Data.Fields.TryGetValue(FieldIDs.BaseTemplate, out string value);
                var ids = (value ?? "").Split(new[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => ID.TryParse(s, out ID id) ? id : null).Where(id => id != null).ToList();
                if (ID != TemplateIDs.StandardTemplate && !ids.Contains(TemplateIDs.StandardTemplate)) ids.Add(TemplateIDs.StandardTemplate);
                return ids.Select(id => (TemplateItem)InnerItem.Database.GetItem(id)).Where(t => t != null).ToArray();
            }
        }

        public TemplateFieldItem[] Fields
        {
            get
            {
                var result = new List<TemplateFieldItem>();
                var seen = new HashSet<ID>();
                var pending = new Queue<TemplateItem>(new[] { this });
                while (pending.Count > 0)
                {
                    TemplateItem template = pending.Dequeue();
                    if (!seen.Add(template.ID)) continue;
                    result.AddRange(template.OwnFields.Where(f => result.All(r => r.ID != f.ID)));
                    foreach (TemplateItem b in template.BaseTemplates) pending.Enqueue(b);
                }
                return result.ToArray();
            }
        }

        public static explicit operator TemplateItem(Item item) => item == null ? null : new TemplateItem(item);
    }

    public class TemplateFieldItem
    {
        public TemplateFieldItem(Item item) { InnerItem = item; }
        public Item InnerItem { get; }
        public ID ID => InnerItem.ID;
        public string Name => InnerItem.Name;
        /// <summary>The "Type" field of the template field item; "Single-Line Text" when empty.</summary>
        public string Type => InnerItem.Data.Fields.TryGetValue(FieldIDs.FieldType, out string t) && !string.IsNullOrEmpty(t) ? t : "Single-Line Text";
    }

    public class DeviceItem
    {
        public DeviceItem(Item item) { InnerItem = item; }
        public Item InnerItem { get; }
        public ID ID => InnerItem.ID;
        public string Name => InnerItem.Name;
        /// <summary>The device item's "Default" checkbox.</summary>
        public bool IsDefault => InnerItem["Default"] == "1";
    }

    public class MediaItem
    {
        public MediaItem(Item item) { InnerItem = item; }
        public Item InnerItem { get; }
        public ID ID => InnerItem.ID;
        public string Name => InnerItem.Name;
        public string Extension => InnerItem["Extension"];
        public static explicit operator MediaItem(Item item) => item == null ? null : new MediaItem(item);
    }

    /// <summary>Reads the item's layout XML: &lt;r&gt;&lt;d id="{device}"&gt;&lt;r id="{rendering}" ds="{datasource}"/&gt;&lt;/d&gt;&lt;/r&gt;.</summary>
    public class ItemVisualization
    {
        private readonly Item item;
        internal ItemVisualization(Item item) { this.item = item; }
        /// <summary>
        /// checkSecurity is ignored here, so every rendering listed for the device is returned.
        /// When it is true, the host leaves out renderings the context user may not read.
        /// </summary>
        public RenderingReference[] GetRenderings(DeviceItem device, bool checkSecurity)
        {
            string layout = item[FieldIDs.FinalLayoutField];
            if (string.IsNullOrEmpty(layout)) layout = item[FieldIDs.LayoutField];
            if (string.IsNullOrEmpty(layout) || device == null) return new RenderingReference[0];
            return XElement.Parse(layout).Elements("d")
                .Where(d => ID.TryParse((string)d.Attribute("id"), out ID id) && id == device.ID)
                .SelectMany(d => d.Elements("r"))
                .Select(r => new RenderingReference(item.Database, new ID((string)r.Attribute("id")), (string)r.Attribute("ds")))
                .ToArray();
        }
    }
}

namespace Sitecore.Layouts
{
    public class RenderingReference
    {
        public RenderingReference(Database database, ID renderingId, string dataSource)
        {
            Database = database;
            RenderingID = renderingId;
            Settings = new RenderingSettings { DataSource = dataSource ?? "" };
        }
        public Database Database { get; }
        public ID RenderingID { get; }
        public RenderingSettings Settings { get; }
    }

    public class RenderingSettings
    {
        public string DataSource { get; set; }
    }
}
