/*
 * Gathers everything the search page view needs into one SearchPageModel. The search model, result
 * template fields and an optional core-name override come from the search model fetcher, and the
 * language comes from the current page. The override, or else the current index's core name,
 * selects one entry from the configuration dictionary.
 */
namespace MilaBex.Feature.SearchPage.Services
{
    using MilaBex.Feature.SearchPage.Models;
    using MilaBex.Foundation.Core.Configuration;
    using MilaBex.Foundation.Core.Fetchers;
    using MilaBex.Foundation.Core.Indexes;

    public class SearchPageConfigurationFetcher : ISearchPageConfigurationFetcher
    {
        private readonly IMilaBexConfigurationHandler _configurationFetcher;
        private readonly IIndexResolver _indexResolver;
        private readonly ILanguageFetcher _languageFetcher;
        private readonly ISearchModelFetcher _searchModelFetcher;

        /// <summary>
        /// The parameterless constructor wires the concrete Foundation implementations, and the
        /// other constructor lets callers substitute any of the four dependencies.
        /// </summary>
        public SearchPageConfigurationFetcher()
            : this(
                new MilaBexConfigurationHandler(),
                new IndexResolver(),
                new LanguageFetcher(),
                new SearchModelFetcher())
        {
        }

        public SearchPageConfigurationFetcher(
            IMilaBexConfigurationHandler configurationFetcher,
            IIndexResolver indexResolver,
            ILanguageFetcher languageFetcher,
            ISearchModelFetcher searchModelFetcher)
        {
            _configurationFetcher = configurationFetcher;
            _indexResolver = indexResolver;
            _languageFetcher = languageFetcher;
            _searchModelFetcher = searchModelFetcher;
        }

        public SearchPageModel GetSearchPageConfiguration()
        {
            string searchModel = _searchModelFetcher.GetSearchModel();
            var resultTemplateFields = _searchModelFetcher.GetResultTemplateFields();
            var milaBexConfigurations = _configurationFetcher.GetMilaBexConfigurationsDictionaryLowercased();
            // The name is lowercased to match the lowercased configuration keys looked up below.
            string overrideCoreIndexName = _searchModelFetcher.GetOverrideCoreIndexName().ToLower();

            // An empty override falls back to the core name the index resolver reports as current.
            if (string.IsNullOrEmpty(overrideCoreIndexName))
                overrideCoreIndexName = _indexResolver.GetCurrentIndexCoreName();

            string currentPageLanguage = _languageFetcher.GetCurrentPageLanguage();
            // Only the entry for the chosen core is kept, so the other fetched configurations go
            // unused.
            var milaBexConfiguration = milaBexConfigurations[overrideCoreIndexName];

            return new SearchPageModel
                            {
                                MilaBexConfiguration = milaBexConfiguration,
                                Language = currentPageLanguage,
                                SearchModel = searchModel,
                                ResultTemplateFields = resultTemplateFields
                            };
        }
    }
}
