/*
 * Declares search app calls: getting a token from a username and password, and fetching the hosted
 * search page URL and a result field mapping for a token, account and app id.
 */
using MilaBex.Foundation.Core.Processors;
using System.Collections.Generic;

namespace MilaBex.Foundation.Core.Services
{
    public interface ISearchAppServices
    {
        GetHostedSearchPageResponseModel GetHostedSearchPageURL(string token, string account, string appId);
        Dictionary<string, string> GetResultsFieldMapping(string token, string account, string appId);
        string GetToken(string username, string password);

        /// <summary>
        /// Sitecore Rebuild switching
        /// </summary>
        void SetupSwitchOnRebuild(string solrUrl, string indexCoreName, string solrAdminUsername, string solrAdminPassword);

        /// <summary>
        /// Shared index support
        /// </summary>
        Dictionary<string, string> GetResultsFieldMappingFromQuery(string searchEndpoint, bool indexIsShared, string authToken);
    }
}
