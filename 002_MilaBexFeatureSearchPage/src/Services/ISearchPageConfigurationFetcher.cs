/*
 * Contract for building the whole search page model in one call.
 */
namespace MilaBex.Feature.SearchPage.Services
{
    using MilaBex.Feature.SearchPage.Models;

    public interface ISearchPageConfigurationFetcher
    {
        SearchPageModel GetSearchPageConfiguration();
    }
}
