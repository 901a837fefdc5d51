using SolrNet;
using SolrNet.Commands.Parameters;
using Sitecore.ContentSearch.SolrNetExtension.Cloud;

namespace MilaBex.Feature.Connector.Index.Solr
{
	/// <summary>
	/// The interface for Solr connectivity health check.
	/// </summary>
	public interface ISolrHealthChecker
	{
		/// <summary>
		/// The flag selects the cloud check instead of the single-server check.
		/// </summary>
		bool IsSolrLive(bool useSolrCloud);
	}
}
