/*
 * Rewrites a core's Razor views from the live hosted search page. It downloads the page, splits it
 * into head and body, and escapes both for Razor. It then writes the head view, and a main view
 * made of the sample template followed by the body. It only updates: the main view file must
 * already exist, as CreateSpecificViewForIndexProcessor makes it. Every early return leaves both
 * files untouched.
 */
namespace MilaBex.Foundation.Core.Processors
{
    using HtmlAgilityPack;
    using RestSharp;
    using MilaBex.Foundation.Core.Configuration;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;


    public class SyncViewProcessor
    {
        private readonly IMilaBexConfigurationHandler m_MilaBexConfigurationHandler = new MilaBexConfigurationHandler();
        public void Process(SyncThemeEditorPipelineArgs args)
        {
            if (!string.IsNullOrEmpty(args.IndexCoreName))
            {
                string sampleViewFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content\\MilaBex\\SearchPage\\Index.cshtml");
                string viewFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views\\MilaBexPage\\" + args.IndexCoreName + ".cshtml");
                string viewHeadFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views\\MilaBexPage\\Head\\" + args.IndexCoreName + ".cshtml");
                // Only the main view's existence is checked; the head file is written whether or
                // not it existed before.
                if (File.Exists(viewFile))
                {
                    string hostedSearchPageUrl = args.HostedSearchPageUrl;
                    if (!string.IsNullOrEmpty(hostedSearchPageUrl))
                    {
                        // An empty username sends no authorization header; a failed request gives
                        // null and stops the sync.
                        string hostedSearchPageHtml = this.GetHostedSearchPageHtml(hostedSearchPageUrl, args.HostedSearchPageUsername, args.HostedSearchPagePassword);
                        if (!string.IsNullOrEmpty(hostedSearchPageHtml))
                        {
                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(hostedSearchPageHtml);
                            // A page without an html/head or html/body element is not synced.
                            if (doc.DocumentNode.SelectSingleNode("html/head") == null || doc.DocumentNode.SelectSingleNode("html/body") == null) return;
                            string htmlHead = doc.DocumentNode.SelectSingleNode("html/head").InnerHtml;
                            htmlHead = htmlHead.Replace("@", "@@");

                            string htmlBody = doc.DocumentNode.SelectSingleNode("html/body").InnerHtml;
                            htmlBody = htmlBody.Replace("@", "@@");
                            // Runs after the escaping, so the inserted
                            // "@Html.Raw(@additionalArgs)" keeps its single "@" signs. Only an
                            // exact match of the fixed fragsize text is replaced; any other
                            // wording passes through unchanged.
                            htmlBody = htmlBody.Replace("searchAdditionalArgs: 'hl.fragsize=200'", "searchAdditionalArgs: '@Html.Raw(@additionalArgs)'");
                            // The sample view's content goes first and the page body after it, so
                            // the rebuilt view always starts from the template, not from its
                            // previous contents.
                            htmlBody = File.ReadAllText(sampleViewFile) + Environment.NewLine + htmlBody;
                            File.WriteAllText(viewHeadFile, htmlHead);
                            UTF8Encoding utf8WithBom = new UTF8Encoding(true);
                            // The head is written with File.WriteAllText's default UTF-8 without a
                            // BOM, while the main view gets a BOM.
                            File.WriteAllText(viewFile, htmlBody, utf8WithBom);
                        }
                    }
                }
            }
        }

        private string GetHostedSearchPagePassword(string indexCoreName)
        {
            Dictionary<string, MilaBexConfiguration> milabexConfigurations = m_MilaBexConfigurationHandler.GetMilaBexConfigurationsDictionary();

            if (milabexConfigurations.TryGetValue(indexCoreName, out MilaBexConfiguration milaBexConfiguration))
            {
                return milaBexConfiguration.HostedSearchPagePassword;
            }
            return null;
        }

        /// <summary>
        /// The Basic credential is "username:password" in ISO-8859-1, then Base64. For example "u"
        /// and "p" give "u:p", which encodes to "dTpw"; a null password concatenates as empty.
        /// </summary>
        private string GetHostedSearchPageHtml(string hostedSearchPageUrl, string username, string password)
        {
            var client = new RestClient(hostedSearchPageUrl);
            client.Encoding = Encoding.UTF8;
            var request = new RestRequest(Method.GET);
            if (!string.IsNullOrEmpty(username))
            {
                string token = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                request.AddHeader("authorization", "Basic " + token);
            }
            var response = client.Execute(request);
            // An error status gives null, so an error page is not synced.
            return response.IsSuccessful ? response.Content : null;
        }
    }


    /// <summary>
    /// Same fields as CreateSpecificViewForIndexCorePipelineArgs. Process reads IndexCoreName and
    /// the hosted page URL, username and password, not Token, Account or AppId.
    /// </summary>
    public class SyncThemeEditorPipelineArgs : Sitecore.Pipelines.PipelineArgs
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
