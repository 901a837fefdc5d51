/*
 * Assembles the SearchPageModel that the controller hands to its views from three separate
 * sources: the search model string, the configuration read from the search page item, and the
 * current page language. The interface lets the controller take another fetcher through its
 * constructor, and the parameterless constructor here builds default implementations of each
 * dependency.
 */
using HtmlAgilityPack;
using RestSharp;
using MilaBex.Feature.SearchPage.SXA.Models;
using Sitecore.Diagnostics;

namespace MilaBex.Feature.SearchPage.SXA.Services
{
    public interface ISearchPageConfigurationFetcher
    {
        SearchPageModel GetSearchPageConfiguration();
    }

    public class SearchPageConfigurationFetcher : ISearchPageConfigurationFetcher
    {
        private readonly MilaBex.Foundation.Core.Configuration.IMilaBexConfigurationHandler _configurationFetcher;
        private readonly MilaBex.Foundation.Core.Indexes.IIndexResolver _indexResolver;
        private readonly MilaBex.Foundation.Core.Fetchers.ILanguageFetcher _languageFetcher;
        private readonly MilaBex.Foundation.Core.Fetchers.ISearchModelFetcher _searchModelFetcher;
        private readonly MilaBex.Foundation.Core.Services.ISearchAppServices _searchAppServices;

        /// <summary>
        /// Default dependencies for callers that construct the fetcher without arguments.
        /// </summary>
        public SearchPageConfigurationFetcher() : this(new MilaBex.Foundation.Core.Configuration.MilaBexConfigurationHandler(), new MilaBex.Foundation.Core.Fetchers.LanguageFetcher(), new MilaBex.Foundation.Core.Fetchers.SearchModelFetcher(), new MilaBex.Foundation.Core.Services.SearchAppServices())
        {
        }

        public SearchPageConfigurationFetcher(MilaBex.Foundation.Core.Configuration.IMilaBexConfigurationHandler configurationFetcher, MilaBex.Foundation.Core.Fetchers.ILanguageFetcher languageFetcher, MilaBex.Foundation.Core.Fetchers.ISearchModelFetcher searchModelFetcher, MilaBex.Foundation.Core.Services.ISearchAppServices searchAppServices)
        {
            _configurationFetcher = configurationFetcher;
            _languageFetcher = languageFetcher;
            _searchModelFetcher = searchModelFetcher;
            _searchAppServices = searchAppServices;
        }

        /// <summary>
        /// Each call queries all three sources anew and stores their results on the model
        /// unchanged; none of the three calls uses another's result, so their order carries no
        /// dependency.
        /// </summary>
        public SearchPageModel GetSearchPageConfiguration()
        {
            string searchModel = _searchModelFetcher.GetSearchModel();
            var milaBexConfig = _configurationFetcher.GetMilaBexConfigurationFromSearchPageItem();
            string language = _languageFetcher.GetCurrentPageLanguage();

            return new SearchPageModel() { MilaBexConfiguration = milaBexConfig, Language = language, SearchModel = searchModel };
        }
    }
}
