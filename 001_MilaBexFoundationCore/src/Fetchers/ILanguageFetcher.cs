/*
 * Declares one lookup returning the current page's language as a string.
 */
namespace MilaBex.Foundation.Core.Fetchers
{
    public interface ILanguageFetcher
    {
        string GetCurrentPageLanguage();
    }
}
