using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data;

namespace MilaBex.Feature.Connector.Config
{
    /// <summary>
    /// A rendering named in the module's configuration
    /// </summary>
    public class IndexedRendering
    {
        public ID Id { get; set; }
    }

    /// <summary>
    /// Reads the renderings whose data sources are left out of the rendered content, from the module's config include:
    /// &lt;milabex&gt;&lt;indexedRenderings&gt;&lt;rendering id="{...}" /&gt;&lt;/indexedRenderings&gt;&lt;/milabex&gt;
    /// </summary>
    public static class IndexedRenderings
    {
        public static IEnumerable<IndexedRendering> IndexableRenderings()
        {
            // No node, or an id that is not an ID, gives no rendering.
            XmlNodeList nodes = Factory.GetConfigNode("milabex/indexedRenderings")?.SelectNodes("rendering[@id]");
            if (nodes == null)
                return Enumerable.Empty<IndexedRendering>();

            return nodes.Cast<XmlNode>()
                .Select(node => node.Attributes["id"].Value)
                .Where(ID.IsID)
                .Select(id => new IndexedRendering { Id = new ID(id) })
                .ToList();
        }
    }
}
