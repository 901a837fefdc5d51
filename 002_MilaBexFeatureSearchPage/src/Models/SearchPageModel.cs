/*
 * Carries the index core configuration, page language, search model string and result template
 * fields to the search page view.
 */
namespace MilaBex.Feature.SearchPage.Models
{
    using MilaBex.Foundation.Core.Configuration;
    using MilaBex.Foundation.Core.Models;

    public class SearchPageModel
    {
        public MilaBexConfiguration MilaBexConfiguration { get; set; }
        public string Language { get; set; }
        public string SearchModel { get; set; }
        public ResultTemplateFields ResultTemplateFields { get; set; }
    }
}
