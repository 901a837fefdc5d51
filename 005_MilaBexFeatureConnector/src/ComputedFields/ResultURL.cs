using Sitecore.ContentSearch;
using Sitecore.ContentSearch.ComputedFields;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Links;
using Sitecore.Resources.Media;
using Sitecore.Sites;
using Sitecore.Web;
using MilaBex.Foundation.Core.Sites;

namespace MilaBex.Feature.Connector.ComputedFields
{
	/// <summary>
	/// Generates the item URI providing a site aware resolution mechanism
	/// </summary>
	public class ResultURL : AbstractComputedIndexField
	{
		private readonly ISiteResolver m_SiteResolver;

		/// <summary>
		/// Construct a Result URL using an sxa site resolver
		/// </summary>
		public ResultURL() : this(new SiteResolver())
		{
		}

		/// <summary>
		/// construct a result URL generator with a custom site resolver
		/// </summary>
		/// <param name="p_SiteResolver"></param>
		public ResultURL(ISiteResolver p_SiteResolver)
		{
			m_SiteResolver = p_SiteResolver;
		}

		/// <inheritDoc/>
		public override object ComputeFieldValue(IIndexable indexable)
		{
			//resolve the result URL for the current indexable
			Item item = (Item)(indexable as SitecoreIndexableItem);

			//media items are resolved through the media manager, not a site
			if (item.Paths.IsMediaItem)
			{
				var media = new MediaItem(item);
				return MediaManager.GetMediaUrl(media);
			}

			SiteInfo siteInfo = m_SiteResolver.ResolveSite(item);

			//get site configuration, which we need to resolve the URL properly
			SiteContext resultSite = siteInfo == null ? SiteContext.Current : new SiteContext(siteInfo);

			UrlOptions options = LinkManager.GetDefaultUrlOptions();
			options.Site = resultSite;
			// Stores a relative path; the host is added when results are shown.
			options.AlwaysIncludeServerUrl = false;
			options.ShortenUrls = true;

			return LinkManager.GetItemUrl(item, options);
		}
	}
}
