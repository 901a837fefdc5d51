/*
 * Fixed Sitecore IDs the package uses: three item-level IDs first, then one field ID per index
 * setting. The field IDs match the settable MilaBexConfiguration properties by name, one to one,
 * except RootItems, which has no field ID here. All are public static fields, so each ID is built
 * once, when the class is first used.
 */
namespace MilaBex.Foundation.Core.Constants
{
    using Sitecore.Data;

    public static class MilaBexIndex
    {
        public static ID IndexesFolderId = new ID("{BC5FE194-E2F6-407F-BF90-D8223D4A6FCA}");
        public static ID TemplateID = new ID("{9122BD84-7BB9-4905-9AAF-CDA61CF3D65C}");
        public static ID RootItem = new ID("{B6A7AF1B-15FA-40A5-A2D9-84368358F0CF}");
        /// <summary>
        /// IDs for fields on the index item template, read into the matching MilaBexConfiguration
        /// properties.
        /// </summary>
        public static ID SearchEndpoint = new ID("{96CF1740-57B8-4408-A646-4437EA36AFC4}");
        public static ID SuggestEndpoint = new ID("{75035B45-5953-4213-9362-B2071A591866}");
        public static ID RelatedSearchEndpoint = new ID("{51B66D0E-CD24-440D-9F3A-DCE3E1F3CA06}");
        public static ID SearchApiKey = new ID("{108A1719-6A96-471B-98EB-E79C0D979A79}");
        public static ID AuthenticationBasicToken = new ID("{0700B154-1955-4403-B739-B81847482684}");
        public static ID AdminAuthenticationBasicToken = new ID("{D5E6C96C-C646-4B2D-9BC2-79DBA4693AB6}");
        public static ID SolrUsername = new ID("{7820663F-1A05-4730-8830-85D8790D913D}");
        public static ID SolrPassword = new ID("{D58BCEF1-3C69-4CFE-A2A6-2CB79D1FCF8A}");
        public static ID AdminSolrUsername = new ID("{C5C214ED-F3F2-4A71-A206-3C03D60631BE}");
        public static ID AdminSolrPassword = new ID("{5D79EBC7-2F89-47DE-8BC6-00DA0C6FCF37}");
        public static ID HostedSearchPagePassword = new ID("{E644868E-2F3A-4538-BF03-317C4A4CCB42}");
        public static ID AnalyticsEndpoint = new ID("{C3DF31C5-DB83-4A26-A1F0-A0C3577CC576}");
        public static ID AnalyticsApiKey = new ID("{1935BDCE-B21A-40AF-BD77-05BA4E13EA37}");
        public static ID IndexCoreName = new ID("{EE59B0ED-A82B-4926-97CD-785900F4578F}");
        public static ID SearchAppName = new ID("{8D848B63-9A11-48E0-A2A9-7BD48ECA6C7A}");
        public static ID SearchAppId = new ID("{1ABB257B-8836-406B-9B3F-9C09018DFB00}");
        public static ID Account = new ID("{E4221C49-7053-4B04-96FE-2C70C29891E9}");
        /// <summary>
        /// Backs IsSharedIndex, the flag that turns SearchAuthType to "token" and selects the Token
        /// scheme in GetResultsFieldMappingFromQuery.
        /// </summary>
        public static ID IsSharedIndex = new ID("{1ED912E3-9743-46B2-A0E5-3CD74B7A3FD3}");
        public static ID ResetDuringRebuild = new ID("{910B6D6B-C46C-4813-B56B-485298D08248}");
        public static ID SharedIndexReadApiKey = new ID("{D996A535-4B0B-4A2E-B758-1B3FE317F860}");
        public static ID SharedIndexReadWriteApiKey = new ID("{A5B0E90C-F4C2-41E7-AED5-3560AE5DEEB3}");
    }
}
