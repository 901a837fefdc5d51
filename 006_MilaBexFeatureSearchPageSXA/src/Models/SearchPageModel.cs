/*
 * Carries what the search page views need: the configuration, the page language and the search
 * model string.
 */
using System;

namespace MilaBex.Feature.SearchPage.SXA.Models
{
    public class SearchPageModel
    {
        public MilaBex.Foundation.Core.Configuration.MilaBexConfiguration MilaBexConfiguration { get; set; }

        public string Language { get; set; }
        /// <summary>
        /// Takes the first two characters in lower case, so "en-US" yields "en"; a one-character
        /// value is returned unchanged, and null or empty gives null.
        /// </summary>
        public string LanguageWithoutCountry
        {
            get
            {
                if (String.IsNullOrEmpty(this.Language))
                    return null;

                if (this.Language.Length >= 2)
                    return this.Language.Substring(0, 2).ToLower();

                return this.Language;
            }
        }
        
        public string SearchModel { get; set; }
    }
}
