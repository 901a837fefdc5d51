using MilaBex.Feature.Installation.Extensions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace MilaBex.Feature.Installation.Models
{
    /// <summary>
    /// Form model for creating a search index.
    /// </summary>
    public class CreateSearchIndexModel
    {
        [Required(ErrorMessage = "Please enter the Root Items.")]
        [DisplayName("Root Items")]
        [DefaultValue("/sitecore/content")]
        public System.Collections.Generic.IEnumerable<string> RootItems { get; set; }

        /// <summary>
        /// Solr passwords are only required when IsSharedIndex is false, so shared indexes may
        /// leave them empty.
        /// </summary>
        [RequiredIf("IsSharedIndex", "False", "Please enter the Readn-Only Solr Password.")]
        [DisplayName("Solr Password")]
        public string SolrPassword { get; set; }

        [RequiredIf("IsSharedIndex", "False", "Please enter the Admin Solr Password.")]
        [DisplayName("Solr Password")]
        public string AdminSolrPassword { get; set; }

        public string SearchAppName { get; set; }

        public string SearchAppId { get; set; }

        public string SearchAppUsername { get; set; }

        public string SearchAppPassword { get; set; }

        public string HostedSearchPagePassword { get; set; }

        public string Account { get; set; }

        public string Token { get; set; }

        public string IndexCoreName { get; set; }

        /// <summary>
        /// Returns null when RootItems is null or empty rather than throwing.
        /// </summary>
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

        public bool IsSharedIndex { get; set; }

        public bool ResetDuringRebuild { get; set; }

    }
}
