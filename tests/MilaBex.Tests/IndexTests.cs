using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MilaBex.Feature.Connector.Processors;
using MilaBex.Feature.Connector.Provider;
using MilaBex.Foundation.Core.Configuration;
using MilaBex.Foundation.Core.Constants;
using Newtonsoft.Json.Linq;
using Sitecore.Abstractions;
using Sitecore.Configuration;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Maintenance.Schema;
using Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema;
using Sitecore.Data;
using Sitecore.DependencyInjection;
using Xunit;

namespace MilaBex.Tests
{
    /// <summary>The MilaBex index in the host's hands: created from config, its schema populated, rebuilt into SearchCloud's Solr.</summary>
    [Collection("SearchCloud")]
    public class IndexTests
    {
        private const string Core = "milabexdemo", Root = "/sitecore/content/Index Test";

        public IndexTests() => TestSite.Reset();

        /// <summary>The host's services as it boots them: its own, then each services configurator in config.</summary>
        private static IServiceProvider Services()
        {
            var services = new ServiceCollection();
            services.AddSingleton(new BaseSettings());
            services.AddOptions();
            services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
            services.AddHealthChecks();
            foreach (XmlElement node in Factory.GetConfigNodes("services/configurator[@type]").OfType<XmlElement>())
                ((IServicesConfigurator)Factory.CreateObject(node, true)).Configure(services);
            return services.BuildServiceProvider();
        }

        private static void Save(bool resetDuringRebuild = false)
        {
            MilaBexConfiguration config = ConfigurationHandlerTests.Config(Core, Root);
            config.ResetDuringRebuild = resetDuringRebuild;
            new MilaBexConfigurationHandler().SetMilaBexConfigurations(new List<MilaBexConfiguration> { config });
        }

        /// <summary>The demo app's index over the test content, created by the host from config, its schema populated.</summary>
        private static MilaBexSearchIndex Index(bool resetDuringRebuild = false)
        {
            Save(resetDuringRebuild);
            ContentSearchManager.Initialize();
            var index = (MilaBexSearchIndex)ContentSearchManager.GetIndex(Core);
            Services().GetRequiredService<BaseIndexSchemaPopulate>().PopulateSchema(index);
            return index;
        }

