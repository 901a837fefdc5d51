namespace MilaBex.Feature.Connector.Index.MilaBex
{
    using Sitecore.ContentSearch.SolrProvider.Commands;
    using System;

    /// <summary>
    /// Create the alias based on a milabex 
    /// </summary>
    public class MilaBexCreateAliasCommand : CollectionCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexCreateAliasCommand"/> class.
        /// </summary>
        /// <param name="aliasName">The alias name.</param>
        /// <param name="cores">The cores.</param>
        public MilaBexCreateAliasCommand(string aliasName, string cores) :
            base()
        {
            // An empty name or target fails here, before any request is built.
            if (string.IsNullOrEmpty(aliasName))
                throw new ArgumentException("Alias name must be specified.", "aliasName");
            if (string.IsNullOrEmpty(cores))
                throw new ArgumentException("At least one core must be specified", "cores");

            // Solr's CREATEALIAS accepts a comma-separated list in "collections", so one alias can
            // cover several collections.
            this.AddParameter("action", "CREATEALIAS");
            this.AddParameter("name", aliasName);
            this.AddParameter("collections", cores);
            // An XML response is requested so the header parser can read the result.
            this.AddParameter("wt", "xml");
        }
    }
}
