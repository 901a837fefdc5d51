using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sitecore.Diagnostics;
using SolrNet.Schema;

namespace MilaBex.Feature.Connector.Processors
{
    /// <summary>
    /// Builds the Schema API commands for a MilaBex core from its live schema. The first child element of every command
    /// is the field's name, which is what MilaBexPopulateFields compares.
    /// </summary>
    public class MilaBexSchemaPopulateHelper
    {
        /// <summary>The system fields the connector writes into every document.</summary>
        private static readonly string[] SystemFields = { "id", "_uniqueid", "_group", "_indexname", "_database", "_language", "_template", "_fullpath", "_name" };

        /// <summary>Solr's own fields, never removed.</summary>
        private static readonly string[] SolrOwnFields = { "_version_", "_root_", "_nest_path_", "_text_" };

        private readonly SolrSchema schema;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexSchemaPopulateHelper"/> class.
        /// </summary>
        /// <param name="schema">The live schema of the core.</param>
        public MilaBexSchemaPopulateHelper(SolrSchema schema)
        {
            Assert.ArgumentNotNull(schema, nameof(schema));
            this.schema = schema;
        }

        /// <summary>
        /// The commands that define what the index's documents need: the field types "string" and "text_general" and the
        /// dynamic fields "*_t" (item fields, text computed fields, rebuildtimestamp_t) and "*_s" (string computed fields)
        /// when the live schema lacks them, and every system field. A system field that is Solr's own (such as the unique key) is left out when it exists.
        /// </summary>
        public virtual IEnumerable<XElement> GetAddFields()
        {
            var commands = new List<XElement>();
            if (this.schema.FindSolrFieldTypeByName("string") == null)
                commands.Add(Command("add-field-type", "string", new XElement("class", "solr.StrField"), new XElement("sortMissingLast", "true")));
            if (this.schema.FindSolrFieldTypeByName("text_general") == null)
                commands.Add(Command("add-field-type", "text_general", new XElement("class", "solr.TextField"), new XElement("positionIncrementGap", "100"),
                    new XElement("analyzer",
                        new XElement("tokenizer", new XElement("class", "solr.StandardTokenizerFactory")),
                        new XElement("filters", new XElement("class", "solr.LowerCaseFilterFactory")))));
            if (!this.schema.SolrDynamicFields.Any(f => f.Name == "*_t"))
                commands.Add(Command("add-dynamic-field", "*_t", new XElement("type", "text_general"), new XElement("indexed", "true"), new XElement("stored", "true")));
            if (!this.schema.SolrDynamicFields.Any(f => f.Name == "*_s"))
                commands.Add(Command("add-dynamic-field", "*_s", new XElement("type", "string"), new XElement("indexed", "true"), new XElement("stored", "true")));

            foreach (string field in SystemFields.Where(f => !(this.IsSolrOwn(f) && this.schema.FindSolrFieldByName(f) != null)))
                commands.Add(Command("add-field", field, new XElement("type", "string"), new XElement("indexed", "true"), new XElement("stored", "true")));

            return commands;
        }

        /// <summary>
        /// The commands that delete the fields the live schema holds, except Solr's own.
        /// </summary>
        public virtual IEnumerable<XElement> GetRemoveFields()
        {
            return this.schema.SolrFields
                .Where(f => !this.IsSolrOwn(f.Name))
                .Select(f => Command("delete-field", f.Name))
                .ToList();
        }

        /// <summary>
        /// The remove commands followed by the add commands.
        /// </summary>
        public virtual IEnumerable<XElement> GetAllFields()
        {
            return this.GetRemoveFields().Concat(this.GetAddFields()).ToList();
        }

        private bool IsSolrOwn(string fieldName)
        {
            return SolrOwnFields.Contains(fieldName) || fieldName == this.schema.UniqueKey;
        }

        private static XElement Command(string command, string name, params XElement[] settings)
        {
            return new XElement(command, new XElement("name", name), settings);
        }
    }
}
