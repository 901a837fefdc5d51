using System.Collections.Generic;
using System.Xml.Linq;
using HtmlAgilityPack;
using Sitecore.ContentSearch.SolrNetExtension;
using Sitecore.ContentSearch.SolrNetExtension.Commands;
using SolrNet;
using SolrNet.Commands.Parameters;
using SolrNet.Exceptions;
using SolrNet.Impl;
using SolrNet.Schema;

namespace MilaBex.Feature.Connector.Index.MilaBex
{
    /// <summary>
    /// Extension for milabex solr server
    /// </summary>
    /// <typeparam name="T">The type of documents contained by the index.</typeparam>
    /// <seealso cref="T:SolrNet.Impl.SolrBasicServer{T}" />
    /// <seealso cref="T:Sitecore.ContentSearch.SolrNetExtension.ISolrBasicOperationsEx{T}" />
    public class MilaBexSolrBasicServerEx<T> : SolrBasicServer<T>, ISolrBasicOperationsEx<T>
    {
        /// <summary>
        /// These are kept here because the schema, spell-check, suggest and schema-update methods
        /// below use them directly.
        /// </summary>
        private readonly ISolrConnection connection;
        private readonly ISolrQueryExecuterEx<T> queryExecuter;
        private readonly ISolrSchemaParser schemaParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilaBexSolrBasicServerEx{T}" /> class.
        /// </summary>
        /// <param name="connection">The low-level Solr connection.</param>
        /// <param name="queryExecuter">Interprets <see cref="T:SolrNet.ISolrQuery" />, executes it and returns the results.</param>
        /// <param name="documentSerializer">Serializes documents to add to Solr.</param>
        /// <param name="schemaParser">The schema parser.</param>
        /// <param name="headerParser">The header parser.</param>
        /// <param name="querySerializer">The query serializer.</param>
        /// <param name="dihStatusParser">The dih status parser.</param>
        /// <param name="extractResponseParser">The extract response parser.</param>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        public MilaBexSolrBasicServerEx(ISolrConnection connection, ISolrQueryExecuterEx<T> queryExecuter, ISolrDocumentSerializer<T> documentSerializer, ISolrSchemaParser schemaParser, ISolrHeaderResponseParser headerParser, ISolrQuerySerializer querySerializer, ISolrDIHStatusParser dihStatusParser, ISolrExtractResponseParser extractResponseParser) : base(connection, queryExecuter, documentSerializer, schemaParser, headerParser, querySerializer, dihStatusParser, extractResponseParser)
        {
            this.connection = connection;
            this.queryExecuter = queryExecuter;
            this.schemaParser = schemaParser;
        }

        /// <summary>
        /// Gets the managed schema.
        /// </summary>
        /// <returns>The managed schema.</returns>
        public SolrSchema GetManagedSchema()
        {
            // The schema is requested as XML because the parser reads an XDocument. A reply that
            // is not XML throws from XDocument.Parse.
            var xml = connection.Get("/schema", new[] { new KeyValuePair<string, string>("wt", "xml") });
            return schemaParser.Parse(XDocument.Parse(xml));
        }

        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <param name="collection">The fully qualified collection name fore retriving the schema</param>
        /// <returns>Teh schema</returns>
        public SolrSchema GetSchema(string collection)
        {
            var xml = connection.Get("/schema", new[] { new KeyValuePair<string, string>("wt", "xml") });
            return schemaParser.Parse(XDocument.Parse(xml));
        }

        /// <summary>
        /// Requests spelll checking through query
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="options">Hanlder options</param>
        /// <returns>Returns SolrQueryResults</returns>
        public SolrQueryResults<T> SpellCheck(ISolrQuery query, SpellCheckHandlerQueryOptions options)
        {
            // The extended executer runs the query with the spell-check handler options.
            return this.queryExecuter.Execute(query, options);
        }

        /// <summary>
        /// Requests suggestions through query
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="options">Handler options</param>
        /// <returns>Returns the suggest results</returns>
        public SolrSuggestHandlerQueryResults Suggest(SolrSuggestQuery query, SuggestHandlerQueryOptions options)
        {
            return this.queryExecuter.Execute(query, options);
        }

        /// <summary>
        /// Updates the schema.
        /// </summary>
        /// <param name="elements">The schema commands to send.</param>
        /// <returns>True if the call was successful.</returns>
        public virtual bool UpdateSchema(List<XElement> elements)
        {
            // An empty list returns true without contacting Solr.
            if (elements.Count == 0)
                return true;

            // All elements go out in one request. Failures surface as exceptions from Execute, so
            // reaching the return means the call completed.
            new SchemaCommand(elements).Execute(this.connection);
            return true;
        }
    }
}
