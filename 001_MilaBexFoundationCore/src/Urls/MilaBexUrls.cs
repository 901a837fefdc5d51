/*
 * Static endpoint settings read once, when the type is initialized, from Sitecore settings,
 * falling back to built-in defaults when a setting is absent.
 */
namespace MilaBex.Foundation.Core.Urls
{
    using Sitecore.Configuration;

    public static class MilaBexUrls
    {
        public static string SearchStudioAPIEndpoint = Settings.GetSetting("SearchSudioAPIEndpoint", "https://app.search-api.example");
        public static string SearchStudioStaticAssetsEndpoint = Settings.GetSetting("SearchSudioStaticAssetsEndpoint", "https://static.search-assets.example");
    }
}
