// Stand-in for SolrNet's servers: document serializer, basic server (update/query/schema), core admin, mapping holders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SolrNet.Commands;
using SolrNet.Commands.Cores;
using SolrNet.Commands.Parameters;
using SolrNet.Impl;
using SolrNet.Schema;

namespace SolrNet
{
    public interface ISolrDocumentSerializer<T>
    {
        XElement Serialize(T doc);
    }

    public interface ISolrBasicReadOnlyOperations<T>
    {
        SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options);
        ResponseHeader Ping();
        SolrSchema GetSchema();
    }

    public interface ISolrBasicOperations<T> : ISolrBasicReadOnlyOperations<T>
    {
        ResponseHeader Add(IEnumerable<T> docs, AddParameters parameters);
        ResponseHeader Delete(IEnumerable<string> ids, ISolrQuery query);
        ResponseHeader Commit();
        ResponseHeader Optimize();
        string Send(ISolrCommand cmd);
        ResponseHeader SendAndParseHeader(ISolrCommand cmd);
    }

    public interface ISolrOperations<T>
    {
        ResponseHeader Add(T doc);
        ResponseHeader Add(T doc, AddParameters parameters);
        ResponseHeader AddRange(IEnumerable<T> docs);
        ResponseHeader AddRange(IEnumerable<T> docs, AddParameters parameters);
        ResponseHeader Delete(string id);
        ResponseHeader Delete(IEnumerable<string> ids);
        ResponseHeader Delete(ISolrQuery query);
        ResponseHeader Commit();
        ResponseHeader Optimize();
        SolrQueryResults<T> Query(ISolrQuery query);
        SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options);
        ResponseHeader Ping();
        SolrSchema GetSchema();
    }

    public interface ISolrCoreAdmin
    {
        /// <summary>The status of the named core, or of every core when the name is null.</summary>
        List<CoreResult> Status(string coreName);
    }
}

namespace SolrNet.Impl
{
    /// <summary>
    /// Writes a document given as key/value pairs (Dictionary&lt;string, object&gt;) as &lt;doc&gt;&lt;field name=".."&gt;v&lt;/field&gt;&lt;/doc&gt;:
    /// null values are left out, collections become repeated fields, dates ISO-8601 UTC, booleans lower case.
    /// </summary>
    public class SolrDocumentSerializer<T> : ISolrDocumentSerializer<T>
    {
        public XElement Serialize(T doc)
        {
            // This stub accepts only key/value documents and throws ArgumentException for anything
            // else; SolrNet's serializer also writes the properties of mapped classes.
            var pairs = doc as IEnumerable<KeyValuePair<string, object>>
                ?? throw new ArgumentException("Documents must be key/value pairs, not " + doc?.GetType(), nameof(doc));
            var element = new XElement("doc");
            foreach (KeyValuePair<string, object> pair in pairs)
            {
                IEnumerable values = pair.Value is string || !(pair.Value is IEnumerable e) ? new[] { pair.Value } : e;
                foreach (object value in values)
                    if (value != null)
                        element.Add(new XElement("field", new XAttribute("name", pair.Key), Format(value)));
            }
            return element;
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case DateTime d: return (d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                case DateTimeOffset o: return o.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }

    /// <summary>Sends updates, queries and schema requests for one core through its connection.</summary>
    public class SolrBasicServer<T> : ISolrBasicOperations<T>
    {
        private readonly ISolrConnection connection;
        private readonly ISolrQueryExecuter<T> queryExecuter;
        private readonly ISolrDocumentSerializer<T> documentSerializer;
        private readonly ISolrSchemaParser schemaParser;
        private readonly ISolrHeaderResponseParser headerParser;
        private readonly ISolrQuerySerializer querySerializer;
        private readonly ISolrDIHStatusParser dihStatusParser;
        private readonly ISolrExtractResponseParser extractResponseParser;

        public SolrBasicServer(ISolrConnection connection, ISolrQueryExecuter<T> queryExecuter, ISolrDocumentSerializer<T> documentSerializer,
            ISolrSchemaParser schemaParser, ISolrHeaderResponseParser headerParser, ISolrQuerySerializer querySerializer,
            ISolrDIHStatusParser dihStatusParser, ISolrExtractResponseParser extractResponseParser)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.queryExecuter = queryExecuter;
            this.documentSerializer = documentSerializer;
            this.schemaParser = schemaParser;
            this.headerParser = headerParser;
            this.querySerializer = querySerializer;
            this.dihStatusParser = dihStatusParser;
            this.extractResponseParser = extractResponseParser;
        }

        public ResponseHeader Add(IEnumerable<T> docs, AddParameters parameters) =>
            SendAndParseHeader(new AddCommand<T>(docs, documentSerializer, parameters));

        public ResponseHeader Delete(IEnumerable<string> ids, ISolrQuery query) =>
            SendAndParseHeader(new DeleteCommand(ids, query == null ? null : querySerializer.Serialize(query)));

        public ResponseHeader Commit() => SendAndParseHeader(new CommitCommand());

        public ResponseHeader Optimize() => SendAndParseHeader(new OptimizeCommand());

        public SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options) => queryExecuter.Execute(query, options);

        public ResponseHeader Ping() =>
            headerParser.Parse(XDocument.Parse(connection.Get("/admin/ping", new[] { new KeyValuePair<string, string>("wt", "xml") })));

        /// <summary>
        /// This stub takes the schema from the Schema API at /schema with no file name; SolrNet's
        /// GetSchema takes a schema file name and fetches that file through /admin/file.
        /// </summary>
        public SolrSchema GetSchema() =>
            schemaParser.Parse(XDocument.Parse(connection.Get("/schema", new[] { new KeyValuePair<string, string>("wt", "xml") })));

        public string Send(ISolrCommand cmd) => cmd.Execute(connection);

        public ResponseHeader SendAndParseHeader(ISolrCommand cmd) => headerParser.Parse(XDocument.Parse(Send(cmd)));
    }

    /// <summary>Core admin (/admin/cores) on a connection to the Solr root.</summary>
    public class SolrCoreAdmin : ISolrCoreAdmin
    {
        private readonly ISolrConnection connection;
        private readonly ISolrHeaderResponseParser headerParser;
        private readonly ISolrStatusResponseParser resultParser;

        public SolrCoreAdmin(ISolrConnection connection, ISolrHeaderResponseParser headerParser, ISolrStatusResponseParser resultParser)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.headerParser = headerParser;
            this.resultParser = resultParser;
        }

        public List<CoreResult> Status(string coreName) => resultParser.Parse(XDocument.Parse(Send(new StatusCommand(coreName))));

        public string Send(ISolrCommand cmd) => cmd.Execute(connection);

        public ResponseHeader SendAndParseHeader(ISolrCommand cmd) => headerParser.Parse(XDocument.Parse(Send(cmd)));
    }
}

namespace SolrNet.Mapping
{
    public interface IReadOnlyMappingManager
    {
    }

    /// <summary>Holder: documents are dictionaries here, so there are no class mappings to keep.</summary>
    public class MappingManager : IReadOnlyMappingManager
    {
    }
}

namespace SolrNet.Mapping.Validation
{
    public interface IMappingValidator
    {
    }

    /// <summary>Holder: dictionary documents need no mapping validation.</summary>
    public class MappingValidator : IMappingValidator
    {
    }
}
