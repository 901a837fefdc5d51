/*
 * Finds the Sitecore site an item belongs to. Candidates must lie outside the excluded system site
 * list, have a non-empty root path that prefixes the item's path (ignoring case), and use the
 * item's database. The one with the longest root path wins, or null if none match. For example,
 * roots /sitecore/content and /sitecore/content/home both match /sitecore/content/home/news, and
 * the second wins.
 */
namespace MilaBex.Foundation.Core.Sites
{
    using Sitecore.Data.Items;
    using System.Linq;
    using Sitecore.Data;
    using Sitecore.Sites;
    using Sitecore.Web;

    public class SiteResolver : ISiteResolver
    {
        private readonly string[] NOT_INCLUDED_SITES = { "shell", "login", "admin", "service", "modules_shell", "modules_website" };

        public SiteInfo ResolveSite(Item item)
        {
            string itemPath = item.Paths.FullPath;
            string database = item.Database.Name;
            return SiteContextFactory.Sites
                                            // ignore sites that are not include sites
                                            .Where(s =>
                                                s.RootPath != "" &&
                                                itemPath.StartsWith(s.RootPath, System.StringComparison.OrdinalIgnoreCase) &&
                                                s.Database == database &&
                                                !NOT_INCLUDED_SITES.Contains(s.Name)
                                                )
                                            // apply most exact match only
                                            .OrderByDescending(s => s.RootPath.Length)
                                            .FirstOrDefault();
        }
    }
}
