namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using Sitecore.ContentSearch.SolrProvider.Commands;
    using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
    using SolrNet;
    using SolrNet.Impl;
    using System;

    /// <summary>
    /// Milabex core admin for querying core information
    /// </summary>
    public class MilaBexCoreAdminEx : MilaBexCoreAdmin, ISolrCoreAdminEx
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexCoreAdminEx"/> class.
        /// </summary>
        /// <param name="connection">Need a <see name="ISolrConnection">connection</see></param>
        /// <param name="headerParser">Need a header parser <see name="ISolrHeaderResponseParser">header parser</see></param>
        /// <param name="resultParser">Need a result parser <see name="ISolrStatusResponseParser">header parser</see></param>
        public MilaBexCoreAdminEx(ISolrConnection connection, ISolrHeaderResponseParser headerParser, ISolrStatusResponseParser resultParser)
            : base(connection, headerParser, resultParser)
        {
        }

        /// <summary>
        /// Creates an alias based off of an existing fully qualified collection name
        /// </summary>
        /// <param name="aliasName">The alias name</param>
        /// <param name="collection">The fully qualified core name</param>
        /// <returns>The alias name</returns>
        public ResponseHeader CreateAlias(string aliasName, string collection)
        {
            // The collection value goes into the command's "collections" parameter unchanged. The
            // result is the parsed response header, not the alias name.
            return this.SendAndParseHeader(new MilaBexCreateAliasCommand(aliasName, collection));
        }

        /// <summary>
        /// Sends the and parse header.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns>A response header.</returns>
        ResponseHeader ISolrCoreAdminEx.SendAndParseHeader(ISolrCommand cmd)
        {
            // These explicit interface members forward to the inherited ones, so callers that hold
            // only an ISolrCoreAdminEx can use them.
            return this.SendAndParseHeader(cmd);
        }

        /// <summary>
        /// Sends the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>Returns the result</returns>
        string ISolrCoreAdminEx.Send(ISolrCommand command)
        {
            // Raw send: the caller gets the unparsed response text.
            return this.Send(command);
        }
    }
}