        private static string Solr(string path, string body = null)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:admin-password"));
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return body == null ? client.DownloadString("http://127.0.0.1/solr/" + Core + path) : client.UploadString("http://127.0.0.1/solr/" + Core + path, body);
            }
        }

        /// <summary>The index's documents in Solr.</summary>
        private static JObject[] Docs() =>
            JObject.Parse(Solr("/select?wt=json&rows=1000&q=_indexname:" + Core))["response"]["docs"].Cast<JObject>().ToArray();

        private static string[] Fields() => JObject.Parse(Solr("/schema"))["schema"]["fields"].Select(f => (string)f["name"]).ToArray();

        /// <summary>Reads the index's document count in Solr when crawling starts.</summary>
        private class Probe : IProviderCrawler
        {
            public int Seen = -1;
            public void RebuildFromRoot(IProviderUpdateContext context, IndexingOptions indexingOptions, CancellationToken cancellationToken) => Seen = Docs().Length;
        }

        [Fact]
        public void Rebuild_PutsADocumentPerItemUnderTheRootIntoSolr_AndTheSummaryCountsThem()
        {
            MilaBexSearchIndex index = Index();

            index.Rebuild();

            JObject[] docs = Docs();
            Assert.Equal(Database.GetDatabase("web").GetItem(Root).Axes.GetDescendants().Length + 1, docs.Length);
            JObject page = docs.Single(d => (string)d["_fullpath"] == "/sitecore/content/index test/page one");
            Assert.Equal("sitecore://web/{d1000000-0000-0000-0000-000000000011}?lang=en&ver=1", (string)page["_uniqueid"]);
            Assert.Equal("One", (string)page["title_t"]);
            Assert.Equal("First page", (string)page["ResultTitle_t"]);
            Assert.Equal("/page-one", (string)page["ResultURL_s"]);
            Assert.Equal("One | First page", (string)page["RenderedContent_t"]);
            Assert.Single(docs.Select(d => (string)d["rebuildtimestamp_t"]).Distinct());
            Assert.Equal((long)JObject.Parse(Solr("/select?wt=json&rows=0&q=*:*"))["response"]["numFound"], index.Summary.NumberOfDocuments);
        }

        [Fact]
        public void Rebuild_WritesIntoTheCoreOnThePortThatTheEndpointNames()
        {
            Process other = SearchCloudFixture.Start(8983);
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:admin-password"));
                    client.DownloadString("http://127.0.0.1:8983/solr/admin/collections?action=CREATE&name=MilaBexCase&collection.configName=milabexdemo_cfg");
                    MilaBexConfiguration config = ConfigurationHandlerTests.Config("MilaBexCase", Root);
                    config.SearchEndpoint = "http://127.0.0.1:8983/solr/MilaBexCase/select";
                    new MilaBexConfigurationHandler().SetMilaBexConfigurations(new List<MilaBexConfiguration> { config });
                    ContentSearchManager.Initialize();
                    var index = (MilaBexSearchIndex)ContentSearchManager.GetIndex("milabexcase");
                    Services().GetRequiredService<BaseIndexSchemaPopulate>().PopulateSchema(index);

                    index.Rebuild();

                    JToken found = JObject.Parse(client.DownloadString("http://127.0.0.1:8983/solr/MilaBexCase/select?wt=json&rows=0&q=_indexname:milabexcase"))["response"]["numFound"];
                    Assert.Equal(Database.GetDatabase("web").GetItem(Root).Axes.GetDescendants().Length + 1, (int)found);
                }
            }
            finally { other.Kill(); }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RebuildAfterADelete_DropsOnlyThatItemsDocument_EmptyingTheIndexFirstOnlyWithResetDuringRebuild(bool reset)
        {
            MilaBexSearchIndex index = Index(reset);
            index.Rebuild();
            int before = Docs().Length;
            Database.GetDatabase("web").GetItem(Root + "/Page Two").Delete();
            var probe = new Probe();
            index.Crawlers.Insert(0, probe);

            index.Rebuild();

            Assert.Equal(reset ? 0 : before, probe.Seen);
            JObject[] docs = Docs();
            Assert.Equal(before - 1, docs.Length);
            Assert.DoesNotContain(docs, d => ((string)d["_fullpath"]).EndsWith("/page two"));
        }

        [Fact]
        public void AnIndexWithoutConfiguration_LogsTheModulesErrorAndLeavesTheHostRunning()
        {
            const string error = "ERROR [MilaBex] Can't initialize index core '" + Core + "'.";
            int logged = Sitecore.Diagnostics.Log.Entries.Count(e => e == error);
            Save();
            Database.GetDatabase("master").GetItem(MilaBexIndex.IndexesFolderId).Children.Single().Delete();

            ContentSearchManager.Initialize();
            ISearchIndex index = ContentSearchManager.GetIndex(Core);

            Assert.IsType<MilaBexSearchIndex>(index);
            Assert.Equal(logged + 1, Sitecore.Diagnostics.Log.Entries.Count(e => e == error));
        }

        [Fact]
        public void Populate_DeletesTheFieldTheIndexDoesNotDefineAndAddsTheOneTheSchemaLacks_ThenSendsNothing()
        {
            MilaBexSearchIndex index = Index();
            Solr("/schema", "{\"add-field\":{\"name\":\"stale\",\"type\":\"string\"},\"delete-field\":{\"name\":\"_group\"}}");
            var populate = Services().GetRequiredService<BaseIndexSchemaPopulate>();

            populate.PopulateSchema(index);

            Assert.DoesNotContain("stale", Fields());
            Assert.Contains("_group", Fields());
            string schema = Solr("/schema");
            populate.PopulateSchema(index);
            Assert.Equal(schema, Solr("/schema"));
            var noCores = new PopulateManagedSchemaArgs(index) { Cores = new string[0] };
            Assert.Equal("Index contains no Solr's core.", Assert.Throws<InvalidOperationException>(() => new MilaBexPopulateFields().Process(noCores)).Message);
        }

        [Fact]
        public void HealthChecks_CheckTheSelectHandlerOfEachCoreOfTheHostsOwnIndexes()
        {
            Save();

            HealthReport report = Services().GetRequiredService<HealthCheckService>().CheckHealthAsync().GetAwaiter().GetResult();

            Assert.Equal(new[] { "milabexshared", "sitecore_master" }, report.Entries.Keys.OrderBy(k => k));
            Assert.Equal(HealthStatus.Healthy, report.Entries["milabexshared"].Status);
            Assert.Equal(HealthStatus.Unhealthy, report.Entries["sitecore_master"].Status);
            Assert.Equal(new[] { "ready" }, report.Entries["sitecore_master"].Tags);
        }
    }
}
