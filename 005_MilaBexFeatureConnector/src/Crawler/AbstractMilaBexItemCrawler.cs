using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Crawlers;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
namespace MilaBex.Feature.Connector.Crawler
{
  /// <summary>
  /// Class that is used to crawl index items that are based on items in the Sitecore item tree
  /// </summary>
  public abstract class AbstractMilaBexItemCrawler : MilaBexHierarchicalDataCrawler<SitecoreIndexableItem>
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="AbstractMilaBexItemCrawler"/> class.
    /// </summary>
    public AbstractMilaBexItemCrawler() { }

    /// <summary>
    /// Passes the index operations to the base crawler; the parameterless constructor leaves them
    /// to the base class.
    /// </summary>
    public AbstractMilaBexItemCrawler(IIndexOperations indexOperations)
      : base(indexOperations) { }

    /// <summary>
    /// Gets the root item.
    /// </summary>
    /// <value>The root item.</value>
    public abstract Item RootItem { get; }
  }


}
