/*
 * Declares one lookup that maps a Sitecore item to a SiteInfo.
 */
using Sitecore.Data.Items;
using Sitecore.Web;

namespace MilaBex.Foundation.Core.Sites
{
    public interface ISiteResolver
    {
        SiteInfo ResolveSite(Item item);
    }
}
