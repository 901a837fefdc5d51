/*
 * Renders the search page for the current index core. Both actions fetch the page configuration
 * first and use its index core name to prefer a per-core Razor file on disk over the shared
 * default view; Index also accepts an explicit view override from the rendering parameters.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.IO;
using Sitecore.Mvc.Presentation;
using Sitecore.XA.Foundation.Mvc.Controllers;
using MilaBex.Feature.SearchPage.SXA.Services;
using MilaBex.Feature.SearchPage.SXA.Models;

namespace MilaBex.Feature.SearchPage.SXA.Controllers
{
    public class MilaBexPageSXAController : StandardController
    {
        private readonly ISearchPageConfigurationFetcher _searchPageConfigurationFetcher;
        /// <summary>
        /// Chains to the injecting constructor with a default SearchPageConfigurationFetcher.
        /// </summary>
        public MilaBexPageSXAController() : this( new SearchPageConfigurationFetcher())
        {
        }

        public MilaBexPageSXAController(ISearchPageConfigurationFetcher searchPageConfigurationFetcher)
        {
            _searchPageConfigurationFetcher = searchPageConfigurationFetcher;
        }

        public override ActionResult Index()
        {
            SearchPageModel searchPageModel = _searchPageConfigurationFetcher.GetSearchPageConfiguration();
            // A non-empty OverrideViewName rendering parameter wins outright and skips the
            // per-core file check below.
            string viewName = RenderingContext.Current.Rendering.Parameters["OverrideViewName"];
            if (String.IsNullOrEmpty(viewName))
            {
                viewName = "Index";
                // Looks under the application root, so for core "products" the file is
                // Views\MilaBexPageSXA\products.cshtml; if it exists, "products" replaces "Index"
                // as the view name.
                string newPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\" + searchPageModel.MilaBexConfiguration.IndexCoreName + ".cshtml");
                if (System.IO.File.Exists(newPath))
                {
                    viewName = searchPageModel.MilaBexConfiguration.IndexCoreName;
                }
            }
            return View(viewName, searchPageModel);
        }

        public ActionResult Styling()
        {
            SearchPageModel searchPageModel = _searchPageConfigurationFetcher.GetSearchPageConfiguration();
            string viewName = "Head";
            
            string newPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\Head\" + searchPageModel.MilaBexConfiguration.IndexCoreName + ".cshtml");
            if (System.IO.File.Exists(newPath))
            {
                viewName = searchPageModel.MilaBexConfiguration.IndexCoreName;
            }

            // A full virtual path makes the view resolve inside the Head subfolder rather than the
            // controller's own view folder.
            return View("~/Views/MilaBexPageSXA/Head/" + viewName + ".cshtml");
        }

    }
}
