using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MilaBex.Foundation.Core.Configuration;
using MilaBex.Foundation.Core.Constants;
using Sitecore.Data;
using Xunit;

namespace MilaBex.Tests
{
    public class ConfigurationHandlerTests
    {
        private const string ProviderConfig = @"App_Config\Modules\MilaBex\MilaBex.Connector.Provider.config";

        public ConfigurationHandlerTests() => TestSite.Reset();

        internal static MilaBexConfiguration Config(string core, params string[] roots) => new MilaBexConfiguration
        {
            IndexCoreName = core,
            RootItems = roots,
            SearchEndpoint = "http://127.0.0.1/solr/" + core + "/select",
            SolrUsername = "reader",
            SolrPassword = "reader-password",
            AdminSolrUsername = "admin",
            AdminSolrPassword = "admin-password",
            SearchAppId = "101",
            IsSharedIndex = false,
            ResetDuringRebuild = true
        };

        private static XmlElement ProviderNode(string core)
        {
            var document = new XmlDocument();
            document.Load(TestSite.PathOf(ProviderConfig));
            return (XmlElement)document.SelectSingleNode("configuration/sitecore/contentSearch/configuration/indexes/index[@id='" + core + "']");
        }

        [Fact]
        public void Save_EnablesProviderConfigWritesTheIndexAndReadsItBackFromWeb()
        {
            var handler = new MilaBexConfigurationHandler();
            Assert.False(handler.IsPackageActivated());

            handler.SetMilaBexConfigurations(new List<MilaBexConfiguration> { Config("Core1", "/sitecore/content/Home") });

            Assert.True(handler.IsPackageActivated());
            Assert.False(File.Exists(TestSite.PathOf(ProviderConfig + ".disabled")));
            XmlElement node = ProviderNode("Core1");
            Assert.Equal("Core1", node.SelectSingleNode("param[@desc='core']").InnerText);
            Assert.Equal("core1", node.SelectSingleNode("param[@desc='name']").InnerText);
            XmlNode crawler = node.SelectSingleNode("locations/crawler");
            Assert.Equal("/sitecore/content/Home", crawler.SelectSingleNode("Root").InnerText);
            Assert.Equal("web", crawler.SelectSingleNode("Database").InnerText);

            Assert.NotNull(Database.GetDatabase("web").GetItem(MilaBexIndex.IndexesFolderId).Children.Single());
            MilaBexConfiguration read = handler.GetMilaBexConfigurationFromIndexCoreName("Core1");
            Assert.Equal("http://127.0.0.1/solr/Core1/select", read.SearchEndpoint);
            Assert.Equal(new[] { "/sitecore/content/Home" }, read.RootItems);
            Assert.Equal("admin-password", read.AdminSolrPassword);
            Assert.Equal("101", read.SearchAppId);
            Assert.True(read.ResetDuringRebuild);
            Assert.False(read.IsSharedIndex);

            MilaBexConfigurations all = handler.GetMilaBexConfigurations();
            Assert.Equal("1.0.0.0", all.MilaBexConnectorForSitecoreVersion);
            Assert.Equal("core1", handler.GetMilaBexConfigurationsDictionaryLowercased().Keys.Single());
        }

        [Fact]
        public void Save_KeepsAnExistingProviderNodeAndRemovesIndexesNoLongerListed()
        {
            var handler = new MilaBexConfigurationHandler();
            handler.SetMilaBexConfigurations(new List<MilaBexConfiguration> { Config("Core1", "/sitecore/content"), Config("Core2", "/sitecore/content") });
            var document = new XmlDocument();
            document.Load(TestSite.PathOf(ProviderConfig));
            document.SelectSingleNode("//index[@id='Core1']").AppendChild(document.CreateElement("kept"));
            document.Save(TestSite.PathOf(ProviderConfig));

            handler.SetMilaBexConfigurations(new List<MilaBexConfiguration> { Config("Core1", "/sitecore/content/Home", "/sitecore/media library") });

            XmlElement node = ProviderNode("Core1");
            Assert.NotNull(node.SelectSingleNode("kept"));
            Assert.Equal(2, node.SelectNodes("locations/crawler").Count);
            Assert.Equal(new[] { "/sitecore/content/Home", "/sitecore/media library" }, handler.GetMilaBexConfigurationFromIndexCoreName("Core1").RootItems);
            Assert.Null(ProviderNode("Core2"));
            Assert.Throws<MilaBex.Foundation.Core.Exceptions.MilaBexIndexNotFoundException>(() => handler.GetMilaBexConfigurationFromIndexCoreName("Core2"));
            Assert.Equal(new[] { "Core1" }, handler.GetMilaBexConfigurationsDictionary().Keys);
        }

        [Fact]
        public void SetSearchStudioCredentials_WritesTheCloudConfigThatTheHandlerReads()
        {
            var handler = new MilaBexConfigurationHandler();
            handler.SetMilaBexConfigurations(new List<MilaBexConfiguration>());
            handler.SetSearchStudioCredentials("demo@example.com", "demo-password");

            MilaBexConfigurations all = handler.GetMilaBexConfigurations();
            Assert.Equal("demo@example.com", all.SearchStudioUsername);
            Assert.Equal("demo-password", all.SearchStudioPassword);
        }
    }
}
