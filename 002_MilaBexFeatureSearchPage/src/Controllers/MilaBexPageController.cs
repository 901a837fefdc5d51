/*
 * Renders the search page. It builds the page model through the configuration fetcher and passes
 * it to a view chosen by the current Sitecore rendering's parameters.
 */
namespace MilaBex.Feature.SearchPage.Controllers
{
    using System.Web.Mvc;
    using MilaBex.Feature.SearchPage.Services;
    using Sitecore.Mvc.Presentation;

    public class MilaBexPageController : Controller
    {
        private readonly SearchPageConfigurationFetcher _searchPageConfigurationFetcher;

        /// <summary>
        /// The default constructor creates its own fetcher, while the other constructor accepts one
        /// supplied by the caller.
        /// </summary>
        public MilaBexPageController()
            : this(new SearchPageConfigurationFetcher())
        {
        }

        public MilaBexPageController(SearchPageConfigurationFetcher searchPageConfigurationFetcher)
        {
            _searchPageConfigurationFetcher = searchPageConfigurationFetcher;
        }

        public ActionResult Index()
        {
            var model = _searchPageConfigurationFetcher.GetSearchPageConfiguration();
            string viewName = RenderingContext.Current.Rendering.Parameters["OverrideViewName"];

            // A null or empty OverrideViewName parameter keeps the view resolved by convention for
            // the Index action.
            return string.IsNullOrEmpty(viewName) ? View(model) : View(viewName, model);
        }
    }
}
