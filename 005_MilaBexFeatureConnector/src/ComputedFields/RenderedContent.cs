using System;
using System.Linq;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.ComputedFields;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using HtmlAgilityPack;
using Sitecore.Layouts;
using MilaBex.Feature.Connector.Config;
using System.Collections.Generic;
using Sitecore.Data.Comparers;
using Sitecore;
using Sitecore.Data.Serialization.Presets;
using Sitecore.Publishing;
using Sitecore.Configuration;
using Sitecore.Diagnostics;

namespace MilaBex.Feature.Connector.ComputedFields
{
	/// <summary>
	/// The rendered content is the content output for an item as a result of its renderings, excluding some specific renderings defined in the index configuration
	/// </summary>
	public class RenderedContent : AbstractComputedIndexField
	{
		/// <summary>
		/// Filled at the start of every ComputeFieldValue call, so each indexed item sees the
		/// current exclusion list.
		/// </summary>
		private IEnumerable<ID> _excludedRenderings;

		///<inheritDoc/>
		public override object ComputeFieldValue(IIndexable indexable)
		{
			Item item = (Item)(indexable as SitecoreIndexableItem);
			if (item == null) return null;

			// Renderings listed here are skipped when collecting data sources, so their content
			// never reaches this field.
			_excludedRenderings = IndexedRenderings.IndexableRenderings().Select(i => i.Id);
			//extract sitecore device item
			var device = item.Database.Resources.Devices.GetAll().FirstOrDefault(d => d.IsDefault);
			// Without a default device the layout cannot be resolved, so the item gets no value
			// rather than only its own fields.
			if (device == null) return null;

			var content = new List<string>();
			// The item's own text fields come first; data source content is appended after them.
			GetItemContent(item, content);

			//here we need to introspect the renderings to extract the items to index the content from. The renderings are not indexed items as such
			//so we need to extract the items data sources
			var dataSources = ExtractRenderingDataSourceItems(item, item.Fields[FieldIDs.FinalLayoutField], device).ToList();
			// A block placed several times points to the same data source, which is indexed once.
			dataSources = dataSources.GroupBy(dataSource => dataSource.ID).Select(group => group.First()).ToList();
			if (dataSources.Any())
			{
				foreach (var dataSource in dataSources)
				{
					GetItemContent(dataSource, content);
				}
			}

			// Returning null leaves the field out of the document instead of storing an empty
			// string.
			if (!content.Any()) return null;

			// Parts are joined with " | ", so fields "Intro" and "Body" become "Intro | Body".
			var aggregated = content.Aggregate((a, b) => a + " | " + b);

			aggregated = StripLineBreaksAndWhiteSpace(aggregated);

			return aggregated;
		}

		private IEnumerable<Item> ExtractRenderingDataSourceItems(Item item, Field layoutField, DeviceItem deviceItem)
		{
			if (layoutField == null) return Enumerable.Empty<Item>();

			//use the layout field value, but it could be null
			var layoutFieldValue = LayoutField.GetFieldValue(layoutField);
			if (string.IsNullOrEmpty(layoutFieldValue)) return Enumerable.Empty<Item>();
			RenderingReference[] renderingReferences = item.Visualization.GetRenderings(deviceItem, false);
			if (renderingReferences == null || renderingReferences.Length == 0) return Enumerable.Empty<Item>();

			var dataSourceItems = new List<Item>();

			// Walks the renderings from last to first, so data sources are collected in reverse
			// placement order.
			for (int index = renderingReferences.Length - 1; index >= 0; index--)
			{
				var renderingReference = renderingReferences[index];
				// Data sources are read from the page's own database; references to another
				// database are skipped.
				if (renderingReference == null || renderingReference.Database != item.Database) continue;

				if (_excludedRenderings.Contains(renderingReference.RenderingID)) continue;

				string dataSourceRef = renderingReference.Settings.DataSource;
				// Only ID data sources are followed; path or query values are ignored.
				if (!ID.IsID(dataSourceRef)) continue;

				Item dataSourceItem = item.Database.GetItem(new ID(dataSourceRef));
				if (dataSourceItem == null) continue;
				dataSourceItems.Add(dataSourceItem);
			}

			return dataSourceItems;
		}

		//get the content from the item adding them to the content list enumerable
		private static void GetItemContent(Item dataSource, ICollection<string> content)
		{
			foreach (Field field in dataSource.Fields) //index all text fields
			{
				if (!IndexOperationsHelper.IsTextField(new SitecoreItemDataField(field))) continue;

				// Markup is removed per field, so tags never join text across field boundaries.
				string fieldContents = StripHtmlTags(field.Value ?? string.Empty);
				if (string.IsNullOrWhiteSpace(fieldContents))
				{
					continue;
				}

				content.Add(fieldContents);
			}
		}

		private static string StripHtmlTags(string source)
		{
			if (source == null) return null;

			var doc = new HtmlDocument();
			doc.LoadHtml(source);
			return doc.DocumentNode.InnerText;
		}

		private static string StripLineBreaksAndWhiteSpace(string source)
		{
			// Whitespace-only input yields null, matching the "no content" result above.
			if (string.IsNullOrWhiteSpace(source)) return null;
			//remove multiple spaces:
			source = System.Text.RegularExpressions.Regex.Replace(source, @"\s+", " ");

			//remove all leading and trailing spaces:
			return source.Trim(' ');
		}
	}
}
