// Stand-in for SolrNet's schema model and its parser of the Schema API's XML response (GET /schema?wt=xml).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SolrNet.Impl;
using SolrNet.Schema;

namespace SolrNet.Schema
{
    public class SolrSchema
    {
        public string Name { get; set; }
        public string UniqueKey { get; set; }
        public List<SolrFieldType> SolrFieldTypes { get; } = new List<SolrFieldType>();
        public List<SolrField> SolrFields { get; } = new List<SolrField>();
        public List<SolrDynamicField> SolrDynamicFields { get; } = new List<SolrDynamicField>();
        public List<SolrCopyField> SolrCopyFields { get; } = new List<SolrCopyField>();

        public SolrField FindSolrFieldByName(string name) => SolrFields.FirstOrDefault(f => f.Name == name);
        public SolrFieldType FindSolrFieldTypeByName(string name) => SolrFieldTypes.FirstOrDefault(t => t.Name == name);
    }

    public class SolrFieldType
    {
        /// <param name="name">The type's name, e.g. "string".</param>
        /// <param name="type">Its class, e.g. "solr.StrField".</param>
        public SolrFieldType(string name, string type) { Name = name; Type = type; }
        public string Name { get; }
        public string Type { get; }
    }

    public class SolrField
    {
        public SolrField(string name, SolrFieldType type) { Name = name; Type = type; }
        public string Name { get; }
        public SolrFieldType Type { get; }
        public bool IsRequired { get; set; }
        public bool IsMultiValued { get; set; }
        public bool IsStored { get; set; } = true;
        public bool IsIndexed { get; set; } = true;
    }

    public class SolrDynamicField
    {
        public SolrDynamicField(string name) { Name = name; }
        public string Name { get; }
    }

    public class SolrCopyField
    {
        public SolrCopyField(string source, string destination) { Source = source; Destination = destination; }
        public string Source { get; }
        public string Destination { get; }
    }
}

namespace SolrNet.Impl
{
    public interface ISolrSchemaParser
    {
        SolrSchema Parse(XDocument solrSchemaXml);
    }

    /// <summary>Reads lst name="schema" of the Schema API response: name, uniqueKey, fieldTypes, fields, dynamicFields, copyFields.</summary>
    public class SolrSchemaParser : ISolrSchemaParser
    {
        /// <summary>
        /// This stub reads the Schema API's named-list layout; SolrNet's own parser reads the
        /// schema.xml file itself.
        /// </summary>
        public SolrSchema Parse(XDocument solrSchemaXml)
        {
            XElement schema = SolrXml.Child(solrSchemaXml.Root, "schema")
                ?? throw new SolrNet.Exceptions.SolrNetException("The response holds no schema: " + solrSchemaXml.Root?.Name);
            var result = new SolrSchema
            {
                Name = SolrXml.Child(schema, "name")?.Value,
                UniqueKey = SolrXml.Child(schema, "uniqueKey")?.Value
            };
            foreach (XElement t in Entries(schema, "fieldTypes"))
                result.SolrFieldTypes.Add(new SolrFieldType(Str(t, "name"), Str(t, "class")));
            foreach (XElement f in Entries(schema, "fields"))
            {
                string typeName = Str(f, "type");
                result.SolrFields.Add(new SolrField(Str(f, "name"), result.FindSolrFieldTypeByName(typeName) ?? new SolrFieldType(typeName, null))
                {
                    IsRequired = SolrXml.Bool(f, "required"),
                    IsMultiValued = SolrXml.Bool(f, "multiValued"),
                    IsStored = SolrXml.Bool(f, "stored", true),
                    IsIndexed = SolrXml.Bool(f, "indexed", true)
                });
            }
            foreach (XElement d in Entries(schema, "dynamicFields"))
                result.SolrDynamicFields.Add(new SolrDynamicField(Str(d, "name")));
            foreach (XElement c in Entries(schema, "copyFields"))
                result.SolrCopyFields.Add(new SolrCopyField(Str(c, "source"), Str(c, "dest")));
            return result;
        }

        private static IEnumerable<XElement> Entries(XElement schema, string name) =>
            SolrXml.Child(schema, name)?.Elements("lst") ?? Enumerable.Empty<XElement>();

        private static string Str(XElement entry, string name) => SolrXml.Child(entry, name)?.Value;
    }
}
