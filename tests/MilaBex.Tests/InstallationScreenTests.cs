using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Xml;
using MilaBex.Feature.Installation.Controllers;
using MilaBex.Feature.Installation.Models;
using MilaBex.Feature.Connector.Provider;
using MilaBex.Foundation.Core.Configuration;
using MilaBex.Foundation.Core.Constants;
using MilaBex.Foundation.Core.Services;
using Newtonsoft.Json.Linq;
using Sitecore.ContentSearch;
using Sitecore.Data;
using Sitecore.Data.Items;
using Xunit;

namespace MilaBex.Tests
{
    /// <summary>
    /// The configuration screens as the host joins them: MilaBexController with the real handler and services, the
    /// stand-in databases and config in the test's web root, SearchCloud as the search service and its Solr. A request
    /// that follows another in the same session gets a new controller with the previous one's TempData.
    /// </summary>
    [Collection("SearchCloud")]
    public class InstallationScreenTests
    {
        private readonly MilaBexConfigurationHandler handler = new MilaBexConfigurationHandler();

        public InstallationScreenTests()
        {
            TestSite.Reset();
            ContentSearchManager.Initialize();
        }

        private static JToken Answer(JsonResult result) => JToken.Parse((string)result.Data);

        private static MilaBexController Next(MilaBexController previous) => new MilaBexController { TempData = previous.TempData };

        private static async Task<(MilaBexController, string)> SignIn()
        {
            var controller = new MilaBexController();
            return (controller, (string)Answer(await controller.GetToken("demo@example.com", "demo-password"))["token"]);
        }

        /// <summary>Opens the Create page as the sign-in's link does; gives the controller and the page's hidden fields.</summary>
        private static async Task<(MilaBexController, string[])> OpenCreate(string appId, bool shared)
        {
            var (signedIn, token) = await SignIn();
            var controller = Next(signedIn);
            var m = (CreateSearchIndexModel)((ViewResult)controller.Create("app " + appId, appId, "demo-account", token, shared ? "true" : "false")).Model;
            return (Next(controller), new[] { "SearchAppName", m.SearchAppName, "SearchAppId", m.SearchAppId, "Account", m.Account, "Token", m.Token,
                "IsSharedIndex", m.IsSharedIndex.ToString(), "SearchAppUsername", m.SearchAppUsername, "SearchAppPassword", m.SearchAppPassword });
        }

