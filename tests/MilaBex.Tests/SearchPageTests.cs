/*
 * Runs the MVC and SXA search page controllers, and the fetchers behind them, against two saved
 * indexes whose roots are the media library and Home. The tests pin how an index is chosen (by
 * where the page lies, by a core override, or by the SXA index field), which view names come back,
 * and how the search model and language are filled in. Tests edit items and copy view files, and
 * these changes stay within one test because xUnit builds a new instance, and so reruns the
 * constructor, for each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using MilaBex.Feature.SearchPage.Controllers;
using MilaBex.Feature.SearchPage.Models;
using MilaBex.Feature.SearchPage.SXA.Controllers;
using MilaBex.Feature.SearchPage.Services;
using MilaBex.Foundation.Core.Configuration;
using MilaBex.Foundation.Core.Constants;
using MilaBex.Foundation.Core.Exceptions;
using MilaBex.Foundation.Core.Fetchers;
using MilaBex.Foundation.Core.Indexes;
using Sitecore.ContentSearch;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Mvc.Presentation;
using Xunit;
using SxaFetcher = MilaBex.Feature.SearchPage.SXA.Services.SearchPageConfigurationFetcher;
using SxaModel = MilaBex.Feature.SearchPage.SXA.Models.SearchPageModel;

namespace MilaBex.Tests
{
    /// <summary>
    /// The search page renderings as the host joins them: two saved indexes ("First" rooted at the media library, "Second"
    /// at Home) created by the content search manager, the web database as context, and a rendering context.
    /// </summary>
    public class SearchPageTests
    {
        private const string Search = "/sitecore/content/Home/Search", SxaSearch = "/sitecore/content/Home/SXA Search";

        public SearchPageTests()
        {
            // Reset deletes and recopies the site folders, so view files copied by an earlier test
            // are gone; the configurations are saved before Initialize creates the indexes from
            // them.
            TestSite.Reset();
            new MilaBexConfigurationHandler().SetMilaBexConfigurations(new List<MilaBexConfiguration>
            {
                ConfigurationHandlerTests.Config("First", "/sitecore/media library"),
                ConfigurationHandlerTests.Config("Second", "/sitecore/content/Home")
            });
            ContentSearchManager.Initialize();
            Sitecore.Context.Database = Database.GetDatabase("web");
            Sitecore.Context.Item = Item(Search);
        }

        private static Item Item(string path) => Sitecore.Context.Database.GetItem(path);

        /// <summary>
        /// Replaces the whole rendering context, so each call drops the previous datasource and
        /// parameters; parameters are a key=value string such as "OverrideViewName=Second".
        /// </summary>
        private static void Render(string datasource, string parameters = "") =>
            RenderingContext.Current = new RenderingContext { Rendering = new Rendering { DataSource = datasource, Parameters = new RenderingParameters(parameters) } };

        private static void Set(string path, string field, string value)
        {
            Item item = Item(path);
            item.Editing.BeginEdit();
            item.Fields[field].Value = value;
            item.Editing.EndEdit();
        }

        /// <summary>
        /// Single throws if no index item, or more than one, carries that core's name, so a wrong
        /// core name fails the test at setup.
        /// </summary>
        private static string IndexItemId(string core) =>
            Sitecore.Context.Database.GetItem(MilaBexIndex.IndexesFolderId).Children.Single(i => i.Name == "milabex-index-" + core).ID.ToString();

        [Fact]
        public void MvcRendering_ShowsTheIndexWhoseRootHoldsThePage_InTheViewOverrideViewNameNames()
        {
            Render(Search);
            // The Search page lies under Home, the root of "Second", so that index is chosen; with
            // no OverrideViewName parameter the view name is empty and MVC falls back to the
            // action name.
            var result = (ViewResult)new MilaBexPageController().Index();

            Assert.Equal("", result.ViewName);
            var model = (SearchPageModel)result.Model;
            Assert.Equal("Second", model.MilaBexConfiguration.IndexCoreName);
            Assert.Equal("http://127.0.0.1/solr/Second/select", model.MilaBexConfiguration.SearchEndpoint);
            Assert.Equal("en", model.Language);
            Assert.Equal("by-url", model.SearchModel);
            Assert.Equal("title_t", model.ResultTemplateFields.TitleField);

            Render(Search, "OverrideViewName=Second");
            Assert.Equal("Second", ((ViewResult)new MilaBexPageController().Index()).ViewName);
        }

        [Fact]
        public void SxaRendering_ShowsTheIndexChosenOnTheDatasource_InThePerCoreViewsOnceTheyExist()
        {
            // The SXA page picks its index by item ID rather than by location, so "First" wins
            // even though the page lies under Home.
            Set(SxaSearch, "MilaBexIndex", IndexItemId("First"));
            Sitecore.Context.Language = Language.Parse("fr-CA");
            Render(SxaSearch);
            var controller = new MilaBexPageSXAController();

            var index = (ViewResult)controller.Index();
            // No per-core views exist yet, so the default Index and Head views are expected.
            Assert.Equal("Index", index.ViewName);
            var model = (SxaModel)index.Model;
            Assert.Equal("First", model.MilaBexConfiguration.IndexCoreName);
            Assert.Equal("fr-CA", model.Language);
            Assert.Equal("sxa-model", model.SearchModel);
            Assert.Equal("~/Views/MilaBexPageSXA/Head/Head.cshtml", ((ViewResult)controller.Styling()).ViewName);

            // What the create pipeline does for the core: the samples copied next to the default views.
            File.Copy(TestSite.PathOf("Content/MilaBex/SearchPageSXA/Index.cshtml"), TestSite.PathOf("Views/MilaBexPageSXA/First.cshtml"));
            File.Copy(TestSite.PathOf("Content/MilaBex/SearchPageSXA/Head.cshtml"), TestSite.PathOf("Views/MilaBexPageSXA/Head/First.cshtml"));
            // Once files named after the core exist, both actions switch to them.
            Assert.Equal("First", ((ViewResult)controller.Index()).ViewName);
            Assert.Equal("~/Views/MilaBexPageSXA/Head/First.cshtml", ((ViewResult)controller.Styling()).ViewName);
        }

        /// <summary>
        /// Home has neither a SearchModel value nor a matching rule, so null is expected.
        /// </summary>
        [Theory]
        [InlineData(SxaSearch, "sxa-model")] // the SearchModel field
        [InlineData(Search, "by-url")]       // the first rule whose condition holds (the one before it does not)
        [InlineData("/sitecore/content/Home", null)]
        public void SearchModel_IsTheFieldElseTheFirstMatchingRuleElseNothing(string datasource, string expected)
        {
            Render(datasource);
            Assert.Equal(expected, new SearchModelFetcher().GetSearchModel());
        }

        [Fact]
        public void CoreName_TheDatasourceOverrideWinsOverTheResolvedIndex_WhichElseIsTheFirst()
        {
            Render(Search);
            // The resolver gives the core name lowercased, while the configuration fetcher keeps
            // the configured casing.
            Assert.Equal("second", new IndexResolver().GetCurrentIndexCoreName());

            // "FIRST" still resolves to "First", so the override is matched without regard to case
            // and beats the location-based choice.
            Set(Search, "OverrideCoreIndexName", "FIRST");
            Assert.Equal("First", new SearchPageConfigurationFetcher().GetSearchPageConfiguration().MilaBexConfiguration.IndexCoreName);

            // /sitecore/system lies under neither root, so the first configuration is used.
            Sitecore.Context.Item = Item("/sitecore/system");
            Assert.Equal("first", new IndexResolver().GetCurrentIndexCoreName());
        }

        [Fact]
        public void SxaIndex_NotSelectedOrNotFound_ThrowsItsException()
        {
            Render(SxaSearch);
            // Right after Reset the MilaBexIndex field is empty, which raises the not-selected
            // exception naming the datasource path.
            var notSelected = Assert.Throws<MilaBexIndexNotSelectedException>(() => new SxaFetcher().GetSearchPageConfiguration());
            Assert.Contains("'" + SxaSearch + "' doesn't have a MilaBex index selected", notSelected.Message);

            // A fresh random ID matches no index item, so the not-found exception carries that ID
            // back.
            string missing = ID.NewID.ToString();
            Set(SxaSearch, "MilaBexIndex", missing);
            Assert.Equal(missing, Assert.Throws<MilaBexIndexNotFoundException>(() => new SxaFetcher().GetSearchPageConfiguration()).SitecoreIndexId);
        }

        [Fact]
        public void LanguageWithoutCountry_IsTheLowercasedTwoLetterPrefix()
        {
            // At most two letters are kept and lowercased; shorter input is kept whole, and empty
            // input yields null.
            Assert.Equal("fr", new SxaModel { Language = "fr-CA" }.LanguageWithoutCountry);
            Assert.Equal("en", new SxaModel { Language = "EN" }.LanguageWithoutCountry);
            Assert.Equal("x", new SxaModel { Language = "x" }.LanguageWithoutCountry);
            Assert.Null(new SxaModel { Language = "" }.LanguageWithoutCountry);
        }
    }
}
