/*
 * Declares lookups for a search model string, result template fields and an override index core
 * name.
 */
namespace MilaBex.Foundation.Core.Fetchers
{
    public interface ISearchModelFetcher
    {
        string GetSearchModel();
        Models.ResultTemplateFields GetResultTemplateFields();
        string GetOverrideCoreIndexName();
    }
}
