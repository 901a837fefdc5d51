/*
 * A Sitecore pipeline processor that, for a named index core, asks the search API for the hosted
 * search page URL and username and stores them on the args. When a URL comes back, it copies two
 * template views into per-core view files. SyncViewProcessor's args have the same shape and take
 * that URL and username as inputs.
 */
namespace MilaBex.Foundation.Core.Processors
{
    using MilaBex.Foundation.Core.Services;
    using Sitecore.Diagnostics;
    using System;
    using System.IO;


    public class CreateSpecificViewForIndexProcessor
    {
        private readonly ISearchAppServices _searchAppServices = new SearchAppServices();

        public void Process(CreateSpecificViewForIndexCorePipelineArgs args)
        {
            if (!string.IsNullOrEmpty(args.IndexCoreName))
            {
                // Only the file copies below sit inside the try, so an exception from this call or
                // from reading its result leaves the processor.
                GetHostedSearchPageResponseModel result = _searchAppServices.GetHostedSearchPageURL(args.Token, args.Account, args.AppId);
                args.HostedSearchPageUrl = result.Url;
                args.HostedSearchPageUsername = result.Username;
                if (!string.IsNullOrEmpty(args.HostedSearchPageUrl))
                {
                    string sampleViewFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content\\MilaBex\\SearchPage\\Index.cshtml");
                    // Per-core names: core "products" gives Views\MilaBexPage\products.cshtml and
                    // Views\MilaBexPage\Head\products.cshtml under the app base directory.
                    string viewFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views\\MilaBexPage\\" + args.IndexCoreName + ".cshtml");
                    string sampleViewHeadFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content\\MilaBex\\SearchPage\\Head.cshtml");
                    string viewHeadFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views\\MilaBexPage\\Head\\" + args.IndexCoreName + ".cshtml");
                    try
                    {
                        // Existing views are kept, so changes written by SyncViewProcessor or by
                        // hand survive reruns; the copy only runs for files that did not exist.
                        if (!File.Exists(viewFile))
                            File.Copy(sampleViewFile, viewFile, true);
                        if (!File.Exists(viewHeadFile))
                            File.Copy(sampleViewHeadFile, viewHeadFile, true);
                    }
                    catch (Exception ex)
                    {
                        // Copy failures, such as a missing template or a missing Head folder, are
                        // logged and swallowed, so the pipeline continues.
                        Log.Error("Error while execution CreateSpecificViewForIndexProcessor for " + args.IndexCoreName + " core.", ex, this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Carries the inputs (core name, token, account, app ID) and receives the hosted page URL and
    /// username; Process never sets HostedSearchPagePassword.
    /// </summary>
    public class CreateSpecificViewForIndexCorePipelineArgs : Sitecore.Pipelines.PipelineArgs
    {
        public string IndexCoreName { get; set; }
        public string Token { get; set; }
        public string Account { get; set; }
        public string AppId { get; set; }
        public string HostedSearchPageUrl { get; set; }
        public string HostedSearchPageUsername { get; set; }
        public string HostedSearchPagePassword { get; set; }
    }
}
