using Newtonsoft.Json;

namespace MilaBex.Feature.Installation.Models
{
    /// <summary>
    /// Nested analytics object of the search app response; only its "key" field is read.
    /// </summary>
    public class GetSearchAppAnalyticsXmlResponseModel
    {
        [JsonProperty("key")]
        public string AnalyticsApiKey { get; set; }
    }

    /// <summary>
    /// Raw JSON shape of a search app; the JsonProperty names must match the service's field names
    /// exactly or the values stay null.
    /// </summary>
    public class GetSearchAppAPIXmlResponseModel
    {
        //SearchApp properties
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("search_endpoint")]
        public string SearchEndpoint { get; set; }
        [JsonProperty("api_username")]
        public string SolrUsername { get; set; }
        [JsonProperty("engine_username")]
        public string AdminSolrUsername { get; set; }
        [JsonProperty("suggester_endpoint")]
        public string SuggestEndpoint { get; set; }
        [JsonProperty("analytics_endpoint")]
        public string AnalyticsEndpoint { get; set; }
        [JsonProperty("related_search_endpoint")]
        public string RelatedSearchEndpoint { get; set; }
        [JsonProperty("searchAPIKey")]
        public string SearchApiKey { get; set; }
        //shared indexes properties
        [JsonProperty("is_shared")]
        public bool IsSharedIndex { get; set; }
        /// <summary>
        /// Shared index fields are only meaningful when IsSharedIndex is true.
        /// </summary>
        [JsonProperty("index_select")]
        public string SharedIndexSearchEndpoint { get; set; }
        [JsonProperty("index_suggester")]
        public string SharedIndexSuggestEndpoint { get; set; }
        [JsonProperty("index_read_token")]
        public string SharedIndexReadApiKey { get; set; }
        [JsonProperty("index_write_token")]
        public string SharedIndexReadWriteApiKey { get; set; }
        //Analytics inner object
        [JsonProperty("analytics_app")]
        public GetSearchAppAnalyticsXmlResponseModel AnalyticsModel { get; set; }
    }

    /// <summary>
    /// Flattened search app data with the analytics key lifted out of the nested object; holds no
    /// JSON attributes, so its names are free.
    /// </summary>
    public class GetSearchAppResponseModel
    {
        public string SearchAppName { get; set; }
        public string SearchEndpoint { get; set; }
        public string SuggestEndpoint { get; set; }
        public string AnalyticsEndpoint { get; set; }
        public string AnalyticsApiKey { get; set; }
        public string SolrUsername { get; set; }
        public string AdminSolrUsername { get; set; }
        public string RelatedSearchEndpoint { get; set; }
        public string SearchApiKey { get; set; }
        public bool IsSharedIndex { get; set; }
        public string SharedIndexSearchEndpoint { get; set; }
        public string SharedIndexSuggestEndpoint { get; set; }
        public string SharedIndexReadApiKey { get; set; }
        public string SharedIndexReadWriteApiKey { get; set; }
    }
}