        /// <summary>Binds a posted form as MVC does, validation results going to the controller's ModelState.</summary>
        private static CreateSearchIndexModel Form(Controller controller, IEnumerable<string> hidden, params string[] fields)
        {
            var form = new NameValueCollection();
            var pairs = hidden.Concat(fields).ToArray();
            for (int i = 0; i < pairs.Length; i += 2) form.Add(pairs[i], pairs[i + 1]);
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(CreateSearchIndexModel)),
                ModelState = controller.ModelState,
                ValueProvider = new NameValueCollectionValueProvider(form, CultureInfo.InvariantCulture)
            };
            return (CreateSearchIndexModel)new DefaultModelBinder().BindModel(new ControllerContext(), context);
        }

        private static readonly string[] PlainFields = { "RootItems", "/sitecore/content/Home", "SolrPassword", "reader-password",
            "AdminSolrPassword", "admin-password", "HostedSearchPagePassword", "hosted-password", "ResetDuringRebuild", "true" };

        private static MilaBexConfigurationsModel Screen(ActionResult result) => (MilaBexConfigurationsModel)((ViewResult)result).Model;

        private void Save(params MilaBexConfiguration[] configs)
        {
            handler.SetMilaBexConfigurations(configs.ToList());
            handler.SetSearchStudioCredentials("demo@example.com", "demo-password");
        }

        private static string[] Roots(string core)
        {
            var document = new XmlDocument();
            document.Load(TestSite.PathOf(@"App_Config\Modules\MilaBex\MilaBex.Connector.Provider.config"));
            return document.SelectNodes("//indexes/index[@id='" + core + "']/locations/crawler/Root").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static string[] IndexItems(string database) =>
            Database.GetDatabase(database).GetItem(MilaBexIndex.IndexesFolderId).Children.Select(i => i.Name).ToArray();

        private static string Basic(string user, string password) => Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));

        [Fact]
        public void Configuration_ShowsActivationVersionAccountAndOneRowPerIndex()
        {
            Assert.False(Screen(new MilaBexController().Configuration()).IsPackageActivated);
            Save(ConfigurationHandlerTests.Config("core1", "/sitecore/content/Home"));

            MilaBexConfigurationsModel screen = Screen(new MilaBexController().Configuration());

            Assert.True(screen.IsPackageActivated);
            Assert.Equal("1.0.0.0", screen.MilaBexConnectorForSitecoreVersion);
            Assert.Equal("demo@example.com", screen.SearchStudioUsername);
            MilaBexConfigurationModel row = Assert.Single(screen.Configs);
            Assert.Equal(("core1", "http://127.0.0.1/solr/core1/select", false, true), (row.IndexCoreName, row.SearchEndpoint, row.IsSharedIndex, row.ResetDuringRebuild));
            Assert.Equal(new[] { "/sitecore/content/Home" }, row.RootItems);
        }

        [Fact]
        public async Task SignIn_ListsAccountsAndApps_AndTheCreateLinkCarriesTheSignIn()
        {
            Assert.Null(Answer(await new MilaBexController().GetToken("demo@example.com", "wrong"))["token"]);
            var (controller, token) = await SignIn();

            Assert.Equal("demo-account", (string)Assert.Single(Answer(controller.ListAccounts(token)))["id"]);
            Assert.Equal(new[] { "101:False", "102:True" }, Answer(controller.ListSearchApps("demo-account", token)).Select(a => a["id"] + ":" + a["is_shared"]));
            var create = (CreateSearchIndexModel)((ViewResult)Next(controller).Create("MilaBex shared", "102", "demo-account", token, "true")).Model;
            Assert.Equal(("102", "demo-account", token, true), (create.SearchAppId, create.Account, create.Token, create.IsSharedIndex));
            Assert.Equal(("demo@example.com", "demo-password"), (create.SearchAppUsername, create.SearchAppPassword));
        }

        [Fact]
        public async Task Create_SavesThePlainIndexEverywhereAndTheScreensShowIt()
        {
            var (controller, hidden) = await OpenCreate("101", false);

            var result = (RedirectToRouteResult)controller.Create(Form(controller, hidden, PlainFields));

            Assert.Equal("Configuration", result.RouteValues["action"]);
            Assert.Equal(new[] { "milabex-index-milabexdemo" }, IndexItems("web"));
            MilaBexConfiguration saved = handler.GetMilaBexConfigurationFromIndexCoreName("milabexdemo");
            Assert.Equal(("MilaBex demo", "101", "demo-account", "analytics-key-101"), (saved.SearchAppName, saved.SearchAppId, saved.Account, saved.AnalyticsApiKey));
            Assert.Equal(("reader-password", "admin-password", "hosted-password", true), (saved.SolrPassword, saved.AdminSolrPassword, saved.HostedSearchPagePassword, saved.ResetDuringRebuild));
            Assert.Equal(new[] { "/sitecore/content/Home" }, Roots("milabexdemo"));
            Assert.Equal("demo@example.com", handler.GetMilaBexConfigurations().SearchStudioUsername);

            var client = new WebClient { Headers = { ["Authorization"] = "Basic " + Basic("admin", "admin-password") } };
            JToken cluster = JToken.Parse(client.DownloadString("http://127.0.0.1/solr/admin/collections?action=CLUSTERSTATUS"))["cluster"];
            Assert.NotNull(cluster["collections"]["milabexdemo_rebuild"]);
            Assert.Equal(("milabexdemo", "milabexdemo_rebuild"), ((string)cluster["aliases"]["milabexdemoMainAlias"], (string)cluster["aliases"]["milabexdemoRebuildAlias"]));
            foreach (string part in new[] { "MilaBexPage", "MilaBexPageSXA" })
            {
                string body = File.ReadAllText(TestSite.PathOf(@"Views\" + part + @"\milabexdemo.cshtml"));
                Assert.StartsWith(File.ReadAllText(TestSite.PathOf(@"Content\MilaBex\SearchPage" + (part.EndsWith("SXA") ? "SXA" : "") + @"\Index.cshtml")), body);
                Assert.Contains("<h1>MilaBex demo</h1>", body);
                Assert.Contains("<title>MilaBex demo</title>", File.ReadAllText(TestSite.PathOf(@"Views\" + part + @"\Head\milabexdemo.cshtml")));
            }

            Assert.Equal("milabexdemo", Assert.Single(Screen(Next(controller).Configuration()).Configs).IndexCoreName);
            Assert.IsType<MilaBexSearchIndex>(ContentSearchManager.GetIndex("milabexdemo"));
        }

        [Fact]
        public void Edit_ChangesRootsPasswordsAndResetInTheItemTheProviderConfigAndTheScreen()
        {
            Save(ConfigurationHandlerTests.Config("core1", "/sitecore/content"));
            Assert.IsType<RedirectToRouteResult>(new MilaBexController().Edit("nosuch"));
            var shown = (CreateSearchIndexModel)((ViewResult)new MilaBexController().Edit("core1")).Model;
            Assert.Equal(("core1", "admin-password", true), (shown.IndexCoreName, shown.AdminSolrPassword, shown.ResetDuringRebuild));
            Assert.False(string.IsNullOrEmpty(shown.Token));

            var controller = new MilaBexController();
            var result = (ViewResult)controller.Edit(Form(controller, new[] { "IndexCoreName", "core1", "IsSharedIndex", "False" },
                "RootItems", "/sitecore/content/Home", "RootItems", "", "RootItems", "/sitecore/media library",
                "SolrPassword", "new-reader", "AdminSolrPassword", "new-admin", "HostedSearchPagePassword", "new-hosted", "ResetDuringRebuild", "false"));

            Assert.Equal("Configuration", result.ViewName);
            MilaBexConfigurationModel row = Assert.Single(Screen(result).Configs);
            Assert.Equal(new[] { "/sitecore/content/Home", "/sitecore/media library" }, row.RootItems);
            Assert.False(row.ResetDuringRebuild);
            MilaBexConfiguration saved = handler.GetMilaBexConfigurationFromIndexCoreName("core1");
            Assert.Equal(("new-reader", "new-admin", "new-hosted", false), (saved.SolrPassword, saved.AdminSolrPassword, saved.HostedSearchPagePassword, saved.ResetDuringRebuild));
            Assert.Equal(new[] { "/sitecore/content/Home", "/sitecore/media library" }, Roots("core1"));
        }

        [Fact]
        public void DeleteConfigurations_RemovesTheChosenCoresItemsFromBothDatabasesAndTheirProviderNodes()
        {
            Save(ConfigurationHandlerTests.Config("core1", "/sitecore/content"), ConfigurationHandlerTests.Config("core2", "/sitecore/content"),
                ConfigurationHandlerTests.Config("core3", "/sitecore/content"));

            var controller = new MilaBexController();

            Assert.IsType<RedirectToRouteResult>(controller.DeleteConfigurations("core1;core3"));

            Assert.Equal(new[] { "milabex-index-core2" }, IndexItems("master"));
            Assert.Equal(new[] { "milabex-index-core2" }, IndexItems("web"));
            Assert.Empty(Roots("core1"));
            Assert.Single(Roots("core2"));
            Assert.Equal("core2", Assert.Single(Screen(Next(controller).Configuration()).Configs).IndexCoreName);
        }

        [Fact]
        public async Task Sync_RewritesTheChosenCoresViewsFromTheHostedPage_SampleOnTop()
        {
            MilaBexConfiguration config = ConfigurationHandlerTests.Config("synced", "/sitecore/content");
            config.Account = "demo-account";
            config.HostedSearchPagePassword = "hosted-password";
            Save(config);
            string[] views = { @"Views\MilaBexPage\synced.cshtml", @"Views\MilaBexPage\Head\synced.cshtml", @"Views\MilaBexPageSXA\synced.cshtml", @"Views\MilaBexPageSXA\Head\synced.cshtml" };
            foreach (string view in views) File.WriteAllText(TestSite.PathOf(view), "old");
            var (controller, token) = await SignIn();

            Assert.IsType<JsonResult>(Next(controller).Sync(new SyncRequestModel { IndexCoreNames = "synced;unknown", Token = token }));

            string[] synced = views.Select(v => File.ReadAllText(TestSite.PathOf(v))).ToArray();
            Assert.StartsWith(File.ReadAllText(TestSite.PathOf(@"Content\MilaBex\SearchPage\Index.cshtml")), synced[0]);
            Assert.StartsWith(File.ReadAllText(TestSite.PathOf(@"Content\MilaBex\SearchPageSXA\Index.cshtml")), synced[2]);
            Assert.StartsWith(File.ReadAllText(TestSite.PathOf(@"Content\MilaBex\SearchPageSXA\Head.cshtml")), synced[3]);
            foreach (string body in new[] { synced[0], synced[2] })
            {
                Assert.Contains("searchAdditionalArgs: '@Html.Raw(@additionalArgs)'", body);
                Assert.DoesNotContain("searchAdditionalArgs: 'hl.fragsize=200'", body);
            }
            Assert.All(new[] { synced[1], synced[3] }, head => Assert.Contains("<title>MilaBex demo</title>", head));

            config.HostedSearchPagePassword = "wrong";
            Save(config);
            foreach (string view in views) File.WriteAllText(TestSite.PathOf(view), "old");
            Assert.IsType<JsonResult>(Next(controller).Sync(new SyncRequestModel { IndexCoreNames = "synced", Token = token }));
            Assert.All(views, view => Assert.Equal("old", File.ReadAllText(TestSite.PathOf(view))));
        }

        [Fact]
        public void Lookups_ReadWebFirstThenMaster_AndGiveTheFieldMappingsForPlainAndSharedIndexes()
        {
            Save(ConfigurationHandlerTests.Config("core1", "/sitecore/content"));
            Item inMaster = Database.GetDatabase("master").GetItem(MilaBexIndex.IndexesFolderId).Children.Single();
            inMaster.Editing.BeginEdit();
            inMaster.Fields["SearchAppName"].Value = "unpublished";
            inMaster.Editing.EndEdit();

            Assert.NotEqual("unpublished", handler.GetMilaBexConfigurationFromIndexCoreName("core1").SearchAppName);
            Database.GetDatabase("web").GetItem(MilaBexIndex.IndexesFolderId).Children.Single().Delete();
            Assert.Equal("unpublished", handler.GetMilaBexConfigurationFromIndexCoreName("core1").SearchAppName);
            Assert.Equal("core1", handler.GetMilaBexConfigurationsDictionaryByUrl()["http://127.0.0.1/solr/core1/select"].IndexCoreName);

            var services = new SearchAppServices();
            var plain = new Dictionary<string, string> { ["title"] = "ResultTitle_t", ["url"] = "ResultURL_s", ["ribbon"] = "ResultRibbon_s", ["paths"] = "ResultPaths_sm", ["date"] = "ResultDate_dt" };
            Assert.Equal(plain, services.GetResultsFieldMapping(services.GetToken("demo@example.com", "demo-password"), "demo-account", "101"));
            Assert.Equal(plain, services.GetResultsFieldMappingFromQuery("http://127.0.0.1/solr/milabexdemo/select", false, Basic("reader", "reader-password")));
            Assert.Equal(new Dictionary<string, string> { ["title"] = "ResultTitle_t", ["url"] = "ResultURL_s" },
                services.GetResultsFieldMappingFromQuery("http://127.0.0.1/12/milabexshared/emselect", true, "shared-read-token-102"));
        }

        [Fact]
        public async Task Create_RefusesACoreThatIsAlreadyConfigured()
        {
            Save(ConfigurationHandlerTests.Config("milabexdemo", "/sitecore/content"));
            var (controller, hidden) = await OpenCreate("101", false);

            var result = (ViewResult)controller.Create(Form(controller, hidden, PlainFields));

            Assert.Equal("Create", result.ViewName);
            Assert.Equal("Sitecore doesn't support two or more cores with the same name.", controller.ModelState["error"].Errors.Single().ErrorMessage);
            Assert.Equal(new[] { "/sitecore/content" }, Roots("milabexdemo"));
        }

        [Fact]
        public async Task Create_RefusesAFormWithoutRootItems()
        {
            var (controller, hidden) = await OpenCreate("101", false);

            var result = (ViewResult)controller.Create(Form(controller, hidden, PlainFields.Skip(2).Concat(new[] { "RootItems", "" }).ToArray()));

            Assert.Equal("Create", result.ViewName);
            Assert.Equal("Please enter at least one Root Item.", controller.ModelState["error"].Errors.Single().ErrorMessage);
            Assert.False(handler.IsPackageActivated());
        }

        [Fact]
        public async Task Create_WithATokenTheServiceRefuses_ShowsTheErrorOnTheCreateScreen()
        {
            var (controller, hidden) = await OpenCreate("101", false);

            var result = (ViewResult)controller.Create(Form(controller, hidden.Select(v => v == hidden[7] ? "refused" : v), PlainFields));

            Assert.Equal("Create", result.ViewName);
            Assert.False(controller.ModelState.IsValid);
            Assert.False(handler.IsPackageActivated());
        }

        [Fact]
        public async Task Create_AsksTheSolrPasswordsOnlyForAPlainIndex()
        {
            string[] noPasswords = { "RootItems", "/sitecore/content" };
            var (plain, plainHidden) = await OpenCreate("101", false);
            Assert.Equal("Create", ((ViewResult)plain.Create(Form(plain, plainHidden, noPasswords))).ViewName);
            Assert.Equal(new[] { "AdminSolrPassword", "SolrPassword" }, plain.ModelState.Where(e => e.Value.Errors.Any()).Select(e => e.Key).OrderBy(k => k));
            Assert.False(handler.IsPackageActivated());

            var (shared, sharedHidden) = await OpenCreate("102", true);
            Assert.IsType<RedirectToRouteResult>(shared.Create(Form(shared, sharedHidden, noPasswords)));
            MilaBexConfiguration saved = handler.GetMilaBexConfigurationFromIndexCoreName("milabexshared");
            Assert.Equal((true, "http://127.0.0.1/12/milabexshared/emselect", "shared-read-token-102"), (saved.IsSharedIndex, saved.SearchEndpoint, saved.SharedIndexReadApiKey));
        }

        [Fact]
        public void DeleteConfigurations_WithTheSearchServiceDown_ShowsTheErrorOnTheConfigurationScreen()
        {
            Save(ConfigurationHandlerTests.Config("core1", "/sitecore/content"));
            File.WriteAllText(TestSite.PathOf(@"App_Config\Include\Unreachable.config"),
                "<configuration><sitecore><settings><setting name=\"SearchSudioAPIEndpoint\" value=\"http://127.0.0.1:9\" /></settings></sitecore></configuration>");
            var controller = new MilaBexController();

            var result = (ViewResult)controller.DeleteConfigurations("core1");

            Assert.Equal("Configuration", result.ViewName);
            Assert.False(controller.ModelState.IsValid);
            Assert.Equal("core1", Assert.Single(Screen(result).Configs).IndexCoreName);
            Assert.Equal(new[] { "milabex-index-core1" }, IndexItems("web"));
        }
    }
}
