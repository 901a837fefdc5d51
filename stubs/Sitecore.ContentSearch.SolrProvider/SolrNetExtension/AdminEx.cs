// Stand-in for the host's Solr admin extensions: the extended core admin contract and the Collections API command base.
using SolrNet;
using SolrNet.Commands;

namespace Sitecore.ContentSearch.SolrProvider.SolrNetIntegration
{
    public interface ISolrCoreAdminEx : ISolrCoreAdmin
    {
        ResponseHeader SendAndParseHeader(ISolrCommand cmd);
        string Send(ISolrCommand cmd);
    }
}

namespace Sitecore.ContentSearch.SolrProvider.Commands
{
    /// <summary>A Collections API request (GET /admin/collections on the Solr root) with the parameters the subclass adds.</summary>
    public class CollectionCommand : AdminCommand
    {
        public CollectionCommand() : base("/admin/collections")
        {
        }
    }
}
