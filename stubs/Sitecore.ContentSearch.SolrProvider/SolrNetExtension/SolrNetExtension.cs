// Stand-in for the host's SolrNet extensions (Sitecore.ContentSearch.SolrNetExtension*): extended connection, operations, executer, schema command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Sitecore.ContentSearch.SolrNetExtension.Commands;
using SolrNet;
using SolrNet.Commands.Parameters;
using SolrNet.Impl;
using SolrNet.Mapping;
using SolrNet.Mapping.Validation;
using SolrNet.Schema;

namespace Sitecore.ContentSearch.SolrNetExtension
{
    public interface ISolrConnectionEx : ISolrConnection
    {
        string ServerURL { get; set; }
    }

    public class SpellCheckHandlerQueryOptions : QueryOptions
    {
    }

    public class SuggestHandlerQueryOptions
    {
        public string Dictionary { get; set; }
        public int? Count { get; set; }
    }

    public class SolrSuggestQuery : ISolrQuery
    {
        public SolrSuggestQuery(string query) { Query = query; }
        public string Query { get; }
    }

    public class SolrSuggestHandlerQueryResults
    {
        public ResponseHeader Header { get; set; }

        /// <summary>Suggested terms per suggester dictionary, in Solr's order.</summary>
        public Dictionary<string, List<string>> Suggestions { get; } = new Dictionary<string, List<string>>();
    }

    public interface ISolrSuggestHandlerQueryResultsParser
    {
        SolrSuggestHandlerQueryResults Parse(XDocument xml);
    }

    /// <summary>Reads lst name="suggest" / dictionary / query / arr name="suggestions" / lst / str name="term".</summary>
    public class SolrSuggestHandlerQueryResultsParser : ISolrSuggestHandlerQueryResultsParser
    {
        public SolrSuggestHandlerQueryResults Parse(XDocument xml)
        {
            var results = new SolrSuggestHandlerQueryResults { Header = new HeaderResponseParser().Parse(xml) };
            foreach (XElement dictionary in SolrXml.Child(xml.Root, "suggest")?.Elements("lst") ?? Enumerable.Empty<XElement>())
                results.Suggestions[(string)dictionary.Attribute("name")] = dictionary.Elements("lst")
                    .SelectMany(q => SolrXml.Child(q, "suggestions")?.Elements("lst") ?? Enumerable.Empty<XElement>())
                    .Select(s => SolrXml.Child(s, "term")?.Value).Where(t => t != null).ToList();
            return results;
        }
    }

    public interface ISolrQueryExecuterEx<T> : ISolrQueryExecuter<T>
    {
        SolrQueryResults<T> Execute(ISolrQuery query, SpellCheckHandlerQueryOptions options);
        SolrSuggestHandlerQueryResults Execute(SolrSuggestQuery query, SuggestHandlerQueryOptions options);
    }

    /// <summary>The query executer with the spell-check and suggest request handlers.</summary>
    public class SolrQueryExecuterEx<T> : SolrQueryExecuter<T>, ISolrQueryExecuterEx<T>
    {
        private readonly ISolrSuggestHandlerQueryResultsParser suggestParser;

        public SolrQueryExecuterEx(ISolrAbstractResponseParser<T> resultParser, ISolrConnection connection, ISolrQuerySerializer querySerializer,
            ISolrFacetQuerySerializer facetQuerySerializer, ISolrMoreLikeThisHandlerQueryResultsParser<T> mlthResultParser,
            ISolrSuggestHandlerQueryResultsParser suggestParser, string spellCheckHandler)
            : base(resultParser, connection, querySerializer, facetQuerySerializer, mlthResultParser)
        {
            this.suggestParser = suggestParser;
            SpellCheckHandler = string.IsNullOrEmpty(spellCheckHandler) ? "/spell" : spellCheckHandler;
        }

        public string SpellCheckHandler { get; set; }

        public string SuggestHandler { get; set; } = "/suggest";

        public SolrQueryResults<T> Execute(ISolrQuery query, SpellCheckHandlerQueryOptions options)
        {
            List<KeyValuePair<string, string>> parameters = GetAllParameters(query, options);
            parameters.Add(Pair("spellcheck", "true"));
            return Run(SpellCheckHandler, parameters);
        }

        public SolrSuggestHandlerQueryResults Execute(SolrSuggestQuery query, SuggestHandlerQueryOptions options)
        {
            var parameters = new List<KeyValuePair<string, string>> { Pair("suggest", "true"), Pair("suggest.q", query.Query) };
            if (!string.IsNullOrEmpty(options?.Dictionary)) parameters.Add(Pair("suggest.dictionary", options.Dictionary));
            if (options?.Count != null) parameters.Add(Pair("suggest.count", options.Count.ToString()));
            parameters.Add(Pair("wt", "xml"));
            return suggestParser.Parse(XDocument.Parse(Connection.Get(SuggestHandler, parameters)));
        }
    }

