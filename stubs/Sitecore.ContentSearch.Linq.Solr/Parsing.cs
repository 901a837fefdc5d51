// Stand-in for Sitecore.ContentSearch.Linq.Solr (host): the field type resolver that ContentSearchServicesConfigurator registers by name.
namespace Sitecore.ContentSearch.Linq.Solr.Parsing
{
    // Only registered with the services; nothing resolves it.
    public interface ITokenizableSolrFieldTypeResolver
    {
    }

    public class DefaultTokenizableSolrFieldTypeResolver : ITokenizableSolrFieldTypeResolver
    {
    }
}
