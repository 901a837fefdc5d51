// Stand-in for Sitecore.ContentSearch (host): index contracts, item crawling and the documents built from items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Sitecore.ContentSearch.ComputedFields;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.ContentSearch
{
    public partial interface ISearchIndex
    {
        ProviderIndexConfiguration Configuration { get; }
        ISearchIndexSummary Summary { get; }
        /// <summary>Connects the index to its server; called once the index is created from config.</summary>
        void Initialize();
        /// <summary>Adds the documents of every crawler again; the index decides how the old ones go.</summary>
        void Rebuild();
    }

    public partial interface IProviderCrawler
    {
        void RebuildFromRoot(IProviderUpdateContext context, IndexingOptions indexingOptions, CancellationToken cancellationToken);
    }

    public interface IProviderUpdateContext : IDisposable
    {
        ISearchIndex Index { get; }
        void AddDocument(object itemToAdd);
        void UpdateDocument(object itemToUpdate);
        void Delete(IIndexableUniqueId id);
        void Commit();
        void Optimize();
    }

    public enum IndexingOptions { Default, ForcedIndexing }

    public interface ISearchIndexSummary
    {
        long NumberOfDocuments { get; }
        bool IsHealthy { get; }
    }

    public interface IIndexable
    {
        IIndexableUniqueId UniqueId { get; }
    }

    public interface IIndexableUniqueId
    {
        object Value { get; }
    }

    public class IndexableUniqueId : IIndexableUniqueId
    {
        public IndexableUniqueId(string value) { Value = value; }
        public object Value { get; }
        public override string ToString() => (string)Value;
    }

    public partial class SitecoreIndexableItem : IIndexable
    {
        /// <summary>"sitecore://{database}/{item id}?lang={language}&amp;ver=1" in lower case (the stand-in's items have one version).</summary>
        public IIndexableUniqueId UniqueId =>
            new IndexableUniqueId(("sitecore://" + Item.Database.Name + "/" + Item.ID + "?lang=" + Item.Language.Name + "&ver=1").ToLowerInvariant());
    }

    public interface IIndexableDataField
    {
        /// <summary>The field type in lower case, e.g. "single-line text".</summary>
        string TypeKey { get; }
    }

    public class SitecoreItemDataField : IIndexableDataField
    {
        private readonly Field dataField;
        public SitecoreItemDataField(Field field) { dataField = field; }
        public string TypeKey => (dataField.Type ?? "").ToLowerInvariant();
    }

    public static class IndexOperationsHelper
    {
        private static readonly HashSet<string> TextTypes = new HashSet<string> { "single-line text", "multi-line text", "rich text", "text", "memo", "html" };
        public static bool IsTextField(IIndexableDataField field) => TextTypes.Contains(field.TypeKey);
    }

    /// <summary>
    /// An index's configuration. Computed fields come from a raw:AddComputedIndexField element:
    /// &lt;fields hint="raw:AddComputedIndexField"&gt;&lt;field fieldName="resulttitle_t"&gt;Type, Assembly&lt;/field&gt;&lt;/fields&gt;.
    /// </summary>
    public class ProviderIndexConfiguration
    {
        public List<AbstractComputedIndexField> ComputedIndexFields { get; } = new List<AbstractComputedIndexField>();

        /// <summary>Takes a field element, or an element holding field elements.</summary>
        public void AddComputedIndexField(XmlNode node)
        {
            var fields = node.Attributes?["fieldName"] != null ? new[] { node } : node.SelectNodes("field[@fieldName]").Cast<XmlNode>();
            foreach (XmlNode field in fields)
            {
                var computed = (AbstractComputedIndexField)Activator.CreateInstance(Type.GetType(field.InnerText.Trim(), true));
                computed.FieldName = field.Attributes["fieldName"].Value;
                ComputedIndexFields.Add(computed);
            }
        }
    }

    /// <summary>
    /// An item's document: id and _uniqueid (the same value, so either can be the schema's unique key), _group (item ID), _indexname, _database, _language, _template, _fullpath, _name; each
    /// non-empty text field (standard "__" fields left out) as its lower-cased name with non-alphanumerics as "_" plus "_t";
    /// each computed field that gives a value, by its fieldName.
    /// </summary>
    public static class SitecoreDocumentBuilder
    {
        public static Dictionary<string, object> Build(ISearchIndex index, SitecoreIndexableItem indexable)
        {
            Item item = indexable.Item;
            var document = new Dictionary<string, object>
            {
                ["id"] = indexable.UniqueId.Value,
                ["_uniqueid"] = indexable.UniqueId.Value,
                ["_group"] = item.ID.Guid.ToString("N"),
                ["_indexname"] = index.Name,
                ["_database"] = item.Database.Name,
                ["_language"] = item.Language.Name,
                ["_template"] = item.TemplateID.Guid.ToString("N"),
                ["_fullpath"] = item.Paths.FullPath.ToLowerInvariant(),
                ["_name"] = item.Name
            };
            foreach (Field field in item.Fields)
                if (!field.Name.StartsWith("__") && !string.IsNullOrEmpty(field.Value) && IndexOperationsHelper.IsTextField(new SitecoreItemDataField(field)))
                    document[Regex.Replace(field.Name.ToLowerInvariant(), "[^a-z0-9]+", "_").Trim('_') + "_t"] = field.Value;
            foreach (AbstractComputedIndexField computed in index.Configuration?.ComputedIndexFields ?? Enumerable.Empty<AbstractComputedIndexField>())
            {
                try
                {
                    object value = computed.ComputeFieldValue(indexable);
                    if (value != null) document[computed.FieldName] = value;
                }
                catch (Exception ex)
                {
                    CrawlingLog.Log.Warn("[Index=" + index.Name + "] Computed field " + computed.FieldName + " failed for " + item.Paths.FullPath + ": " + ex.Message);
                }
            }
            return document;
        }
    }

    public partial class SitecoreItemCrawler
    {
        /// <summary>Adds one document for the root item and one for each item below it.</summary>
        public virtual void RebuildFromRoot(IProviderUpdateContext context, IndexingOptions indexingOptions, CancellationToken cancellationToken)
        {
            Item root = RootItem;
            if (root == null)
            {
                CrawlingLog.Log.Warn("[Index=" + context.Index.Name + "] The crawler root '" + Database + ":" + Root + "' was not found.");
                return;
            }
            foreach (Item item in new[] { root }.Concat(root.Axes.GetDescendants()))
            {
                cancellationToken.ThrowIfCancellationRequested();
                context.AddDocument(SitecoreDocumentBuilder.Build(context.Index, new SitecoreIndexableItem(item)));
            }
        }
    }
}

namespace Sitecore.ContentSearch.ComputedFields
{
    public abstract class AbstractComputedIndexField
    {
        /// <summary>The document field the value goes to, from the config's fieldName.</summary>
        public string FieldName { get; set; }
        public abstract object ComputeFieldValue(IIndexable indexable);
    }
}
