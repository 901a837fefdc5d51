/*
 * JSON shapes for search API responses, mapped by Newtonsoft attributes. They cover an auth token,
 * a hosted page URL and username, and result field mappings. The mappings come either as a bare
 * list or nested under metadata.results of a search query response.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MilaBex.Foundation.Core.Processors
{
    public class GetTokenResponseModel
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    public class GetResultFieldsMappingResponseModel
    {
        [JsonProperty("name")]
        public string FieldName { get; set; }

        [JsonProperty("result_card")]
        public string ResultCard { get; set; }
    }

    public class GetHostedSearchPageResponseModel
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    public class SearchQueryMetadataResponseModel
    {
        [JsonProperty("results")]
        public List<GetResultFieldsMappingResponseModel> ResultFieldsMapping { get; set; }
    }

    public class SearchQueryResponseModel
    {
        [JsonProperty("metadata")]
        public SearchQueryMetadataResponseModel Metadata { get; set; }
    }
}
