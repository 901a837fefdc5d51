namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using SolrNet;
    using SolrNet.Commands.Cores;
    using SolrNet.Impl;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Milabex core admin: sends admin commands on the Solr base connection and parses their XML responses
    /// </summary>
    public class MilaBexCoreAdmin
    {
        private readonly ISolrConnection connection;
        private readonly ISolrHeaderResponseParser headerParser;
        private readonly ISolrStatusResponseParser resultParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexCoreAdmin"/> class.
        /// </summary>
        /// <param name="connection">The connection to the Solr base address (not to a core)</param>
        /// <param name="headerParser">The header parser</param>
        /// <param name="resultParser">The core status parser</param>
        public MilaBexCoreAdmin(ISolrConnection connection, ISolrHeaderResponseParser headerParser, ISolrStatusResponseParser resultParser)
        {
            this.connection = connection;
            this.headerParser = headerParser;
            this.resultParser = resultParser;
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>Solr's raw response</returns>
        public string Send(ISolrCommand command)
        {
            return command.Execute(this.connection);
        }

        /// <summary>
        /// Sends the command and parses the header of its XML response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>The response header</returns>
        public ResponseHeader SendAndParseHeader(ISolrCommand command)
        {
            return this.headerParser.Parse(XDocument.Parse(this.Send(command)));
        }

        /// <summary>
        /// Gets the status of a core.
        /// </summary>
        /// <param name="coreName">The core name; null gives the status of every core</param>
        /// <returns>One result per core the server reports</returns>
        public List<CoreResult> Status(string coreName)
        {
            return this.resultParser.Parse(XDocument.Parse(this.Send(new StatusCommand(coreName))));
        }
    }
}
