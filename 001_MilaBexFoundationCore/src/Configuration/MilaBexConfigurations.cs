/*
 * Plain settings holders with no logic apart from SearchAuthType. MilaBexConfigurations pairs
 * package-wide credentials and switches with a list of MilaBexConfiguration. Each
 * MilaBexConfiguration carries the endpoints, keys and credentials for one index core.
 */
using System.Collections.Generic;

namespace MilaBex.Foundation.Core.Configuration
{
    /// <summary>
    /// Package-wide settings holding one MilaBexConfiguration per index core.
    /// </summary>
    public class MilaBexConfigurations
    {
        public List<MilaBexConfiguration> Configs { get; set; }
        public string SearchStudioUsername { get; set; }
        public string SearchStudioPassword { get; set; }
        public bool IsPackageActivated { get; set; }
        public bool IsSwitchOnRebuildActivated { get; set; }
        public string MilaBexConnectorForSitecoreVersion { get; set; }

    }

    /// <summary>
    /// Settings for one index core. SyncViewProcessor looks these up in a dictionary keyed by index
    /// core name.
    /// </summary>
    public class MilaBexConfiguration
    {
        public string IndexCoreName { get; set; }
        public IEnumerable<string> RootItems { get; set; }
        public string SearchEndpoint { get; set; }
        public string SolrUsername { get; set; }
        public string SolrPassword { get; set; }
        public string AdminSolrUsername { get; set; }
        public string AdminSolrPassword { get; set; }
        public string HostedSearchPagePassword { get; set; }
        public string SuggestEndpoint { get; set; }
        public string RelatedSearchEndpoint { get; set; }
        public string SearchApiKey { get; set; }
        public string AuthenticationBasicToken { get; set; }
        public string AdminAuthenticationBasicToken { get; set; }
        public string AnalyticsEndpoint { get; set; }
        public string AnalyticsApiKey { get; set; }
        public string SearchAppName { get; set; }
        public string SearchAppId { get; set; }
        public string Account { get; set; }
        public bool IsSharedIndex { get; set; }

        public string SharedIndexReadApiKey { get; set; }

        public string SharedIndexReadWriteApiKey { get; set; }

        /// <summary>
        /// Derived rather than stored: a shared index gives "token" and any other gives "basic".
        /// SearchAppServices.GetResultsFieldMappingFromQuery picks its authorization scheme by the
        /// same flag.
        /// </summary>
        public string SearchAuthType { get => IsSharedIndex ? "token" : "basic"; }

        public bool ResetDuringRebuild { get; set; }
    }
}
