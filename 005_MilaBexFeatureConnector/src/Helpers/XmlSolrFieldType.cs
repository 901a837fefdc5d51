using SolrNet.Schema;
using System.Xml.Linq;

namespace MilaBex.Feature.Connector.Helpers
{
    /// <inheritdoc />
    public class XmlSolrFieldType : SolrFieldType, IXmlSolrSchemaElement
    {
        /// <summary>Initializes a new instance of the <see cref="T:MilaBex.Feature.Connector.Helpers.XmlSolrFieldType" /> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="xml">The XML.</param>
        public XmlSolrFieldType(string name, string type, XElement xml) : base(name, type)
        {
            // The XML is stored as given, which may be null, so readers of Xml should allow for a
            // missing definition.
            Xml = xml;
        }

        public XElement Xml { get; }
    }
}
