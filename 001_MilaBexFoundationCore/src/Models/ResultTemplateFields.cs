/*
 * Field names read from the datasource item by SearchModelFetcher; each is null when its field is
 * missing.
 */
namespace MilaBex.Foundation.Core.Models
{
    public class ResultTemplateFields
    {
        public string TitleField { get; set; }
        public string UrlField { get; set; }
        public string RibbonField { get; set; }
        public string PathsField { get; set; }
        public string DateField { get; set; }
    }
}