    public interface ISolrBasicOperationsEx<T> : ISolrBasicOperations<T>
    {
        SolrSchema GetSchema(string collection);
        SolrQueryResults<T> SpellCheck(ISolrQuery query, SpellCheckHandlerQueryOptions options);
        SolrSuggestHandlerQueryResults Suggest(SolrSuggestQuery query, SuggestHandlerQueryOptions options);
        bool UpdateSchema(List<XElement> elements);
    }

    public interface ISolrOperationsEx<T> : ISolrOperations<T>
    {
        SolrSchema GetSchema(string collection);
        bool UpdateSchema(List<XElement> elements);
    }
}

namespace Sitecore.ContentSearch.SolrNetExtension.Impl
{
    /// <summary>Document-level operations on one core, carried out by the basic server.</summary>
    public class SolrServerEx<T> : ISolrOperationsEx<T>
    {
        private readonly ISolrBasicOperationsEx<T> basicServer;

        public SolrServerEx(ISolrBasicOperationsEx<T> basicServer, IReadOnlyMappingManager mappingManager, IMappingValidator mappingValidator)
        {
            this.basicServer = basicServer ?? throw new ArgumentNullException(nameof(basicServer));
            MappingManager = mappingManager;
            MappingValidator = mappingValidator;
        }

        public IReadOnlyMappingManager MappingManager { get; }
        public IMappingValidator MappingValidator { get; }

        public ResponseHeader Add(T doc) => AddRange(new[] { doc }, null);
        public ResponseHeader Add(T doc, AddParameters parameters) => AddRange(new[] { doc }, parameters);
        public ResponseHeader AddRange(IEnumerable<T> docs) => AddRange(docs, null);
        public ResponseHeader AddRange(IEnumerable<T> docs, AddParameters parameters) => basicServer.Add(docs, parameters);
        public ResponseHeader Delete(string id) => basicServer.Delete(new[] { id }, null);
        public ResponseHeader Delete(IEnumerable<string> ids) => basicServer.Delete(ids, null);
        public ResponseHeader Delete(ISolrQuery query) => basicServer.Delete(null, query);
        public ResponseHeader Commit() => basicServer.Commit();
        public ResponseHeader Optimize() => basicServer.Optimize();
        public SolrQueryResults<T> Query(ISolrQuery query) => basicServer.Query(query, new QueryOptions());
        public SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options) => basicServer.Query(query, options);
        public ResponseHeader Ping() => basicServer.Ping();
        public SolrSchema GetSchema() => basicServer.GetSchema();
        public SolrSchema GetSchema(string collection) => basicServer.GetSchema(collection);
        public bool UpdateSchema(List<XElement> elements) => basicServer.UpdateSchema(elements);
    }
}

namespace Sitecore.ContentSearch.SolrNetExtension.Commands
{
    /// <summary>
    /// Schema API commands POSTed as JSON to the core's /schema. Each element is one command named by its tag
    /// (add-field, delete-field, add-field-type...); its child elements become the command's members, repeated
    /// children (and analyzers' filters/charFilters) become arrays, "true"/"false" become booleans. Commands of one
    /// name are sent as one array, in order of first appearance.
    /// </summary>
    public class SchemaCommand : ISolrCommand
    {
        private static readonly HashSet<string> ArrayMembers = new HashSet<string> { "filters", "charFilters" };
        private readonly List<XElement> elements;

        public SchemaCommand(List<XElement> elements)
        {
            this.elements = elements ?? throw new ArgumentNullException(nameof(elements));
        }

        public string Execute(ISolrConnection connection)
        {
            using (var content = new MemoryStream(new UTF8Encoding(false).GetBytes(ToJson())))
                return connection.PostStream("/schema", "application/json", content, null);
        }

        public string ToJson()
        {
            var sb = new StringBuilder("{");
            WriteMembers(sb, elements);
            return sb.Append('}').ToString();
        }

        private static void WriteMembers(StringBuilder sb, IEnumerable<XElement> members)
        {
            bool first = true;
            foreach (IGrouping<string, XElement> group in members.GroupBy(e => e.Name.LocalName))
            {
                sb.Append(first ? "" : ",").Append(Quote(group.Key)).Append(':');
                first = false;
                if (group.Count() == 1 && !ArrayMembers.Contains(group.Key))
                    WriteValue(sb, group.First());
                else
                {
                    sb.Append('[');
                    int i = 0;
                    foreach (XElement e in group)
                    {
                        sb.Append(i++ == 0 ? "" : ",");
                        WriteValue(sb, e);
                    }
                    sb.Append(']');
                }
            }
        }

        private static void WriteValue(StringBuilder sb, XElement e)
        {
            if (e.HasElements)
            {
                sb.Append('{');
                WriteMembers(sb, e.Elements());
                sb.Append('}');
            }
            else if (e.Value == "true" || e.Value == "false")
                sb.Append(e.Value);
            else
                sb.Append(Quote(e.Value));
        }

        private static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
