using System.Collections.Generic;

namespace MilaBex.Feature.Installation.Models
{
    /// <summary>
    /// Holds every configured search app plus account-wide values for the configuration page.
    /// </summary>
    public class MilaBexConfigurationsModel
    {
        public List<MilaBexConfigurationModel> Configs { get; set; }

        public string SearchStudioUsername { get; set; }

        public string SearchStudioPassword { get; set; }

        public bool IsPackageActivated { get; set; }
        public string MilaBexConnectorForSitecoreVersion { get; set; }
    }
}
