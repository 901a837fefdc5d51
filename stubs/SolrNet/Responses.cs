// Stand-in for SolrNet's response parsing: Solr's XML response format (responseHeader, core STATUS, typed values).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SolrNet
{
    public class ResponseHeader
    {
        public int Status { get; set; }
        public int QTime { get; set; }
        public IDictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
    }

    public class CoreResult
    {
        public string Name { get; set; }
        public string InstanceDir { get; set; }
        public string DataDir { get; set; }
        public DateTime? StartTime { get; set; }
        public long Uptime { get; set; }
        public CoreIndexResult Index { get; set; } = new CoreIndexResult();
    }

    public class CoreIndexResult
    {
        public long DocumentCount { get; set; }
        public long MaxDocument { get; set; }
        public long SegmentCount { get; set; }
        public long Version { get; set; }
        public bool Current { get; set; }
        public bool HasDeletions { get; set; }
        public DateTime? LastModified { get; set; }
        public long SizeInBytes { get; set; }
    }
}

namespace SolrNet.Impl
{
    /// <summary>Reads the typed elements of Solr's XML format (str, int, long, float, double, bool, date, arr, lst).</summary>
    public static class SolrXml
    {
        public static object Value(XElement e)
        {
            string v = e.Value;
            switch (e.Name.LocalName)
            {
                case "arr": return e.Elements().Select(Value).ToList();
                case "lst":
                case "doc": return e.Elements().ToDictionary(c => (string)c.Attribute("name") ?? string.Empty, Value);
                case "int": return int.Parse(v, CultureInfo.InvariantCulture);
                case "long": return long.Parse(v, CultureInfo.InvariantCulture);
                case "float": return float.Parse(v, CultureInfo.InvariantCulture);
                case "double": return double.Parse(v, CultureInfo.InvariantCulture);
                case "bool": return bool.Parse(v);
                case "date": return DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                case "null": return null;
                default: return v;
            }
        }

        /// <summary>The child of a named list with the given name attribute, or null.</summary>
        public static XElement Child(XElement list, string name)
        {
            return list?.Elements().FirstOrDefault(c => (string)c.Attribute("name") == name);
        }

        public static long Long(XElement list, string name)
        {
            string v = Child(list, name)?.Value;
            return string.IsNullOrEmpty(v) ? 0 : long.Parse(v, CultureInfo.InvariantCulture);
        }

        public static bool Bool(XElement list, string name, bool defaultValue = false)
        {
            string v = Child(list, name)?.Value;
            return string.IsNullOrEmpty(v) ? defaultValue : bool.Parse(v);
        }

        public static DateTime? Date(XElement list, string name)
        {
            XElement e = Child(list, name);
            return e == null || e.Value.Length == 0 ? (DateTime?)null : (DateTime)Value(new XElement("date", e.Value));
        }
    }

    public interface ISolrHeaderResponseParser
    {
        ResponseHeader Parse(XDocument response);
    }

    public class HeaderResponseParser : ISolrHeaderResponseParser
    {
        public ResponseHeader Parse(XDocument response)
        {
            XElement header = SolrXml.Child(response.Root, "responseHeader");
            if (header == null)
                return null;
            return new ResponseHeader
            {
                Status = (int)SolrXml.Long(header, "status"),
                QTime = (int)SolrXml.Long(header, "QTime"),
                Params = (SolrXml.Child(header, "params")?.Elements() ?? Enumerable.Empty<XElement>())
                    .GroupBy(p => (string)p.Attribute("name"))
                    .ToDictionary(g => g.Key, g => g.First().Value)
            };
        }
    }

    public interface ISolrStatusResponseParser
    {
        List<CoreResult> Parse(XDocument response);
    }

    /// <summary>Parses /admin/cores?action=STATUS: one CoreResult per core under lst name="status".</summary>
    public class SolrStatusResponseParser : ISolrStatusResponseParser
    {
        public List<CoreResult> Parse(XDocument response)
        {
            XElement status = SolrXml.Child(response.Root, "status");
            return (status?.Elements("lst") ?? Enumerable.Empty<XElement>()).Select(core =>
            {
                XElement index = SolrXml.Child(core, "index");
                return new CoreResult
                {
                    Name = SolrXml.Child(core, "name")?.Value ?? (string)core.Attribute("name"),
                    InstanceDir = SolrXml.Child(core, "instanceDir")?.Value,
                    DataDir = SolrXml.Child(core, "dataDir")?.Value,
                    StartTime = SolrXml.Date(core, "startTime"),
                    Uptime = SolrXml.Long(core, "uptime"),
                    Index = new CoreIndexResult
                    {
                        DocumentCount = SolrXml.Long(index, "numDocs"),
                        MaxDocument = SolrXml.Long(index, "maxDoc"),
                        SegmentCount = SolrXml.Long(index, "segmentCount"),
                        Version = SolrXml.Long(index, "version"),
                        Current = SolrXml.Bool(index, "current"),
                        HasDeletions = SolrXml.Bool(index, "hasDeletions"),
                        LastModified = SolrXml.Date(index, "lastModified"),
                        SizeInBytes = SolrXml.Long(index, "sizeInBytes")
                    }
                };
            }).ToList();
        }
    }

    public interface ISolrDIHStatusParser
    {
    }

    /// <summary>Holder: the data import handler is not used by the callers here.</summary>
    public class SolrDIHStatusParser : ISolrDIHStatusParser
    {
    }

    public interface ISolrExtractResponseParser
    {
    }

    /// <summary>Holder: the extracting request handler is not used by the callers here.</summary>
    public class ExtractResponseParser : ISolrExtractResponseParser
    {
    }
}
