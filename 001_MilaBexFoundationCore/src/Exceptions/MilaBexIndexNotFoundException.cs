/*
 * Raised when a MilaBex index item cannot be found. Message is rebuilt on each read from
 * SitecoreIndexId and asks for the item to be created and published.
 */
namespace MilaBex.Foundation.Core.Exceptions
{
    using System;

    public class MilaBexIndexNotFoundException : ApplicationException
    {
        public MilaBexIndexNotFoundException(string sitecoreIndexId)
        {
            SitecoreIndexId = sitecoreIndexId;
        }

        public string SitecoreIndexId { get; set; }

        public override string Message
        {
            get
            {
                return "Can't find the MilaBex index item " + this.SitecoreIndexId + " in Sitecore. Make sure it is created and also published to the web database.";
            }
        }
    }
}
