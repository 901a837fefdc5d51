/*
 * Wraps the HTTP calls to the search API and to Solr's admin API. These get an auth token from a
 * username and password, fetch hosted search page details, read result-card-to-field mappings, and
 * set up rebuild collections and aliases. Each method builds a new RestClient and request and
 * executes it synchronously. Methods that return data deserialize the body with Newtonsoft. The
 * hosted page and mapping calls send a token under the "Token" scheme, the kind GetToken returns.
 */
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;
using MilaBex.Foundation.Core.Processors;
using System;
using System.Text;

namespace MilaBex.Foundation.Core.Services
{
    using Sitecore.Configuration;

    public class SearchAppServices : ISearchAppServices
    {
        /// <summary>
        /// Read per instance, unlike the static value in MilaBexUrls, with the same setting name
        /// and default.
        /// </summary>
        private readonly string m_SearchStudioAPIEndpoint;
        /// <summary>
        /// The endpoint setting is read once per instance; when the setting is absent, GetSetting
        /// falls back to the built-in default.
        /// </summary>
        public SearchAppServices()
        {
            m_SearchStudioAPIEndpoint = Settings.GetSetting("SearchSudioAPIEndpoint", "https://app.search-api.example");
        }


        public GetHostedSearchPageResponseModel GetHostedSearchPageURL(string token, string account, string appId)
        {
            // The status code is not inspected here; whatever body arrives is deserialized into
            // the URL and username model.
            var client = new RestClient(m_SearchStudioAPIEndpoint + "/api/rest/experience-manager/v1/apps/hosted-search?account=" + account + "&appId=" + appId);
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Token " + token);
            var response = client.Execute(request);
            return JsonConvert.DeserializeObject<GetHostedSearchPageResponseModel>(response.Content);
        }

        public Dictionary<string, string> GetResultsFieldMapping(string token, string account, string appId)
        {
            var client = new RestClient(m_SearchStudioAPIEndpoint + "/api/rest/experience-manager/v1/apps/search/results/fields?account=" + account + "&appId=" + appId);
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Token " + token);
            var response = client.Execute(request);
            var modelResponse = JsonConvert.DeserializeObject<List<GetResultFieldsMappingResponseModel>>(response.Content);

            var results = new Dictionary<string, string>();
            foreach (GetResultFieldsMappingResponseModel modelResultField in modelResponse)
            {
                // Keys are result-card names and values are field names. Entries with no card are
                // dropped, and the first field for a repeated card wins. For example [title→name,
                // title→headline, ""→x] gives {title: name}.
                if (!string.IsNullOrEmpty(modelResultField.ResultCard) && !results.ContainsKey(modelResultField.ResultCard))
                    results.Add(modelResultField.ResultCard, modelResultField.FieldName);
            }

            return results;

        }

        public string GetToken(string username, string password)
        {
            // POSTs the username and password as a JSON object and returns the token property of
            // the reply.
            var client = new RestClient(m_SearchStudioAPIEndpoint + "/api/rest/v1/obtain-auth-token/");
            var request = new RestRequest(Method.POST);
            request.AddJsonBody(new Dictionary<string, string> { { "username", username }, { "password", password } });
            var response = client.Execute(request);
            var modelResponse = JsonConvert.DeserializeObject<GetTokenResponseModel>(response.Content);
            return modelResponse.Token;
        }

        /// <summary>
        /// For core "docs": creates collection "docs_rebuild" from config set "docs_cfg", then
        /// aliases "docsMainAlias" to "docs" and "docsRebuildAlias" to "docs_rebuild". The
        /// collection is created before the alias that points at it. Each admin call's response is
        /// ignored, so one failing call does not stop the next.
        /// </summary>
        public void SetupSwitchOnRebuild(string solrUrl, string indexCoreName, string solrAdminUsername, string solrAdminPassword)
        {
            var basicToken = BuildBasicToken(solrAdminUsername, solrAdminPassword);
            this.CreateSolrCollection(solrUrl, indexCoreName + "_rebuild", indexCoreName + "_cfg", basicToken);
            this.CreateSolrAlias(solrUrl, indexCoreName + "MainAlias", indexCoreName, basicToken);
            this.CreateSolrAlias(solrUrl, indexCoreName + "RebuildAlias", indexCoreName + "_rebuild", basicToken);
        }

        /// <summary>
        /// Runs a match-all "q=*" query against the index's search endpoint and takes the mapping
        /// from metadata.results, filtered the same way as GetResultsFieldMapping. authToken is
        /// sent as given, with no encoding here.
        /// </summary>
        public Dictionary<string, string> GetResultsFieldMappingFromQuery(string searchEndpoint, bool indexIsShared, string authToken)
        {
            var client = new RestClient(searchEndpoint + "?q=*");
            var request = new RestRequest(Method.GET);
            // Shared indexes use the "Token" scheme and the others "Basic", the same split as
            // MilaBexConfiguration.SearchAuthType.
            request.AddHeader("authorization", (indexIsShared ? "Token " : "Basic ") + authToken);
            var response = client.Execute(request);
            SearchQueryResponseModel modelResponse = JsonConvert.DeserializeObject<SearchQueryResponseModel>(response.Content);

            var results = new Dictionary<string, string>();
            foreach (GetResultFieldsMappingResponseModel modelResultField in modelResponse.Metadata.ResultFieldsMapping)
            {
                if (!string.IsNullOrEmpty(modelResultField.ResultCard) && !results.ContainsKey(modelResultField.ResultCard))
                    results.Add(modelResultField.ResultCard, modelResultField.FieldName);
            }

            return results;

        }
        /// <summary>
        /// Creates a collection with one shard and one replica; the name parameter receives
        /// whatever collection name is passed, such as "&lt;core&gt;_rebuild".
        /// </summary>
        private void CreateSolrCollection(string solrUrl, string indexCoreName, string collectionConfig, string basicToken)
        {
            var client = new RestClient(solrUrl + "/solr/admin/collections?action=CREATE&numShards=1&replicationFactor=1&maxShardsPerNode=1&name=" + indexCoreName + "&collection.configName=" + collectionConfig);
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Basic " + basicToken);
            client.Execute(request);
        }
        private void CreateSolrAlias(string solrUrl, string aliasName, string collectionName, string basicToken)
        {
            var client = new RestClient(solrUrl + "/solr/admin/collections?action=CREATEALIAS&name=" + aliasName + "&collections=" + collectionName);
            var request = new RestRequest(Method.GET);
            request.AddHeader("authorization", "Basic " + basicToken);
            client.Execute(request);
        }

        /// <summary>
        /// Builds the Basic credential value: "user:pass" in ISO-8859-1, Base64-encoded; characters
        /// outside that code page become "?".
        /// </summary>
        private string BuildBasicToken(string username, string password)
        {
            return Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
        }


    }
}
