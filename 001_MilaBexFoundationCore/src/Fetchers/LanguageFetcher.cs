/*
 * Gives the current Sitecore context language in its string form.
 */
namespace MilaBex.Foundation.Core.Fetchers
{
    public class LanguageFetcher : ILanguageFetcher
    {
        public string GetCurrentPageLanguage()
        {
            return Sitecore.Context.Language.ToString();
        }
    }
}
