// Stand-in for the host's SolrCloud extensions (Sitecore.ContentSearch.SolrNetExtension.Cloud*): cluster state read through the Collections API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SolrNet;

namespace Sitecore.ContentSearch.SolrNetExtension.Cloud
{
    public interface IClusterStateProvider
    {
        /// <summary>Reads the cluster's current state from Solr.</summary>
        ClusterState GetClusterState();
    }

    public interface IClusterStateParser
    {
        ClusterState Parse(string response);
    }

    public class ClusterState
    {
        public Dictionary<string, CollectionState> Collections { get; } = new Dictionary<string, CollectionState>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Alias name to the collections it points at.</summary>
        public Dictionary<string, List<string>> Aliases { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public List<string> LiveNodes { get; } = new List<string>();
    }

    public class CollectionState
    {
        public string Name { get; set; }
        public string ConfigName { get; set; }
        public string Health { get; set; }
        public List<ShardState> Shards { get; } = new List<ShardState>();
    }

    public class ShardState
    {
        public string Name { get; set; }
        public string State { get; set; }
        public List<ReplicaState> Replicas { get; } = new List<ReplicaState>();
    }

    public class ReplicaState
    {
        public string Name { get; set; }
        public string Core { get; set; }
        public string BaseUrl { get; set; }
        public string NodeName { get; set; }
        public string State { get; set; }
        public bool Leader { get; set; }
    }

    /// <summary>
    /// Parses the CLUSTERSTATUS response (cluster/collections, aliases, live_nodes). JSON is expected (wt=json);
    /// a response in Solr's XML format is read the same way.
    /// </summary>
    public class JsonClusterStateParser : IClusterStateParser
    {
        public ClusterState Parse(string response)
        {
            bool json = !response.TrimStart().StartsWith("<");
            XElement root = json
                ? XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(response), XmlDictionaryReaderQuotas.Max))
                : XDocument.Parse(response).Root;
            var cluster = Map(ToTree(root, json), "cluster");
            var state = new ClusterState();
            foreach (var c in Map(cluster, "collections"))
            {
                var collection = new CollectionState { Name = c.Key, ConfigName = Str(c.Value, "configName"), Health = Str(c.Value, "health") };
                foreach (var s in Map(c.Value, "shards"))
                {
                    var shard = new ShardState { Name = s.Key, State = Str(s.Value, "state") };
                    shard.Replicas.AddRange(Map(s.Value, "replicas").Select(r => new ReplicaState
                    {
                        Name = r.Key,
                        Core = Str(r.Value, "core"),
                        BaseUrl = Str(r.Value, "base_url"),
                        NodeName = Str(r.Value, "node_name"),
                        State = Str(r.Value, "state"),
                        Leader = string.Equals(Str(r.Value, "leader"), "true", StringComparison.OrdinalIgnoreCase)
                    }));
                    collection.Shards.Add(shard);
                }
                state.Collections[c.Key] = collection;
            }
            foreach (var a in Map(cluster, "aliases"))
                state.Aliases[a.Key] = (a.Value as string ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            if (cluster != null && cluster.TryGetValue("live_nodes", out object nodes) && nodes is List<object> list)
                state.LiveNodes.AddRange(list.OfType<string>());
            return state;
        }

        /// <summary>Turns either form into dictionaries, lists and strings.</summary>
        private static object ToTree(XElement e, bool json)
        {
            string kind = json ? (string)e.Attribute("type") : e.Name.LocalName;
            if (kind == "object" || kind == "lst" || kind == "response")
                return e.Elements().GroupBy(c => json ? (string)c.Attribute("item") ?? c.Name.LocalName : (string)c.Attribute("name") ?? string.Empty)
                    .ToDictionary(g => g.Key, g => ToTree(g.First(), json));
            if (kind == "array" || kind == "arr")
                return e.Elements().Select(c => ToTree(c, json)).ToList();
            return e.Value;
        }

        private static Dictionary<string, object> Map(object node, string name) =>
            node is Dictionary<string, object> d && d.TryGetValue(name, out object v) && v is Dictionary<string, object> m ? m : new Dictionary<string, object>();

        private static string Str(object node, string name) =>
            node is Dictionary<string, object> d && d.TryGetValue(name, out object v) ? v as string : null;
    }
}

namespace Sitecore.ContentSearch.SolrNetExtension.Cloud.ClusterStateProviders
{
    /// <summary>Asks one Solr node (the connection's Solr root) for CLUSTERSTATUS on each call.</summary>
    public class SolrNodeClusterStateProvider : IClusterStateProvider
    {
        private readonly ISolrConnection connection;
        private readonly IClusterStateParser parser;

        public SolrNodeClusterStateProvider(ISolrConnection connection, IClusterStateParser parser)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.parser = parser ?? throw new ArgumentNullException(nameof(parser));
        }

        public ClusterState GetClusterState()
        {
            return parser.Parse(connection.Get("/admin/collections", new[]
            {
                new KeyValuePair<string, string>("action", "CLUSTERSTATUS"),
                new KeyValuePair<string, string>("wt", "json")
            }));
        }
    }
}
