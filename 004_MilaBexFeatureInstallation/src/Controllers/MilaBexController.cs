/*
 * An admin controller that lets a user link Sitecore index cores to remote search apps and keep
 * that list of links up to date. Every action re-reads the stored list through the configuration
 * handler, edits it, and writes the whole list back. Remote calls (token, accounts, apps, hosted
 * page data) go through the search app services or through direct REST requests. TempData carries
 * two things between requests: login credentials from GetToken to the Create form, and the current
 * list of core models from each POST action to Configuration. Creating a core saves it, sets up
 * switch-on-rebuild on the Solr host, runs the add-index pipeline and saves the login credentials,
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using RestSharp;
using MilaBex.Feature.Installation.Models;
using MilaBex.Foundation.Core.Configuration;
using MilaBex.Foundation.Core.Processors;
using MilaBex.Foundation.Core.Services;
using MilaBex.Foundation.Core.Urls;
using Sitecore.Pipelines;

namespace MilaBex.Feature.Installation.Controllers
{
    public class MilaBexController : Controller
    {
        /// <summary>
        /// Reads and writes the stored configurations; nothing is cached in the controller, so each
        /// action sees the latest saved state.
        /// </summary>
        private readonly IMilaBexConfigurationHandler m_MilaBexConfigurationHandler;
        /// <summary>
        /// Wraps the remote calls for tokens, switch-on-rebuild setup and hosted search page
        /// lookup.
        /// </summary>
        private readonly ISearchAppServices m_SearchAppServices;

        /// <summary>
        /// The framework's default activator builds controllers through this parameterless
        /// constructor, which wires the concrete handler and services; the second constructor lets
        /// other implementations be passed in.
        /// </summary>
        public MilaBexController() : this(new MilaBexConfigurationHandler(), new SearchAppServices())
        {
        }

        public MilaBexController(IMilaBexConfigurationHandler p_MilaBexConfigurationHandler, ISearchAppServices p_SearchAppServices)
        {
            m_MilaBexConfigurationHandler = p_MilaBexConfigurationHandler;
            m_SearchAppServices = p_SearchAppServices;
        }

        /// <summary>
        /// The list shown comes from the argument if given, else from the "indexCores" TempData
        /// entry left by a POST action, else from the stored configurations.
        /// </summary>
        public ActionResult Configuration(List<MilaBexConfigurationModel> models = null)
        {
            if (models == null)
                models = TempData["indexCores"] as List<MilaBexConfigurationModel>;

            MilaBexConfigurations configuration = m_MilaBexConfigurationHandler.GetMilaBexConfigurations();

            // This already fills Configs from storage; the assignment below replaces that list
            // when a TempData or argument list was found.
            var configurationsModel = ConvertConfigsToModel(configuration);

            if (models == null)
            {
                models = ConvertConfigsToModels(configuration.Configs);
            }

            configurationsModel.Configs = models;

            return View(configurationsModel);
        }

        /// <summary>
        /// The isShared check ignores case, so "True" and "true" both give a shared index; a null
        /// isShared throws when ToLower is called.
        /// </summary>
        public ActionResult Create(string searchAppName, string searchAppId, string account, string token, string isShared)
        {
            // Both values are put into TempData by GetToken in an earlier request; without that
            // call they are null here.
            var username = TempData["SearchStudioUsername"] as string;
            var password = TempData["SearchStudioPassword"] as string;

            var model = new CreateSearchIndexModel
            {
                SearchAppName = searchAppName,
                SearchAppId = searchAppId,
                SearchAppUsername = username,
                SearchAppPassword = password,
                Account = account,
                Token = token,
                IsSharedIndex = isShared.ToLower() == "true"
            };
            return View(model);
        }

        public ActionResult Edit(string core)
        {
            var configuration = m_MilaBexConfigurationHandler.GetMilaBexConfigurations();
            // A fresh token is obtained from the stored login credentials and handed to the edit
            // view inside the model.
            var token = m_SearchAppServices.GetToken(configuration.SearchStudioUsername, configuration.SearchStudioPassword);

            // When two configs share a core name, only the first is kept, so the lookup below
            // finds the earliest one.
            var configDictionary = new Dictionary<string, MilaBexConfiguration>();
            foreach (var config in configuration.Configs)
            {
                if (!configDictionary.ContainsKey(config.IndexCoreName))
                    configDictionary.Add(config.IndexCoreName, config);
            }
            // A null or unknown core name redirects to the list instead of showing an empty form.
            if (configuration != null && core != null && configDictionary.ContainsKey(core))
            {
                var config = configDictionary[core];
                var model = new CreateSearchIndexModel
                {
                    IndexCoreName = config.IndexCoreName,
                    SearchAppName = config.SearchAppName,
                    SolrPassword = config.SolrPassword,
                    AdminSolrPassword = config.AdminSolrPassword,
                    RootItems = config.RootItems,
                    IsSharedIndex = config.IsSharedIndex,
                    ResetDuringRebuild = config.ResetDuringRebuild,
                    HostedSearchPagePassword = config.HostedSearchPagePassword,
                    Token = token
                };
                return View(model);
            }

            return RedirectToAction("Configuration");
        }

        /// <summary>
        /// Only root items, the two Solr passwords, the reset flag and the hosted page password can
        /// change here; the core name selects which stored config is updated.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(CreateSearchIndexModel model)
        {
            var dictionary = m_MilaBexConfigurationHandler.GetMilaBexConfigurationsDictionary();
            if (dictionary == null || model == null)
            {
                ModelState.AddModelError("error", "Can't get the index configuration. Please check your configuration files'.");
                ViewBag.SuccessMessage = string.Empty;
                // This path returns the Configuration view with no model.
                return View("Configuration");
            }

            // Blank entries left by empty form inputs are dropped, e.g. ["",
            // "/sitecore/content/Home"] becomes one item; the Where is lazy and is evaluated again
            // each time the sequence is read.
            model.RootItems = model.RootItems?.Where(x => !string.IsNullOrEmpty(x));
            try
            {
                // Model validation runs before the root item check, so field errors are shown
                // first.
                if (!ModelState.IsValid)
                {
                    return View("Edit", model);
                }

                // At least one non-blank root item is required; this also covers a form that
                // posted none at all.
                if (model.RootItems == null || !model.RootItems.Any())
                {
                    ModelState.AddModelError("error", "Please enter at least one Root Item.");
                    ViewBag.SuccessMessage = string.Empty;
                    return View("Edit", model);
                }

                // An unknown core name makes the indexer throw KeyNotFoundException, which the
                // catch below turns into an error on the edit view.
                var config = dictionary[model.IndexCoreName];
                config.RootItems = model.RootItems;
                config.SolrPassword = model.SolrPassword;
                config.AdminSolrPassword = model.AdminSolrPassword;
                config.ResetDuringRebuild = model.ResetDuringRebuild;
                config.HostedSearchPagePassword = model.HostedSearchPagePassword;
                dictionary[model.IndexCoreName] = config;
                // The whole list is written back, not just the edited entry.
                m_MilaBexConfigurationHandler.SetMilaBexConfigurations(dictionary.Values.ToList());
            }
            catch (Exception e)
            {
                ModelState.AddModelError("error", e.Message);
                ViewBag.SuccessMessage = string.Empty;
                return View("Edit", model);
            }
            // The models are built from the edited dictionary and used both for this view and for
            // the TempData entry that Configuration reads.
            var models = dictionary.Values.Select(ConvertConfigToModel).ToList();
            TempData["indexCores"] = models;
            var configurations = m_MilaBexConfigurationHandler.GetMilaBexConfigurations();
            var configurationsModel = ConvertConfigsToModel(configurations);
            configurationsModel.Configs = models;
            return View("Configuration", configurationsModel);
        }

        /// <summary>
        /// indexCoreIds is a semicolon-separated list of core names, e.g. "a;b" removes cores a and
        /// b; names that are not stored are ignored. An empty value removes nothing and just
        /// redirects.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteConfigurations(string indexCoreIds)
        {
            var configuration = m_MilaBexConfigurationHandler.GetMilaBexConfigurations();
            var configDictionary = new Dictionary<string, MilaBexConfiguration>();
            foreach (var config in configuration.Configs)
            {
                if (!configDictionary.ContainsKey(config.IndexCoreName))
                    configDictionary.Add(config.IndexCoreName, config);
            }
            if (!string.IsNullOrEmpty(indexCoreIds))
            {
                try
                {
                    var indexCoreNames = indexCoreIds.Split(';');
                    foreach (var indexCoreName in indexCoreNames)
                    {
                        if (configDictionary.ContainsKey(indexCoreName))
                        {
                            configDictionary.Remove(indexCoreName);
                        }
                    }

                    // The returned token is not used; if this call throws, the catch returns
                    // before the shortened list is saved, so nothing is deleted.
                    m_SearchAppServices.GetToken(configuration.SearchStudioUsername, configuration.SearchStudioPassword);

                    m_MilaBexConfigurationHandler.SetMilaBexConfigurations(configDictionary.Values.ToList());
                }
                catch (Exception e)
                {
                    ModelState.AddModelError("error", e.Message);
                    ViewBag.SuccessMessage = string.Empty;
                    // The error view is built from a fresh read of storage, so it shows the list
                    // as it was before the attempted delete.
                    return View("Configuration", ConvertConfigsToModel(m_MilaBexConfigurationHandler.GetMilaBexConfigurations()));
                }
            }
            // The remaining list goes through TempData to the Configuration action after the
            // redirect.
            var models = ConvertConfigsToModels(configDictionary.Values.ToList());
            TempData["indexCores"] = models;
            return RedirectToAction("Configuration");
        }

        /// <summary>
        /// Order matters: the remote app data is fetched and checked first, then the config is
        /// saved, then switch-on-rebuild is set up, the pipelines run and the credentials are
        /// saved. An exception at any step shows the Create view with the message.
        /// </summary>
        [HttpPost]
        public ActionResult Create(CreateSearchIndexModel model)
        {
            var configuration = m_MilaBexConfigurationHandler.GetMilaBexConfigurations();
            try
            {
                // Endpoints, API keys, Solr usernames and the app name come from the remote app,
                // not from the form.
                var response = GetSearchApp(model.SearchAppId, model.Account, model.Token);
                var indexConfigModel = MergeModelWithResponse(model, response);
                // Validation is checked only after the remote call, so a failing remote request is
                // reported before any field errors.
                if (!ModelState.IsValid)
                {
                    return View("Create", model);
                }
                // Compares the merged model's core name against each stored config and stops if
                // one matches.
                if (configuration.Configs.Any(x => x.IndexCoreName == indexConfigModel.IndexCoreName))
                {
                    ModelState.AddModelError("error", "Sitecore doesn't support two or more cores with the same name.");
                    ViewBag.SuccessMessage = string.Empty;
                    return View("Create", model);
                }

                // The same blank-entry filter as in Edit; the filtered sequence is also copied
                // onto the merged model that is saved.
                model.RootItems = model.RootItems?.Where(x => !string.IsNullOrEmpty(x));
                indexConfigModel.RootItems = model.RootItems;
                if (model.RootItems == null || !model.RootItems.Any())
                {
                    ModelState.AddModelError("error", "Please enter at least one Root Item.");
                    ViewBag.SuccessMessage = string.Empty;
                    return View("Create", model);
                }

                // The new config is saved before the remote setup and pipeline steps, so if one of
                // those throws, the saved entry stays even though the view shows an error.
                configuration.Configs.Add(ConvertModelToConfig(indexConfigModel));

                m_MilaBexConfigurationHandler.SetMilaBexConfigurations(configuration.Configs);

                SetupSwitchOnRebuild(indexConfigModel);

                CreateSpecificViewForIndexCore(indexConfigModel.IndexCoreName, indexConfigModel.Token, indexConfigModel.Account, indexConfigModel.SearchAppId, indexConfigModel.HostedSearchPagePassword);

                // This runs last, so the login credentials are saved only after every earlier step
                // succeeded.
                SaveSearchStudioCredentials(indexConfigModel.SearchAppUsername, indexConfigModel.SearchAppPassword);
            }
            catch (Exception e)
            {
                ModelState.AddModelError("error", e.Message);
                ViewBag.SuccessMessage = string.Empty;
                return View("Create", model);
            }
            // The list, now including the new core, is passed to Configuration through TempData
            // after the redirect.
            var models = ConvertConfigsToModels(configuration.Configs.ToList());

            TempData["indexCores"] = models;
            return RedirectToAction("Configuration");
        }

        /// <summary>
        /// Only the scheme, host and port of the search endpoint are passed on, together with the
        /// core name and the admin Solr login.
        /// </summary>
        private void SetupSwitchOnRebuild(MilaBexConfigurationModel indexConfigModel)
        {
            var hostName = ExtractSolrHostname(indexConfigModel.SearchEndpoint);
            m_SearchAppServices.SetupSwitchOnRebuild(hostName, indexConfigModel.IndexCoreName, indexConfigModel.AdminSolrUsername, indexConfigModel.AdminSolrPassword);
        }

        /// <summary>
        /// Stored credentials are replaced only when both values are non-empty; otherwise the
        /// earlier ones are kept.
        /// </summary>
        private void SaveSearchStudioCredentials(string searchAppUsername, string searchAppPassword)
        {
            if (!string.IsNullOrEmpty(searchAppUsername) && !string.IsNullOrEmpty(searchAppPassword))
                m_MilaBexConfigurationHandler.SetSearchStudioCredentials(searchAppUsername, searchAppPassword);
        }

        /// <summary>
        /// Copies the package-level settings and converts each stored config into a view model.
        /// </summary>
        private MilaBexConfigurationsModel ConvertConfigsToModel(MilaBexConfigurations configuration)
        {
            return new MilaBexConfigurationsModel()
            {
                IsPackageActivated = configuration.IsPackageActivated,
                SearchStudioUsername = configuration.SearchStudioUsername,
                SearchStudioPassword = configuration.SearchStudioPassword,
                MilaBexConnectorForSitecoreVersion = configuration.MilaBexConnectorForSitecoreVersion,
                Configs = ConvertConfigsToModels(configuration.Configs)
            };
        }

        /// <summary>
        /// Maps one to one and keeps the order; a null list throws in the foreach.
        /// </summary>
        private List<MilaBexConfigurationModel> ConvertConfigsToModels(List<MilaBexConfiguration> configurations)
        {
            var models = new List<MilaBexConfigurationModel>();
            foreach (var config in configurations)
            {
                models.Add(ConvertConfigToModel(config));
            }
            return models;
        }

        /// <summary>
        /// A field-by-field copy into the view model; the lists it builds share the RootItems
        /// sequence with the source config.
        /// </summary>
        private MilaBexConfigurationModel ConvertConfigToModel(MilaBexConfiguration config)
        {
            return new MilaBexConfigurationModel()
            {
                IsSharedIndex = config.IsSharedIndex,
                ResetDuringRebuild = config.ResetDuringRebuild,
                RootItems = config.RootItems,
                SearchEndpoint = config.SearchEndpoint,
                SuggestEndpoint = config.SuggestEndpoint,
                RelatedSearchEndpoint = config.RelatedSearchEndpoint,
                SearchApiKey = config.SearchApiKey,
                AnalyticsEndpoint = config.AnalyticsEndpoint,
                AnalyticsApiKey = config.AnalyticsApiKey,
                SearchAppName = config.SearchAppName,
                SolrUsername = config.SolrUsername,
                SolrPassword = config.SolrPassword,
                AdminSolrUsername = config.AdminSolrUsername,
                AdminSolrPassword = config.AdminSolrPassword,
                HostedSearchPagePassword = config.HostedSearchPagePassword,
                SharedIndexReadApiKey = config.SharedIndexReadApiKey,
                SharedIndexReadWriteApiKey = config.SharedIndexReadWriteApiKey,
                SearchAppId = config.SearchAppId,
                Account = config.Account
            };
        }

        /// <summary>
        /// The reverse of ConvertConfigsToModels, one config per model in the same order.
        /// </summary>
        private List<MilaBexConfiguration> ConvertModelsToConfigs(List<MilaBexConfigurationModel> models)
        {
            var configs = new List<MilaBexConfiguration>();
            foreach (var model in models)
            {
                configs.Add(ConvertModelToConfig(model));
            }
            return configs;
        }

        private MilaBexConfiguration ConvertModelToConfig(MilaBexConfigurationModel model)
        {
            return new MilaBexConfiguration()
            {
                IsSharedIndex = model.IsSharedIndex,
                ResetDuringRebuild = model.ResetDuringRebuild,
                RootItems = model.RootItems,
                SearchEndpoint = model.SearchEndpoint,
                SuggestEndpoint = model.SuggestEndpoint,
                AnalyticsEndpoint = model.AnalyticsEndpoint,
                SearchAppName = model.SearchAppName,
                AnalyticsApiKey = model.AnalyticsApiKey,
                IndexCoreName = model.IndexCoreName,
                SolrUsername = model.SolrUsername,
                SolrPassword = model.SolrPassword,
                AdminSolrUsername = model.AdminSolrUsername,
                AdminSolrPassword = model.AdminSolrPassword,
                HostedSearchPagePassword = model.HostedSearchPagePassword,
                SearchAppId = model.SearchAppId,
                Account = model.Account,
                RelatedSearchEndpoint = model.RelatedSearchEndpoint,
                SearchApiKey = model.SearchApiKey,
                SharedIndexReadApiKey = model.SharedIndexReadApiKey,
                SharedIndexReadWriteApiKey = model.SharedIndexReadWriteApiKey
            };
        }

        /// <summary>
        /// The remote response supplies the endpoints, keys, usernames and app name, and the form
        /// supplies the passwords, account, app id, root items, token and reset flag. For a shared
        /// index the shared search and suggest endpoints are used: with IsSharedIndex true,
        /// SearchEndpoint gets SharedIndexSearchEndpoint.
        /// </summary>
        private MilaBexConfigurationModel MergeModelWithResponse(CreateSearchIndexModel model, GetSearchAppResponseModel response)
        {
            return new MilaBexConfigurationModel()
            {
                IsSharedIndex = response.IsSharedIndex,
                SearchEndpoint = response.IsSharedIndex ? response.SharedIndexSearchEndpoint : response.SearchEndpoint,
                SuggestEndpoint = response.IsSharedIndex ? response.SharedIndexSuggestEndpoint : response.SuggestEndpoint,
                AnalyticsEndpoint = response.AnalyticsEndpoint,
                AnalyticsApiKey = response.AnalyticsApiKey,
                SolrUsername = response.SolrUsername,
                AdminSolrUsername = response.AdminSolrUsername,
                SearchAppName = response.SearchAppName,
                AdminSolrPassword = model.AdminSolrPassword,
                Account = model.Account,
                RootItems = model.RootItems,
                SearchAppId = model.SearchAppId,
                SearchAppPassword = model.SearchAppPassword,
                SearchAppUsername = model.SearchAppUsername,
                SolrPassword = model.SolrPassword,
                HostedSearchPagePassword = model.HostedSearchPagePassword,
                Token = model.Token,
                RelatedSearchEndpoint = response.RelatedSearchEndpoint,
                SearchApiKey = response.SearchApiKey,
                SharedIndexReadApiKey = response.SharedIndexReadApiKey,
                SharedIndexReadWriteApiKey = response.SharedIndexReadWriteApiKey,
                ResetDuringRebuild = model.ResetDuringRebuild
            };
        }

        /// <summary>
        /// Posts the login as form-encoded fields and returns the raw response body. Json wraps
        /// that text as a JSON string, so the client must parse it a second time. The login is
        /// stored in TempData whatever the response status was, so that the next Create GET can
        /// pick it up.
        /// </summary>
        public async System.Threading.Tasks.Task<JsonResult> GetToken(string username, string password)
        {
            using (var httpClient = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "username", username },
                    { "password", password }
                };

                var content = new FormUrlEncodedContent(values);

                // The HttpClient is created and disposed for each call by the using block.
                var response = await httpClient.PostAsync(MilaBexUrls.SearchStudioAPIEndpoint + "/api/rest/v1/obtain-auth-token/", content);

                var responseString = await response.Content.ReadAsStringAsync();
                TempData["SearchStudioUsername"] = username;
                TempData["SearchStudioPassword"] = password;
                return Json(responseString, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Passes the remote account list back without parsing it; the token is sent in an
        /// authorization header in the form "Token &lt;value&gt;".
        /// </summary>
        public JsonResult ListAccounts(string token)
        {
            var client = new RestClient(MilaBexUrls.SearchStudioAPIEndpoint + "/api/rest/v2/account/");
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Token " + token);
            var response = client.Execute(request);
            return Json(response.Content, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The account value is appended to the query string as given, and the remote body is
        /// returned as a JSON string, as in ListAccounts.
        /// </summary>
        public JsonResult ListSearchApps(string account, string token)
        {
            var client = new RestClient(MilaBexUrls.SearchStudioAPIEndpoint + "/api/rest/experience-manager/v1/apps?account=" + account);
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Token " + token);
            var response = client.Execute(request);
            return Json(response.Content, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Fetches one app by account and app id and flattens the remote model into the response
        /// model that Create merges with the form. The analytics API key is read from a nested
        /// object.
        /// </summary>
        public GetSearchAppResponseModel GetSearchApp(string searchAppId, string account, string token)
        {
            var client = new RestClient(MilaBexUrls.SearchStudioAPIEndpoint + "/api/rest/experience-manager/v1/apps?account=" + account + "&appId=" + searchAppId);
            var request = new RestRequest(Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;

            request.AddHeader("authorization", "Token " + token);
            var response = client.Execute(request);
            // The body is deserialized without checking the HTTP status; an error body that does
            // not match the model can fail here or below, and Create's catch reports it.
            var responseModel = JsonConvert.DeserializeObject<GetSearchAppAPIXmlResponseModel>(response.Content);
            return new GetSearchAppResponseModel
            {
                IsSharedIndex = responseModel.IsSharedIndex,
                SearchAppName = responseModel.Name,
                SearchEndpoint = responseModel.SearchEndpoint,
                SuggestEndpoint = responseModel.SuggestEndpoint,
                SolrUsername = responseModel.SolrUsername,
                AdminSolrUsername = responseModel.AdminSolrUsername,
                AnalyticsEndpoint = responseModel.AnalyticsEndpoint,
                AnalyticsApiKey = responseModel.AnalyticsModel.AnalyticsApiKey,

                RelatedSearchEndpoint = responseModel.RelatedSearchEndpoint,
                SearchApiKey = responseModel.SearchApiKey,
                SharedIndexReadApiKey = responseModel.SharedIndexReadApiKey,
                SharedIndexReadWriteApiKey = responseModel.SharedIndexReadWriteApiKey,
                SharedIndexSearchEndpoint = responseModel.SharedIndexSearchEndpoint,
                SharedIndexSuggestEndpoint = responseModel.SharedIndexSuggestEndpoint
            };
        }

        /// <summary>
        /// IndexCoreNames is semicolon-separated; names with no stored config are skipped, and a
        /// null value syncs nothing. The token comes from the request, not from storage, and the
        /// same message is returned in every case.
        /// </summary>
        [HttpPost]
        public JsonResult Sync(SyncRequestModel model)
        {
            var configurations = m_MilaBexConfigurationHandler.GetMilaBexConfigurationsDictionary();
            if (model.IndexCoreNames != null)
            {
                var indexCoreNames = model.IndexCoreNames.Split(';');
                foreach (var indexCoreName in indexCoreNames)
                {
                    MilaBexConfiguration config;
                    if (configurations.TryGetValue(indexCoreName, out config))
                    {
                        // The stored account, hosted page password and app id are used, so each
                        // core syncs against its own app.
                        CreateSpecificViewForIndexCoreForAppId(indexCoreName, model.Token, config.Account, config.HostedSearchPagePassword, config.SearchAppId);
                    }
                }
            }
            return Json("The sync operation for is running for all selected indexes.");
        }

        /// <summary>
        /// The add-index pipeline's processors can set the hosted page URL and username on the
        /// args; the theme editor sync runs only if a URL was set. The password is not on the args
        /// and is passed on directly.
        /// </summary>
        private void CreateSpecificViewForIndexCore(string indexCoreName, string token, string account, string appId, string hostedSearchPagePassword)
        {
            var args = new CreateSpecificViewForIndexCorePipelineArgs();

            args.IndexCoreName = indexCoreName;
            args.Token = token;
            args.Account = account;
            args.AppId = appId;

            CorePipeline.Run("milaBexAddIndexPipeline", args);
            if (!string.IsNullOrEmpty(args.HostedSearchPageUrl))
            {
                // Update the theme editor
                SyncWithThemeEditor(indexCoreName, args.HostedSearchPageUrl, args.HostedSearchPageUsername, hostedSearchPagePassword);
            }
        }

        /// <summary>
        /// Used by Sync instead of the add-index pipeline: the hosted page URL and username are
        /// fetched from the remote service, and the stored password is passed on.
        /// </summary>
        private void CreateSpecificViewForIndexCoreForAppId(string indexCoreName, string token, string account, string password, string appId)
        {
            var response = m_SearchAppServices.GetHostedSearchPageURL(token, account, appId);
            SyncWithThemeEditor(indexCoreName, response.Url, response.Username, password);
        }

        /// <summary>
        /// Sends the core name and hosted page login to the theme-editor pipeline; whatever work is
        /// done there is up to that pipeline's processors.
        /// </summary>
        private void SyncWithThemeEditor(string indexCoreName, string url, string username, string password)
        {
            var args = new SyncThemeEditorPipelineArgs
            {
                IndexCoreName = indexCoreName,
                HostedSearchPageUrl = url,
                HostedSearchPageUsername = username,
                HostedSearchPagePassword = password
            };
            CorePipeline.Run("milaBexSyncWithThemeEditorPipeline", args);
        }

        private string ExtractSolrHostname(string searchEndpoint)
        {
            var uri = new Uri(searchEndpoint);
            return uri.Scheme + "://" + uri.Authority;
        }
    }
}
