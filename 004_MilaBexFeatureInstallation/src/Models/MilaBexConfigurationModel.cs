using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;

namespace MilaBex.Feature.Installation.Models
{
    /// <summary>
    /// Form model for one configured search app; IndexCoreName is derived from SearchEndpoint and
    /// IsSharedIndex.
    /// </summary>
    public class MilaBexConfigurationModel
    {
        private string _indexCoreName;

        private string _searchEndpoint;
        /// <summary>
        /// Cached on first read; the SearchEndpoint setter clears the cache.
        /// </summary>
        public string IndexCoreName
        {
            get
            {
                if (_indexCoreName == null)
                {
                    _indexCoreName = IsSharedIndex ? ExtractSharedIndexCoreName() : ExtractIndexCoreName();
                }
                return _indexCoreName;
            }
        }

        /// <summary>
        /// For ".../solr/core1/select" this returns "core1". Returns an empty string, not null,
        /// when the endpoint does not match.
        /// </summary>
        private string ExtractIndexCoreName()
        {
            if (string.IsNullOrEmpty(SearchEndpoint))
                return null;
            // The pattern is ".../solr/{IndexCoreName}/select"
            // Uses the same extraction pattern as in the Solr .NET Client
            var indexCoreNamePattern = "(?:\\/solr\\/)(.*)(?:\\/.*)";
            var pattern = new Regex(indexCoreNamePattern);
            var match = pattern.Match(_searchEndpoint);

            return match.Groups[1].Value;
        }

        /// <summary>
        /// For ".../12/core1/emselect" this returns "core1"; the lookahead keeps "/emselect" out of
        /// the group.
        /// </summary>
        private string ExtractSharedIndexCoreName()
        {
            if (string.IsNullOrEmpty(SearchEndpoint))
                return null;
            // The pattern is ".../{number}/{IndexCoreName}/emselect"
            // Uses different extraction pattern for shared indexes
            var indexCoreNamePattern = @"(?:\/[\d]+)(?:\/)(.*)(?=(\/emselect))";
            var pattern = new Regex(indexCoreNamePattern);
            var match = pattern.Match(_searchEndpoint);

            return match.Groups[1].Value;
        }

        [Required(ErrorMessage = "Please enter the Root Items.")]
        [DisplayName("Root Items")]
        [DefaultValue("/sitecore/content")]
        public System.Collections.Generic.IEnumerable<string> RootItems { get; set; }

        /// <summary>
        /// Unlike CreateSearchIndexModel, these passwords are always required, shared index or not.
        /// </summary>
        [Required(ErrorMessage = "Please enter the Readn-Only Solr Password.")]
        [DisplayName("Solr Password")]
        public string SolrPassword { get; set; }

        [Required(ErrorMessage = "Please enter the Admin Solr Password.")]
        [DisplayName("Solr Password")]
        public string AdminSolrPassword { get; set; }

        public string FirstRootItem
        {
            get
            {
                if (RootItems != null && RootItems.Any())
                {
                    return RootItems.First();
                }
                return null;
            }
        }

        public string SearchEndpoint
        {
            get
            {
                return _searchEndpoint;
            }
            set
            {
                _searchEndpoint = value;
                // Refresh IndexCoreName when SearchEndpoint is modified; the next read picks the
                // pattern, so IsSharedIndex may be bound after SearchEndpoint.
                _indexCoreName = null;
            }
        }

        public string SuggestEndpoint { get; set; }

        public string RelatedSearchEndpoint { get; set; }

        public string SearchApiKey { get; set; }

        public string AnalyticsEndpoint { get; set; }

        public string AnalyticsApiKey { get; set; }
        public string SolrUsername { get; set; }

        public string AdminSolrUsername { get; set; }

        public bool IsPackageActivated { get; set; }

        public string OldIndexCoreName { get; set; }

        public string SearchAppName { get; set; }

        public string SearchAppId { get; set; }

        public string SearchAppUsername { get; set; }

        public string SearchAppPassword { get; set; }

        public string HostedSearchPagePassword { get; set; }

        public string Account { get; set; }

        public string Token { get; set; }

        public bool IsSharedIndex { get; set; }

        public bool ResetDuringRebuild { get; set; }

        public string SharedIndexReadApiKey { get; set; }

        public string SharedIndexReadWriteApiKey { get; set; }
    }
}
