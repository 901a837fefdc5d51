/*
 * Produces the title stored in the search index for an item, using its display name when non-empty
 * and otherwise its item name.
 */
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.ComputedFields;
using Sitecore.Data.Items;

namespace MilaBex.Feature.Connector.ComputedFields
{
	public class ResultTitle : AbstractComputedIndexField
	{
		public override object ComputeFieldValue(IIndexable indexable)
		{
			Item item = (Item)(indexable as SitecoreIndexableItem);

			return !string.IsNullOrEmpty(item.DisplayName) ? item.DisplayName : item.Name;
		}
	}
}
