namespace MilaBex.Feature.Connector.Index.Solr
{
    using Sitecore.ContentSearch.SolrProvider.Commands;
    using System;

    /// <summary>
    /// Provides information about alias created
    /// </summary>
    public class ClusterStatusCommand : CollectionCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterStatusCommand"/> class.
        /// </summary>
        public ClusterStatusCommand() :
            base()
        {
            // This is sent through the Collections API, so it reports cluster-wide state,
            // including aliases, rather than the state of one core.
            this.AddParameter("action", "clusterstatus");
        }
    }
}
