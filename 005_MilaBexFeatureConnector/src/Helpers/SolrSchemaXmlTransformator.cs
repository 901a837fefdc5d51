/*
 * Rebuilds a Solr schema XML tree as a new "schema" element in which each source element becomes
 * an element named after its "name" attribute. ProcessSolrSchema recurses through child elements
 * and hands "arr" elements that have children to AppendArrayElement. Text is copied only for leaf
 * elements: for example, <str name="class">solr.TextField</str> becomes
 * <class>solr.TextField</class>. Source tags and other attributes are not carried over.
 */
using Sitecore.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MilaBex.Feature.Connector.Helpers
{
    /// <summary>
    /// Transforms the "schema.xml" from the full format to the "Schema API" format that is supported by MilaBex.
    /// </summary>
    public class SolrSchemaXmlTransformator
    {
        public XElement Transform(XElement solrSchemaElement)
        {
            Assert.ArgumentNotNull(solrSchemaElement, nameof(solrSchemaElement));

            XElement schemaElement = new XElement("schema");
            // Only the children of the root are processed; the root's own name attribute is not
            // used.
            ProcessSolrSchema(schemaElement, solrSchemaElement.Elements());
            return schemaElement;
        }

        private void ProcessSolrSchema(XElement fieldType, IEnumerable<XElement> solrSchemaFieldTypeElements)
        {
            foreach (var solrSchemaFieldTypeElement in solrSchemaFieldTypeElements)
            {
                var element = CreateElement(solrSchemaFieldTypeElement);
                if (element == null)
                {
                    break;
                }

                if (solrSchemaFieldTypeElement.HasElements)
                {
                    if (solrSchemaFieldTypeElement.Name.LocalName.Equals("arr", StringComparison.OrdinalIgnoreCase))
                    {
                        AppendArrayElement(solrSchemaFieldTypeElement, fieldType);
                        break;
                    }

                    // The child is filled recursively before being attached to its parent.
                    ProcessSolrSchema(element, solrSchemaFieldTypeElement.Elements());
                    fieldType.Add(element);
                }
                else
                {
                    fieldType.Add(element);

                    if (!string.IsNullOrEmpty(solrSchemaFieldTypeElement.Value) && !solrSchemaFieldTypeElement.HasElements)
                        element.Value = solrSchemaFieldTypeElement.Value;
                }
            }
        }
        private void AppendArrayElement(XElement solrSchemaFieldTypeElement, XElement fieldType)
        {
            foreach (var child in solrSchemaFieldTypeElement.Elements())
            {
                var element = CreateElement(solrSchemaFieldTypeElement);
                if (element == null)
                {
                    break;
                }

                // Each array child contributes its own children to a new element appended to
                // fieldType, so an array with three items yields three sibling elements.
                ProcessSolrSchema(element, child.Elements());
                fieldType.Add(element);
            }
        }
        /// <summary>
        /// Returns null when the node has no "name" attribute.
        /// </summary>
        private XElement CreateElement(XElement node)
        {
            var name = node.Attribute("name")?.Value;
            return name != null ? new XElement(name) : null;
        }
    }
}
