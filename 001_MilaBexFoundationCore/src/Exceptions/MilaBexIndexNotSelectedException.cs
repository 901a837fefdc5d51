/*
 * Raised when a MilaBex item has no index selected in its MilaBexIndex field. Message is
 * overridden and built on each read from SitecoreSearchPageItemPath, replacing the base message.
 */
namespace MilaBex.Foundation.Core.Exceptions
{
    using System;

    public class MilaBexIndexNotSelectedException : ApplicationException
    {
        public MilaBexIndexNotSelectedException(string sitecoreSearchPageItemPath)
        {
            SitecoreSearchPageItemPath = sitecoreSearchPageItemPath;
        }

        public string SitecoreSearchPageItemPath { get; set; }

        public override string Message
        {
            get
            {
                return "The MilaBex item '" + this.SitecoreSearchPageItemPath + "' doesn't have a MilaBex index selected. Please use the 'MilaBexIndex' field to select a previously created one.";
            }
        }
    }
}
