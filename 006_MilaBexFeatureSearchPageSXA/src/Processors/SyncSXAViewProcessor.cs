/*
 * Pipeline processor that rebuilds a core's index and head views from the live hosted search page.
 * It downloads that page's HTML, splits it into head and body, escapes it for Razor, and writes
 * each part after the matching shared template into the per-core view files the controller
 * renders. A missing index view, empty URL, failed download or page lacking head or body leaves
 * the files untouched.
 */
using System;
using System.IO;
using System.Text;
using HtmlAgilityPack;
using RestSharp;
using MilaBex.Foundation.Core.Processors;

namespace MilaBex.Feature.SearchPage.SXA.Processors
{
    public class SyncSXAViewProcessor
    {
        public void Process(SyncThemeEditorPipelineArgs args)
        {
            if (!string.IsNullOrEmpty(args.IndexCoreName))
            {
                // copy file content
                string indexPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content\MilaBex\SearchPageSXA\Index.cshtml");
                string headLayoutPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content\MilaBex\SearchPageSXA\Head.cshtml");
                string newIndexPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\" + args.IndexCoreName + ".cshtml");
                string newHeadLayoutPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Views\MilaBexPageSXA\Head\" + args.IndexCoreName + ".cshtml");

                // Only cores that already have an index view are synced; this processor never
                // creates one.
                if (File.Exists(newIndexPath))
                {
                    // get hosted search page url
                    string hostedSearchPageUrl = args.HostedSearchPageUrl;
                    if (!string.IsNullOrEmpty(hostedSearchPageUrl))
                    {
                        // get hosted search page html
                        string hostedSearchPageHTML = GetHostedSearchPageHtml(hostedSearchPageUrl, args.HostedSearchPageUsername, args.HostedSearchPagePassword);
                        if (!string.IsNullOrEmpty(hostedSearchPageHTML))
                        {
                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(hostedSearchPageHTML);
                            // Both head and body must be present; otherwise it returns before
                            // writing, so a partial page never replaces either view.
                            if (doc.DocumentNode.SelectSingleNode("html/head") == null || doc.DocumentNode.SelectSingleNode("html/body") == null) return;
                            string headContent = doc.DocumentNode.SelectSingleNode("html/head").InnerHtml;
                            // Doubling each @ stops Razor treating literal @ characters in the
                            // downloaded markup as code.
                            headContent = headContent.Replace("@", "@@");
                            string htmlContent = doc.DocumentNode.SelectSingleNode("html/body").InnerHtml;
                            htmlContent = htmlContent.Replace("@", "@@");
                            // Runs after escaping, so the inserted @Html.Raw(@additionalArgs)
                            // stays live Razor; only this exact searchAdditionalArgs text is
                            // replaced, and any other value is left as downloaded.
                            htmlContent = htmlContent.Replace("searchAdditionalArgs: 'hl.fragsize=200'", @"searchAdditionalArgs: '@Html.Raw(@additionalArgs)'");
                            // The template's content is placed above the downloaded markup in the
                            // written view.
                            htmlContent = File.ReadAllText(indexPath) + Environment.NewLine + htmlContent;
                            headContent = File.ReadAllText(headLayoutPath) + Environment.NewLine + headContent;

                            File.WriteAllText(newHeadLayoutPath, headContent);

                            // The index view is written as UTF-8 with a byte-order mark, while the
                            // head view uses WriteAllText's default UTF-8 without one.
                            var enc = new UTF8Encoding(true);
                            File.WriteAllText(newIndexPath, htmlContent, enc);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends a GET and returns the body, or null for an unsuccessful response, which the caller
        /// treats as nothing to sync.
        /// </summary>
        private string GetHostedSearchPageHtml(string hostedSearchPageUrl, string username, string password)
        {
            var client = new RestClient(hostedSearchPageUrl);
            client.Encoding = Encoding.UTF8;
            var request = new RestRequest(Method.GET);

            if (!String.IsNullOrEmpty(username))
            {
                // Basic authentication is added only when a username is given: "username:password"
                // is turned into ISO-8859-1 bytes, then Base64.
                String encoded = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                request.AddHeader("authorization", "Basic " + encoded);
            }

            IRestResponse response = client.Execute(request);
            return response.IsSuccessful ? response.Content : null;
        }
    }
}
