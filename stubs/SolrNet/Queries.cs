// Stand-in for SolrNet's queries: query objects, their serializer, results and the /select executer.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SolrNet.Commands.Parameters;

namespace SolrNet
{
    public interface ISolrQuery
    {
    }

    /// <summary>A query in Solr's standard syntax, sent as it is.</summary>
    public class SolrQuery : ISolrQuery
    {
        public SolrQuery(string query) { Query = query; }
        public string Query { get; }
    }

    /// <summary>field:value, with the value's special characters escaped.</summary>
    public class SolrQueryByField : ISolrQuery
    {
        public SolrQueryByField(string fieldName, string fieldValue) { FieldName = fieldName; FieldValue = fieldValue; }
        public string FieldName { get; }
        public string FieldValue { get; }
    }

    public class SolrQueryResults<T> : List<T>
    {
        public int NumFound { get; set; }
        public double? MaxScore { get; set; }
        public ResponseHeader Header { get; set; }
    }

    public interface ISolrQuerySerializer
    {
        string Serialize(object query);
    }
}

namespace SolrNet.Impl
{
    public class DefaultQuerySerializer : ISolrQuerySerializer
    {
        public string Serialize(object query)
        {
            switch (query)
            {
                case null: return "*:*";
                case SolrQuery q: return q.Query;
                case SolrQueryByField f: return f.FieldName + ":" + Escape(f.FieldValue);
                default: throw new System.ArgumentException("Unsupported query type " + query.GetType(), nameof(query));
            }
        }

        public static string Escape(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if ("+-&|!(){}[]^\"~*?:\\/".IndexOf(c) >= 0 || char.IsWhiteSpace(c))
                    sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public interface ISolrQueryExecuter<T>
    {
        SolrQueryResults<T> Execute(ISolrQuery query, QueryOptions options);
    }

    public interface ISolrAbstractResponseParser<T>
    {
        void Parse(XDocument xml, SolrQueryResults<T> results);
    }

    /// <summary>Parses a select response: header, numFound and the documents (as Dictionary&lt;string, object&gt;).</summary>
    public class DefaultResponseParser<T> : ISolrAbstractResponseParser<T>
    {
        private readonly ISolrHeaderResponseParser headerParser = new HeaderResponseParser();

        public void Parse(XDocument xml, SolrQueryResults<T> results)
        {
            results.Header = headerParser.Parse(xml);
            XElement result = xml.Root?.Elements("result").FirstOrDefault(e => (string)e.Attribute("name") == "response");
            if (result == null)
                return;
            results.NumFound = (int?)result.Attribute("numFound") ?? 0;
            results.MaxScore = (double?)result.Attribute("maxScore");
            foreach (XElement doc in result.Elements("doc"))
                results.Add((T)(object)doc.Elements().ToDictionary(f => (string)f.Attribute("name"), SolrXml.Value));
        }
    }

    public interface ISolrFacetQuerySerializer
    {
    }

    /// <summary>Holder: no facet queries are serialized by the callers here.</summary>
    public class DefaultFacetQuerySerializer : ISolrFacetQuerySerializer
    {
    }

    public interface ISolrMoreLikeThisHandlerQueryResultsParser<T>
    {
    }

    /// <summary>Holder: the MoreLikeThis handler is not queried by the callers here.</summary>
    public class SolrMoreLikeThisHandlerQueryResultsParser<T> : ISolrMoreLikeThisHandlerQueryResultsParser<T>
    {
    }

    /// <summary>Runs queries on a core's request handler (/select by default) and parses the XML response.</summary>
    public class SolrQueryExecuter<T> : ISolrQueryExecuter<T>
    {
        public SolrQueryExecuter(ISolrAbstractResponseParser<T> resultParser, ISolrConnection connection, ISolrQuerySerializer querySerializer,
            ISolrFacetQuerySerializer facetQuerySerializer, ISolrMoreLikeThisHandlerQueryResultsParser<T> mlthResultParser)
        {
            ResultParser = resultParser;
            Connection = connection;
            QuerySerializer = querySerializer;
            FacetQuerySerializer = facetQuerySerializer;
            MlthResultParser = mlthResultParser;
        }

        protected ISolrAbstractResponseParser<T> ResultParser { get; }
        protected ISolrConnection Connection { get; }
        protected ISolrQuerySerializer QuerySerializer { get; }
        protected ISolrFacetQuerySerializer FacetQuerySerializer { get; }
        protected ISolrMoreLikeThisHandlerQueryResultsParser<T> MlthResultParser { get; }

        public string Handler { get; set; } = "/select";

        public virtual SolrQueryResults<T> Execute(ISolrQuery query, QueryOptions options)
        {
            return Run(Handler, GetAllParameters(query, options));
        }

        public virtual List<KeyValuePair<string, string>> GetAllParameters(ISolrQuery query, QueryOptions options)
        {
            var p = new List<KeyValuePair<string, string>> { Pair("q", QuerySerializer.Serialize(query)) };
            if (options != null)
            {
                if (options.Start != null) p.Add(Pair("start", options.Start.ToString()));
                // When Rows is null this stub sends no rows parameter, so Solr answers with its
                // own default of 10 documents; SolrNet's executer sends its DefaultRows value
                // instead.
                if (options.Rows != null) p.Add(Pair("rows", options.Rows.ToString()));
                if (options.Fields?.Count > 0) p.Add(Pair("fl", string.Join(",", options.Fields)));
                p.AddRange((options.FilterQueries ?? Enumerable.Empty<ISolrQuery>()).Select(fq => Pair("fq", QuerySerializer.Serialize(fq))));
                p.AddRange(options.ExtraParams ?? Enumerable.Empty<KeyValuePair<string, string>>());
            }
            p.RemoveAll(kv => kv.Key == "wt");
            p.Add(Pair("wt", "xml"));
            return p;
        }

        protected SolrQueryResults<T> Run(string handler, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var results = new SolrQueryResults<T>();
            ResultParser.Parse(XDocument.Parse(Connection.Get(handler, parameters)), results);
            return results;
        }

        protected static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);
    }
}
