using System.Xml.Linq;

namespace MilaBex.Feature.Connector.Helpers
{
    /// <summary>
    /// Gives the fluent builder for the solr schema access to the xml for this schema element
    /// </summary>
    public interface IXmlSolrSchemaElement
    {
        /// <summary>
        /// Exposes the raw XML definition of a schema element so the schema builder can emit it.
        /// </summary>
        XElement Xml { get; }
    }
}
