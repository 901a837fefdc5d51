/*
 * Pipeline processor that seeds an index core's own index and head views once a hosted search page
 * URL is known for it, by copying the shared templates from Content\MilaBex\SearchPageSXA into
 * Views\MilaBexPageSXA. These per-core files are the ones the controller prefers over its
 * defaults, and SyncSXAViewProcessor later fills them with the hosted page's markup.
 */
using System;
using System.IO;
using MilaBex.Foundation.Core.Processors;
using MilaBex.Foundation.Core.Services;
using Sitecore.Diagnostics;

namespace MilaBex.Feature.SearchPage.SXA.Processors
{
    public class CreateSXASpecificViewForIndexProcessor
    {
        readonly ISearchAppServices _searchAppServices = new SearchAppServices();
        public void Process(CreateSpecificViewForIndexCorePipelineArgs args)
        {
            if (!string.IsNullOrEmpty(args.IndexCoreName))
            {
                // get hosted search page url
                GetHostedSearchPageResponseModel searchPageResponse = _searchAppServices.GetHostedSearchPageURL(args.Token, args.Account, args.AppId);

                // Both values are kept on args so whoever runs the pipeline can read them
                // afterwards; an empty URL ends processing without touching any files.
                args.HostedSearchPageUrl = searchPageResponse.Url;
                args.HostedSearchPageUsername = searchPageResponse.Username;
                if (!String.IsNullOrEmpty(args.HostedSearchPageUrl))
                {
                    // copy file content
                    string srcFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content\MilaBex\SearchPageSXA\Index.cshtml");
                    string destFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\" + args.IndexCoreName + ".cshtml");

                    // set head view content
                    string srcHeadFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content\MilaBex\SearchPageSXA\Head.cshtml");
                    string destHeadFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\Head\" + args.IndexCoreName + ".cshtml");

                    try
                    {
                        // Existing per-core views are never replaced here, so content already
                        // synced into them survives; the overwrite flag matters only if the file
                        // appears between the check and the copy.
                        if (!File.Exists(destFilePath))
                            File.Copy(srcFilePath, destFilePath, true);

                        if (!File.Exists(destHeadFilePath))
                            File.Copy(srcHeadFilePath, destHeadFilePath, true);
                    }
                    catch (Exception ex)
                    {
                        // A copy failure is logged with the core name and processing stops; if the
                        // index copy throws, the head copy is not attempted.
                        Log.Error("Error while execution CreateSXASpecificViewForIndexProcessor for " + args.IndexCoreName + " core.", ex, this);
                        return;
                    }
                }
            }
        }
    }
}
