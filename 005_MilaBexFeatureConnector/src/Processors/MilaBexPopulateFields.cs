using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sitecore.ContentSearch.SolrNetExtension;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema;
using Sitecore.ContentSearch.SolrProvider.SolrConnectors;
using Sitecore.Diagnostics;
using SolrNet.Schema;
using MilaBex.Feature.Connector.Helpers;

namespace MilaBex.Feature.Connector.Processors
{
    /// <summary>
    /// Impelementation fo the default Sitecore Populate Fields processor so that MilaBex can be populated
    /// </summary>
    /// <seealso cref="T:Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema.PopulateManagedSchemaProcessor" />
    public partial class MilaBexPopulateFields : PopulateManagedSchemaProcessor
    {
        /// <summary>The solr operations factory</summary>
        private ISolrOperationsFactory solrOperationsFactory;

        /// <summary>Gets or sets the size of the commands batch.</summary>
        /// <value>The size of the commands batch.</value>
        private int CommandsBatchSize { get; set; } = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexPopulateFields"/> class.
        /// </summary>
        public MilaBexPopulateFields()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexPopulateFields"/> class.
        /// </summary>
        /// <param name="solrOperationsFactory">The solr operations factory.</param>
        [Obsolete]
        public MilaBexPopulateFields(ISolrOperationsFactory solrOperationsFactory)
        {
            // Only this constructor sets the factory this way. Process replaces it with the
            // connector's factory on every run.
            this.solrOperationsFactory = solrOperationsFactory;
        }

        /// <summary>
        /// Processes the specified arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <exception cref="System.InvalidOperationException">Index contains no Solr's core.</exception>
        public override void Process(PopulateManagedSchemaArgs args)
        {
            Assert.ArgumentNotNull(args, "args");
            Assert.IsNotNull(args.Index, "Index");
            Assert.IsNotNull(args.Cores, "Cores");

            // An index with no cores is a configuration error. A warning is logged and the run
            // stops instead of silently doing nothing.
            if (!args.Cores.Any())
            {
                Log.Warn($"Cores list is empty! Cannot populate the schema [index=\"{args.Index.Name}\"]", this);
                throw new InvalidOperationException("Index contains no Solr's core.");
            }

            // This overwrites any factory passed to the constructor, so each run uses the
            // operations of the index's own connector.
            solrOperationsFactory = this.GetSolrConnector(args).OperationsFactory;

            // Cores are handled one after another. An exception from one core stops the cores
            // after it.
            foreach (string core in args.Cores)
            {
                this.PopulateCore(core);
            }
        }

        /// <summary>
        /// Populate MilaBex schema
        /// </summary>
        /// <param name="coreName">The core name</param>
        /// <exception cref="System.ArgumentException">Value cannot be null or empty. - coreName</exception>
        /// <exception cref="System.InvalidOperationException">Cannot create Solr's Operations. Check index configuration.</exception>
        protected virtual void PopulateCore(string coreName)
        {
            Assert.ArgumentNotNullOrEmpty(coreName, "coreName");
            // The factory caches operations per core name, so later runs reuse the connection
            // built for that core.
            ISolrOperationsEx<Dictionary<string, object>> operations = solrOperationsFactory.GetSolrOperations(coreName);
            Assert.IsNotNull(operations, "operations");
            this.PopulateCore(coreName, operations);
        }

        /// <summary>
        /// Populate MilaBex core
        /// </summary>
        /// <param name="coreName">The core name</param>
        /// <param name="operations">The solr operations</param>
        /// <exception cref="System.ArgumentException">Value cannot be null or empty. - coreName</exception>
        protected virtual void PopulateCore(string coreName, ISolrOperationsEx<Dictionary<string, object>> operations)
        {
            Assert.ArgumentNotNullOrEmpty(coreName, "coreName");
            Assert.ArgumentNotNull(operations, "operations");

            // The live schema is read first, because the helper compares against it to decide
            // which fields exist.
            SolrSchema schema = operations.GetSchema(coreName);
            Assert.IsNotNull(schema, "schema");
            MilaBexSchemaPopulateHelper helper = this.GetHelper(schema);
            Assert.IsNotNull(helper, "helper");

            // The list is built once so the batching below can count it and page through it
            // without repeating the comparison.
            List<XElement> fieldsToUpdate = this.GetFieldsToUpdateMilaBexSchema(operations, helper).ToList();
            this.SendBatchedCommands(operations, fieldsToUpdate, this.CommandsBatchSize);
        }

        /// <summary>
        /// Sends the commands
        /// </summary>
        /// <param name="operations">The operations.</param>
        /// <param name="commands">The commands.</param>
        protected virtual void SendCommands(ISolrOperationsEx<Dictionary<string, object>> operations, List<XElement> commands)
        {
            Assert.ArgumentNotNull(operations, "operations");
            Assert.ArgumentNotNull(commands, "commands");

            if (!commands.Any())
                Log.Warn("The list of fields to be populated is empty! Populate job will terminate.", this);
            else
                operations.UpdateSchema(commands);
        }

