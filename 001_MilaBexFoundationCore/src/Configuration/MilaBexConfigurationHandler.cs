using Newtonsoft.Json;
using MilaBex.Foundation.Core.Constants;
using MilaBex.Foundation.Core.Exceptions;
using Sitecore;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Publishing;
using Sitecore.SecurityModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MilaBex.Foundation.Core.Configuration
{
    /// <summary>
    /// Reads and writes index settings in three places: index items in the master database, the
    /// provider config file and the cloud config file. Only one handler per site should write them,
    /// because the file writes are not synchronized.
    /// </summary>
    public class MilaBexConfigurationHandler : IMilaBexConfigurationHandler
    {
        /// <summary>
        /// Constants for this module (configuration file names, etc.)
        /// </summary>
        private const string SEARCHSTUDIO_CLOUD_CONFIG_NAME = "MilaBex.Cloud.config";
        private const string SEARCHSTUDIO_CONNECTOR_PROVIDER_CONFIG_NAME = "MilaBex.Connector.Provider.config";
        private const string SEARCHSTUDIO_CONNECTOR_PROVIDER_DISABLED_CONFIG_NAME = "MilaBex.Connector.Provider.config.disabled";
        private const string SEARCHSTUDIO_SWITCH_ON_REBUILD_CONFIG_NAME = "MilaBex.Connector.SwitchOnRebuild.config";
        private const string SEARCHSTUDIO_SWITCH_ON_REBUILD_DISABLED_CONFIG_NAME = "MilaBex.Connector.SwitchOnRebuild.config.disabled";
        private const string SEARCHSTUDIO_CONNECTOR_PROVIDER_TEMPLATE_XML_NAME = "search-provider.xml";
        private const string SEARCHSTUDIO_SWITCH_ON_REBUILD_TEMPLATE_XML_NAME = "switch-on-rebuild.xml";
        private const string MILABEX_INDEX_ITEM_PREFIX = "milabex-index-";
        private const string MILABEX_CONNECTOR_VERSION_FILE_NAME = "MilaBex Studio Connector.version";

        /// <summary>
        /// All paths are resolved against the application base directory once, in the constructor,
        /// so a moved site root needs a new instance.
        /// </summary>
        private readonly string m_MilaBexCloudConfigFilePath;
        private readonly string m_MilaBexConnectorProviderConfigFilePath;
        private readonly string m_MilaBexConnectorProviderDisabledConfigFilePath;
        private readonly string m_MilaBexConnectorProviderTemplateFilePath;
        private readonly string m_MilaBexConnectorVersionConfigFilePath;

        /// <summary>
        /// Sets up the paths of the files used by this module.
        /// </summary>
        public MilaBexConfigurationHandler()
        {
            m_MilaBexCloudConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Config\Modules\MilaBex\", SEARCHSTUDIO_CLOUD_CONFIG_NAME);
            m_MilaBexConnectorProviderConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Config\Modules\MilaBex\", SEARCHSTUDIO_CONNECTOR_PROVIDER_CONFIG_NAME);
            m_MilaBexConnectorProviderDisabledConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Config\Modules\MilaBex\", SEARCHSTUDIO_CONNECTOR_PROVIDER_DISABLED_CONFIG_NAME);
            m_MilaBexConnectorProviderTemplateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content\MilaBex\xml\", SEARCHSTUDIO_CONNECTOR_PROVIDER_TEMPLATE_XML_NAME);
            m_MilaBexConnectorVersionConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"sitecore\shell\version\", MILABEX_CONNECTOR_VERSION_FILE_NAME);
        }

        /// <summary>
        /// Converts "config-name.config.disabled" to "config-name.config" so that Sitecore will load it.
        /// Requires the .disabled file to exist first.
        /// </summary>
        public void EnableConfigurationFile(string filePath)
        {
            // Files without the ".disabled" suffix, or that do not exist, are left untouched. Move
            // throws if the enabled name already exists.
            if (filePath.EndsWith(".disabled") && File.Exists(filePath))
            {
                // Replace removes every ".disabled" occurrence in the path, not just the suffix,
                // so a folder containing that text would be renamed in the target path too.
                File.Move(filePath, filePath.Replace(".disabled", ""));
            }
        }

        /// <summary>
        /// Checks for the existence of the configuration file.
        /// </summary>
        public bool IsConfigurationFileEnabled(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Checks whether the provider configuration file has been enabled.
        /// </summary>
        public bool IsPackageActivated()
        {
            return IsConfigurationFileEnabled(m_MilaBexConnectorProviderConfigFilePath);
        }

        /// <summary>
        /// Reads the index selected on the current rendering's datasource (or the context item) and converts it to a configuration.
        /// </summary>
        public MilaBexConfiguration GetMilaBexConfigurationFromSearchPageItem()
        {
            // Only valid inside an MVC rendering; outside one CurrentOrNull returns null and this
            // line throws.
            string dataSource = Sitecore.Mvc.Presentation.RenderingContext.CurrentOrNull.Rendering.DataSource;

            // An empty or unresolvable datasource falls back to the context item, which must then
            // carry the MilaBexIndex field.
            Item item = Sitecore.Context.Database.GetItem(dataSource) ?? Sitecore.Context.Item;

            // The field is cast without a null check, so an item lacking "MilaBexIndex" throws
            // here rather than the custom exception.
            ID targetId = ((ReferenceField)item.Fields["MilaBexIndex"]).TargetID;

            if (targetId.IsNull)
                throw new MilaBexIndexNotSelectedException(item.Paths.FullPath);

            // TargetID can be set while TargetItem is null, for example when the target was
            // deleted or is not in this database. That case gets its own exception.
            Item targetItem = ((ReferenceField)item.Fields["MilaBexIndex"]).TargetItem;

            if (targetItem == null)
                throw new MilaBexIndexNotFoundException(targetId.ToString());

            return ConvertMilaBexIndexItemToConfiguration(targetItem);
        }

        /// <summary>
        /// Converts an index core name into the MilaBexConfiguration object by looking in the web database first,
        /// falling back to the master database when the index item has not been published yet.
        /// </summary>
        public MilaBexConfiguration GetMilaBexConfigurationFromIndexCoreName(string indexCoreName)
        {
            // The web database is tried first so that published settings win. Master is used only
            // while the item is unpublished.
            var database = Database.GetDatabase("web");
            Item indexItem = GetIndexItemFromDatabase(database, indexCoreName);

            // Fall back to master if the web database doesn't have the Sitecore Index Items yet.
            if (indexItem == null)
            {
                Log.Warn("GetMilaBexConfigurationFromIndexCoreName - Can't find search index item '" + indexCoreName + "' in the web database. Falling back to master database.", this);

                database = Database.GetDatabase("master");
                indexItem = GetIndexItemFromDatabase(database, indexCoreName);

                if (indexItem == null)
                    throw new MilaBexIndexNotFoundException(indexCoreName);
            }

            return ConvertMilaBexIndexItemToConfiguration(indexItem);
        }

        /// <summary>
        /// Grabs the index item from the database. If the indexCoreName is empty or null it'll just return null.
        /// </summary>
        private Item GetIndexItemFromDatabase(Database database, string indexCoreName)
        {
            // Returns null both for an empty name and for a missing database, so callers cannot
            // tell these apart from "not found".
            if (String.IsNullOrEmpty(indexCoreName) == false && database != null)
            {
                Item indexFolder = database.GetItem(MilaBexIndex.IndexesFolderId);

                if (indexFolder != null)
                {
                    // Matching is by item name with the prefix and is case sensitive, so core
                    // "Docs" finds only "milabex-index-Docs". The IndexCoreName field value is
                    // not checked here.
                    return indexFolder.Children.FirstOrDefault(item => item.Name == MILABEX_INDEX_ITEM_PREFIX + indexCoreName);
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the configurations of all index items in the master database, together with the
        /// connector version and the account credentials.
        /// </summary>
        public MilaBexConfigurations GetMilaBexConfigurations()
        {
            MilaBexConfigurations models = new MilaBexConfigurations();
            models.Configs = new List<MilaBexConfiguration>();
            // When the provider config is disabled, the result carries an empty Configs list and
            // no version or credentials, rather than null.
            if (IsPackageActivated())
            {
                models.IsPackageActivated = true;
                // Always false here; the switch-on-rebuild file is never inspected.
                models.IsSwitchOnRebuildActivated = false;
                // Throws if the version file is missing or unreadable, so activation requires that
                // file to exist.
                models.MilaBexConnectorForSitecoreVersion = GetMilaBexConnectorVersion();
                SetMilaBexConfigurationCredentials(models);

                Item indexesFolder = Database.GetDatabase("master").GetItem(MilaBexIndex.IndexesFolderId);
                // Only children built from the index template count, so other items placed in the
                // folder are ignored.
                foreach (Item milaBexIndexItem in indexesFolder.GetChildren())
                {
                    if (milaBexIndexItem.TemplateID == MilaBexIndex.TemplateID)
                    {
                        MilaBexConfiguration indexConfig = ConvertMilaBexIndexItemToConfiguration(milaBexIndexItem);
                        models.Configs.Add(indexConfig);
                    }
                }
            }
            return models;
        }

        #region GetMilaBexConfigurations helpers

        /// <summary>
        /// Reads the account credentials from the Sitecore configuration.
        /// </summary>
        public void SetMilaBexConfigurationCredentials(MilaBexConfigurations configs)
        {
            if (configs != null)
            {
                // Assumes the "milabex/account" node exists in the loaded configuration; a
                // missing node throws on the next line.
                XmlNode cloudAccountNode = Factory.GetConfigNode("milabex/account");
                configs.SearchStudioUsername = cloudAccountNode.SelectSingleNode("SearchStudioUsername")?.InnerText;
                configs.SearchStudioPassword = cloudAccountNode.SelectSingleNode("SearchStudioPassword")?.InnerText;
            }
        }
        #endregion

        /// <summary>
        /// Saves the account credentials to the cloud configuration file.
        /// </summary>
        public void SetSearchStudioCredentials(string username, string password)
        {
            UpdateIndexesCloudConfigurationFile(username, password);
        }

        /// <summary>
        /// Entry point for saving the index configurations.
        /// This puts the index credentials in MilaBex.Connector.Provider.config,
        /// which is what this module's content search provider uses to find indexes.
        /// </summary>
        public void SetMilaBexConfigurations(List<MilaBexConfiguration> models)
        {
            // The provider file must exist before it is loaded and rewritten. The steps run in
            // order: enable the file, then rewrite it, then sync and publish the items.
            if (!IsConfigurationFileEnabled(m_MilaBexConnectorProviderConfigFilePath))
                EnableConfigurationFile(m_MilaBexConnectorProviderDisabledConfigFilePath);
            UpdateProviderIndexesConfigurationFile(models);
            UpdateSearchIndexItemsInSitecore(models);
        }

        /// <summary>
        /// Converts the list of configurations to a Dictionary keyed by IndexCoreName.
        /// </summary>
        public Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionary()
        {
            MilaBexConfigurations models = GetMilaBexConfigurations();
            Dictionary<string, MilaBexConfiguration> configDict = new Dictionary<string, MilaBexConfiguration>();

            foreach (MilaBexConfiguration config in models.Configs)
            {
                // On duplicate core names the first configuration in folder order is kept and
                // later ones are ignored. A null core name throws.
                if (!configDict.ContainsKey(config.IndexCoreName))
                {
                    configDict.Add(config.IndexCoreName, config);
                }
            }

            return configDict;
        }

        /// <summary>
        /// Converts from a list to a dictionary but lowercases the keys (indexCoreName). Needed for
        /// switchOnRebuild where the indexName could be different.
        /// </summary>
        public Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionaryLowercased()
        {
            MilaBexConfigurations models = GetMilaBexConfigurations();
            Dictionary<string, MilaBexConfiguration> configDict = new Dictionary<string, MilaBexConfiguration>();

            foreach (MilaBexConfiguration config in models.Configs)
            {
                // Keys are compared after ToLower, so "Docs" and "docs" collide and only the first
                // is kept.
                if (!configDict.ContainsKey(config.IndexCoreName.ToLower()))
                {
                    configDict.Add(config.IndexCoreName.ToLower(), config);
                }
            }

            return configDict;
        }

        /// <summary>
        /// Same as above but instead of keying the dictionary off of IndexCoreName it is by SearchEndpoint.
        /// </summary>
        public Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionaryByUrl()
        {
            MilaBexConfigurations models = GetMilaBexConfigurations();
            Dictionary<string, MilaBexConfiguration> configDict = new Dictionary<string, MilaBexConfiguration>();

            foreach (MilaBexConfiguration config in models.Configs)
            {
                // Several indexes sharing one search endpoint map to the first one found.
                if (!configDict.ContainsKey(config.SearchEndpoint))
                {
                    configDict.Add(config.SearchEndpoint, config);
                }
            }

            return configDict;
        }

        #region SaveMilaBexConfigurations helpers
        /// <summary>
        /// Saves the index items to the master database using the Sitecore API and publishes them.
        /// </summary>
        private void UpdateSearchIndexItemsInSitecore(List<MilaBexConfiguration> models)
        {
            // This sequence is deferred, and Contains re-enumerates models for every existing item
            // during removal.
            IEnumerable<string> indexCoreNames = models.Select(index => index.IndexCoreName);

            Database master = Database.GetDatabase("master");
            TemplateItem milaBexIndexTemplate = (TemplateItem)master.GetItem(MilaBexIndex.TemplateID);
            Item milaBexIndexesFolder = master.GetItem(MilaBexIndex.IndexesFolderId);

            // Removal runs before the updates, so items whose core name left the list are deleted
            // even if a later update fails.
            RemoveDeletedMilaBexIndexItemsInSitecore(indexCoreNames, milaBexIndexesFolder);
            foreach (MilaBexConfiguration model in models)
                UpdateSearchIndexItemInSitecore(model, milaBexIndexTemplate, milaBexIndexesFolder);

            // The whole folder is published deep, so deletions and edits reach the web database
            // together.
            PublishItem(milaBexIndexesFolder);
        }

        /// <summary>
        /// Removes any index items whose core name is not in the given list.
        /// </summary>
        private void RemoveDeletedMilaBexIndexItemsInSitecore(IEnumerable<string> indexCoreNames, Item milaBexIndexesFolder)
        {
            ChildList existingMilaBexIndexes = milaBexIndexesFolder.GetChildren();
            // ToArray takes a snapshot so that deleting items does not disturb the child list
            // while iterating.
            foreach (Item existingMilaBexIndex in existingMilaBexIndexes.ToArray())
            {
                string indexCoreName = existingMilaBexIndex.Fields[MilaBexIndex.IndexCoreName].Value;
                // An item with an empty IndexCoreName is deleted unless the list contains an empty
                // name.
                if (!indexCoreNames.Contains(indexCoreName))
                    existingMilaBexIndex.Delete();
            }
        }

        /// <summary>
        /// Takes an Item and publishes it using the Sitecore API.
        /// </summary>
        private void PublishItem(Item item)
        {
            // The events are suppressed during publish; any handlers reacting to publish events
            // will not run for these items.
            using (new SecurityDisabler())
            using (new Sitecore.Data.Events.EventDisabler())
            {
                // A publish failure is logged and swallowed, so saving still succeeds with the web
                // database out of date.
                try
                {
                    Database master = Database.GetDatabase("master");
                    Database web = Database.GetDatabase("web");
                    Language contextLanguage = Sitecore.Context.Language;
                    PublishOptions publishOptions =
                        new PublishOptions(
                            master,
                            web,
                            PublishMode.SingleItem,
                            contextLanguage,
                            DateTime.Now);
                    publishOptions.RootItem = item;
                    publishOptions.Deep = true;
                    Publisher publisher = new Publisher(publishOptions);
                    publisher.Publish();
                }
                catch (Exception ex)
                {
                    Log.Error("Error when publishing the MilaBex Index Items after index changes.", ex, this);
                }
            }
        }

        /// <summary>
        /// Creates or updates a single index item based on a template and sets its field values.
        /// </summary>
        private void UpdateSearchIndexItemInSitecore(MilaBexConfiguration model, TemplateItem milaBexIndexTemplate, Item milaBexIndexesFolder)
        {
            using (new SecurityDisabler())
            {
                Database master = Database.GetDatabase("master");
                // The path lookup uses the same prefix+name convention as
                // GetIndexItemFromDatabase, so renaming the convention breaks both.
                Item item = master.GetItem(milaBexIndexesFolder.Paths.FullPath + "/" + MILABEX_INDEX_ITEM_PREFIX + model.IndexCoreName);
                if (item == null)
                {
                    item = milaBexIndexesFolder.Add(MILABEX_INDEX_ITEM_PREFIX + model.IndexCoreName, milaBexIndexTemplate);
                }

                // Basic auth token for "user:pass" in Latin-1; for example, "a" and "b" produce
                // Base64 of "a:b", "YTpi". Characters outside Latin-1 become '?'.
                string authBasicToken = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(model.SolrUsername + ":" + model.SolrPassword));
                string adminAuthBasicToken = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(model.AdminSolrUsername + ":" + model.AdminSolrPassword));

                // If any field is missing, its access throws, the edit is cancelled and no field
                // of this item is saved. The error is only logged.
                item.Editing.BeginEdit();
                try
                {
                    // Root items are stored '|'-separated, the separator the multilist field is
                    // read back with.
                    item.Fields[MilaBexIndex.RootItem].Value = String.Join("|", model.RootItems);
                    item.Fields[MilaBexIndex.SearchEndpoint].Value = model.SearchEndpoint;
                    item.Fields[MilaBexIndex.SuggestEndpoint].Value = model.SuggestEndpoint;
                    item.Fields[MilaBexIndex.RelatedSearchEndpoint].Value = model.RelatedSearchEndpoint;
                    item.Fields[MilaBexIndex.SearchApiKey].Value = model.SearchApiKey;
                    item.Fields[MilaBexIndex.AuthenticationBasicToken].Value =  authBasicToken;
                    item.Fields[MilaBexIndex.AdminAuthenticationBasicToken].Value = adminAuthBasicToken;
                    item.Fields[MilaBexIndex.SolrUsername].Value = model.SolrUsername;
                    item.Fields[MilaBexIndex.SolrPassword].Value = model.SolrPassword;
                    item.Fields[MilaBexIndex.AdminSolrUsername].Value = model.AdminSolrUsername;
                    item.Fields[MilaBexIndex.AdminSolrPassword].Value = model.AdminSolrPassword;
                    item.Fields[MilaBexIndex.HostedSearchPagePassword].Value = model.HostedSearchPagePassword;
                    item.Fields[MilaBexIndex.AnalyticsEndpoint].Value = model.AnalyticsEndpoint;
                    item.Fields[MilaBexIndex.AnalyticsApiKey].Value = model.AnalyticsApiKey;
                    item.Fields[MilaBexIndex.IndexCoreName].Value = model.IndexCoreName;
                    item.Fields[MilaBexIndex.SearchAppName].Value = model.SearchAppName;
                    item.Fields[MilaBexIndex.SearchAppId].Value = model.SearchAppId;
                    item.Fields[MilaBexIndex.Account].Value = model.Account;
                    // Checkbox fields store "1" for checked and "0" for unchecked.
                    item.Fields[MilaBexIndex.IsSharedIndex].Value = model.IsSharedIndex ? "1" : "0";
                    item.Fields[MilaBexIndex.ResetDuringRebuild].Value = model.ResetDuringRebuild ? "1" : "0";
                    item.Fields[MilaBexIndex.SharedIndexReadApiKey].Value = model.SharedIndexReadApiKey;
                    item.Fields[MilaBexIndex.SharedIndexReadWriteApiKey].Value = model.SharedIndexReadWriteApiKey;
                    item.Editing.EndEdit();
                }
                catch (Exception ex)
                {
                    Log.Error("Could not create item " + item.Paths.FullPath + ": " + ex.Message, this);
                    item.Editing.CancelEdit();
                }
            }
        }
        #endregion

        #region UpdateConfigurationsFile Helpers

        /// <summary>
        /// Modifies the cloud.config as required.
        /// </summary>
        private void UpdateIndexesCloudConfigurationFile(string username, string password)
        {
            XmlDocument configurationFile = LoadConfigurationFile(m_MilaBexCloudConfigFilePath);
            XmlNode rootNode = configurationFile.DocumentElement.SelectSingleNode("sitecore/milabex/account");

            String existingPassword = rootNode.SelectSingleNode("SearchStudioPassword")?.InnerText;
            String existingUsername = rootNode.SelectSingleNode("SearchStudioUsername")?.InnerText;
            // The file is rewritten only on a change, so that Sitecore does not reload
            // configuration needlessly.
            if (existingUsername != username || existingPassword != password)
            {
                // RemoveAll also drops attributes and any other child elements of the account
                // node.
                rootNode.RemoveAll();
                XmlElement searchStudioUsername = configurationFile.CreateElement("SearchStudioUsername");
                searchStudioUsername.InnerText = username;
                rootNode.AppendChild(searchStudioUsername);
                XmlElement searchStudioPassword = configurationFile.CreateElement("SearchStudioPassword");
                searchStudioPassword.InnerText = password;
                rootNode.AppendChild(searchStudioPassword);
                configurationFile.Save(m_MilaBexCloudConfigFilePath);
            }
        }

        /// <summary>
        /// Replaces all of the index definitions in the provider configuration file with the
        /// XML configurations holding the index credentials and connection strings.
        /// </summary>
        private void UpdateProviderIndexesConfigurationFile(List<MilaBexConfiguration> models)
        {
            // Getting configurations
            XmlDocument configurationFile = LoadConfigurationFile(m_MilaBexConnectorProviderConfigFilePath);
            XmlNode rootNode = configurationFile.DocumentElement.SelectSingleNode("sitecore/contentSearch/configuration/indexes");

            // Convert existing MilaBex Providers on config files to a Dictionary, to be able to update the same config values on the MilaBex Providers inside of the file
            Dictionary<string, XmlNode> providerConfigNodes = new Dictionary<string, XmlNode>();
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                // Each child needs an "id" attribute; comments or text nodes under indexes would
                // throw here.
                string nodeIndexCoreName = node.Attributes["id"].Value;
                if (!providerConfigNodes.ContainsKey(nodeIndexCoreName))
                    providerConfigNodes.Add(nodeIndexCoreName, node);
            }

            // Configuration template
            XmlDocument templateConfigurationFile = LoadConfigurationFile(m_MilaBexConnectorProviderTemplateFilePath);
            XmlNode templateRootNode = templateConfigurationFile.DocumentElement;

            // Remove existing MilaBex Provider nodes
            rootNode.RemoveAll();

            // Foreach item in the new configuration, create a new provider definition based on the template or modifying the current, and add to the XML File
            foreach (MilaBexConfiguration model in models)
            {
                // Only configurations with a core name are considered
                if (!String.IsNullOrEmpty(model.IndexCoreName))
                {
                    XmlNode providerNodeToImport = null;
                    if (providerConfigNodes.ContainsKey(model.IndexCoreName))
                        providerNodeToImport = CreateMilaBexIndexProviderNode(providerConfigNodes[model.IndexCoreName], model);
                    else
                        providerNodeToImport = CreateMilaBexIndexProviderNode(templateRootNode, model);

                    // Nodes cloned from the template belong to another document and must be
                    // imported before appending.
                    XmlNode importedNode = configurationFile.ImportNode(providerNodeToImport, true);
                    rootNode.AppendChild(importedNode);
                }
            }

            configurationFile.Save(m_MilaBexConnectorProviderConfigFilePath);
        }

        /// <summary>
        /// Helper to load any file into an XmlDocument.
        /// </summary>
        private XmlDocument LoadConfigurationFile(string filePath)
        {
            XmlDocument configurationFile = new XmlDocument();
            configurationFile.Load(filePath);
            return configurationFile;
        }

        /// <summary>
        /// Creates an XML structure based on an index's credentials to be used by the search provider.
        /// </summary>
        private XmlNode CreateMilaBexIndexProviderNode(XmlNode template, MilaBexConfiguration model)
        {
            // Clone is deep, so the template or existing node itself stays unmodified.
            XmlNode node = template.Clone();
            node.Attributes["id"].InnerText = model.IndexCoreName;
            node.SelectSingleNode("param[@desc='core']").InnerText = model.IndexCoreName;
            // The index name is lowercased while the id and core name keep their case; the
            // lowercased dictionary depends on this.
            node.SelectSingleNode("param[@desc='name']").InnerText = model.IndexCoreName.ToLower();

            // Cleaning old indexed roots
            XmlNode locationsNode = node.SelectSingleNode("locations");
            // The crawler prototype is captured before the locations are emptied. The template
            // must contain locations/crawler with Root and Database children.
            XmlNode templateLocationsCrawlerNode = node.SelectSingleNode("locations/crawler");
            while (locationsNode.HasChildNodes)
            {
                XmlNode nodeToRemove = locationsNode.FirstChild;
                nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
            }

            // Creating new indexed roots
            foreach (string indexedRoot in model.RootItems)
            {
                XmlNode crawlerNode = templateLocationsCrawlerNode.Clone();
                crawlerNode.SelectSingleNode("Root").InnerText = indexedRoot;
                // Crawlers always read from web regardless of which database the items came from.
                crawlerNode.SelectSingleNode("Database").InnerText = "web";
                locationsNode.AppendChild(crawlerNode);
            }

            return node;
        }
        #endregion

        /// <summary>
        /// Reads the field values of an index item into a MilaBexConfiguration.
        /// </summary>
        private MilaBexConfiguration ConvertMilaBexIndexItemToConfiguration(Item milaBexIndexItem)
        {
            MilaBexConfiguration config = new MilaBexConfiguration();

            if (milaBexIndexItem != null)
            {
                config.Account = milaBexIndexItem.Fields["Account"]?.Value;
                config.AdminAuthenticationBasicToken = milaBexIndexItem.Fields["AdminAuthenticationBasicToken"]?.Value;
                config.AdminSolrUsername = milaBexIndexItem.Fields["AdminSolrUsername"]?.Value;
                config.AdminSolrPassword = milaBexIndexItem.Fields["AdminSolrPassword"]?.Value;
                // Checkbox fields are cast without null checks, so a missing field throws, unlike
                // the string fields.
                config.ResetDuringRebuild = ((CheckboxField)(milaBexIndexItem.Fields["ResetDuringRebuild"])).Checked;
                config.AnalyticsApiKey = milaBexIndexItem.Fields["AnalyticsApiKey"]?.Value;
                config.AnalyticsEndpoint = milaBexIndexItem.Fields["AnalyticsEndpoint"]?.Value;
                config.AuthenticationBasicToken = milaBexIndexItem.Fields["AuthenticationBasicToken"]?.Value;
                config.HostedSearchPagePassword = milaBexIndexItem.Fields["HostedSearchPagePassword"]?.Value;
                config.IndexCoreName = milaBexIndexItem.Fields["IndexCoreName"]?.Value;
                config.IsSharedIndex = ((CheckboxField)(milaBexIndexItem.Fields["IsSharedIndex"])).Checked;
                config.RelatedSearchEndpoint = milaBexIndexItem.Fields["ReleatedSearchEndpoint"]?.Value;

                string[] rootItemFieldValues = ((MultilistField)(milaBexIndexItem.Fields["RootItems"]))?.Items;

                List<string> rootItems = new List<string>();
                // Throws if RootItems is missing, since the null from ?. is enumerated.
                foreach (string item in rootItemFieldValues)
                    rootItems.Add(item);
                config.RootItems = rootItems;
                config.SearchApiKey = milaBexIndexItem.Fields["SearchApiKey"]?.Value;
                config.SearchAppName = milaBexIndexItem.Fields["SearchAppName"]?.Value;
                config.SearchAppId = milaBexIndexItem.Fields["SearchAppId"]?.Value;
                config.SearchEndpoint = milaBexIndexItem.Fields["SearchEndpoint"]?.Value;
                config.SharedIndexReadApiKey = milaBexIndexItem.Fields["SharedIndexReadApiKey"]?.Value;
                config.SharedIndexReadWriteApiKey = milaBexIndexItem.Fields["SharedIndexReadWriteApiKey"]?.Value;
                config.SolrPassword = milaBexIndexItem.Fields["SolrPassword"]?.Value;
                config.SolrUsername = milaBexIndexItem.Fields["SolrUsername"]?.Value;
                config.SuggestEndpoint = milaBexIndexItem.Fields["SuggestEndpoint"]?.Value;
            }

            return config;
        }

        /// <summary>
        /// Reads the connector version file and formats it as major.minor.patch.revision.
        /// </summary>
        private string GetMilaBexConnectorVersion()
        {
            MilaBexConnectorVersion connectorVersion;
            using (StreamReader reader = new StreamReader(m_MilaBexConnectorVersionConfigFilePath))
            {
                string strConnectorVersion = reader.ReadToEnd();
                connectorVersion = JsonConvert.DeserializeObject<MilaBexConnectorVersion>(strConnectorVersion);
            }
            return string.Format("{0}.{1}.{2}.{3}", connectorVersion.Major, connectorVersion.Minor, connectorVersion.Patch, connectorVersion.Revision);
        }


    }

    /// <summary>
    /// Shape of the JSON version file; only Major, Minor, Patch and Revision are read.
    /// </summary>
    public class MilaBexConnectorVersion
    {
        public string Group { get; set; }
        public string Name { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }
        public int Revision { get; set; }
        public string MarketingVersion { get; set; }
    }
}
