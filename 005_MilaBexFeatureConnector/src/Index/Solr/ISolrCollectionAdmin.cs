using SolrNet;
using SolrNet.Commands.Parameters;
using Sitecore.ContentSearch.SolrNetExtension.Cloud;

namespace MilaBex.Feature.Connector.Index.Solr
{
	/// <summary>
	/// Solr collection administration commands
	/// </summary>
	public interface ISolrCollectionAdmin
	{
		/// <summary>
		/// Cluster state limited to the named collection.
		/// </summary>
		ClusterState ClusterStatus(string collectionName);
		/// <summary>
		/// Get the cluster state 
		/// </summary>
		/// <returns></returns>
		ClusterState ClusterStatus();
		/// <summary>
		/// Create an alias
		/// </summary>
		/// <param name="aliasName">alias name</param>
		/// <param name="collection">target collection name</param>
		/// <returns></returns>
		ResponseHeader CreateAlias(string aliasName,string collection);
	}
}