        /// <summary>
        /// Gets the populate commands.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <returns>The populate commands.</returns>
        protected virtual List<XElement> GetPopulateCommands(SolrSchema schema)
        {
            Assert.ArgumentNotNull(schema, "schema");

            // This returns every field the helper provides, not only the differences that
            // PopulateCore sends.
            return this.GetHelper(schema).GetAllFields().ToList();
        }

        /// <summary>
        /// Gets the helper.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <returns>The schema populate helper.</returns>
        protected virtual MilaBexSchemaPopulateHelper GetHelper(SolrSchema schema)
        {
            Assert.ArgumentNotNull(schema, "schema");

            return new MilaBexSchemaPopulateHelper(schema);
        }

        /// <summary>
        /// Gets the solr connector
        /// </summary>
        /// <param name="args">The args</param>
        /// <returns>The Solr connector</returns>
        protected virtual ISolrConnector GetSolrConnector(PopulateManagedSchemaArgs args)
        {
            // Only a SolrSearchIndex carries a connector. Any other index type gives null.
            var solrSearchIndex = args.Index as SolrSearchIndex;

            return solrSearchIndex == null ? null : this.GetSolrConnector(solrSearchIndex);
        }

        /// <summary>
        /// Gets the correct solr add and delete fields which need to be populated in a milabex solr instance
        /// </summary>
        /// <param name="operations">The solr operations factory</param>
        /// <param name="schemaPopulateHelper">The schema populate helper</param>
        /// <returns>The list of XML elements, each one is an element which needs to be added or deleted</returns>
        private IEnumerable<XElement> GetFieldsToUpdateMilaBexSchema(ISolrOperationsEx<Dictionary<string, object>> operations, MilaBexSchemaPopulateHelper schemaPopulateHelper)
        {
            //get all fields which are supposed to be deleted from the solr schema
            List<XElement> removeFields = schemaPopulateHelper.GetRemoveFields().ToList();

            //get all fields from the current sitecore defined solr schema
            List<XElement> schemaFields = schemaPopulateHelper.GetAddFields().ToList();

            //get all fields which are in the Solr schema, but NOT defined in the Sitecore schema
            List<XElement> fieldsToRemove = new List<XElement>();
            foreach (XElement solrFieldToBeRemoved in removeFields)
            {
                // Fields are matched by the text of their first child element. A remove candidate
                // with no matching add field is deleted from Solr. A field whose first child is
                // not an element matches only another such field, because both sides become null.
                if (solrFieldToBeRemoved != null && !schemaFields.Exists(x => (x?.FirstNode as XElement)?.Value == (solrFieldToBeRemoved?.FirstNode as XElement)?.Value))
                {
                    fieldsToRemove.Add(solrFieldToBeRemoved);
                }
            }

            //get all fields which are defined in the Sitecore schema, but NOT in the Solr schema
            List<XElement> fieldsToAdd = new List<XElement>();

            foreach (XElement solrFieldToAdd in schemaFields)
            {
                // The same matching runs in the other direction: only add fields with no
                // counterpart among the remove candidates are sent. A field found on both sides by
                // name is left as it is, even if its other settings differ.
                if (solrFieldToAdd != null && !removeFields.Exists(x => (x?.FirstNode as XElement)?.Value == (solrFieldToAdd?.FirstNode as XElement)?.Value))
                {
                    fieldsToAdd.Add(solrFieldToAdd);
                }
            }

            // Union drops duplicates by reference only and keeps order, so all removals go out
            // before the additions. Example: remove candidates a, b and add fields b, c give
            // "delete a" and then "add c".
            return fieldsToRemove.Union(fieldsToAdd);
        }

        /// <summary>
        /// Sends the commands in batches.
        /// </summary>
        /// <param name="operations">The operations.</param>
        /// <param name="commands">The commands.</param>
        /// <param name="batchSize">Size of the batch.</param>
        private void SendBatchedCommands(ISolrOperationsEx<Dictionary<string, object>> operations, List<XElement> commands, int batchSize)
        {
            //round up
            int batchTotal = (int)Math.Ceiling((double)commands.Count / batchSize);

            // Example: 25 commands with a batch size of 10 give Ceiling(2.5) = 3 batches of 10, 10
            // and 5. An empty list gives zero batches, so no request is made.
            for (int i = 0; i < batchTotal; i++)
            {
                var batch = commands.Skip(i * batchSize).Take(batchSize);

                // Each batch is its own schema request. If one fails, the batches already sent
                // stay applied.
                this.SendCommands(operations, batch.ToList());
            }
        }
    }
}
