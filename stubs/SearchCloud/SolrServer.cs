// Stand-in server for the hosted search service: the Solr of its apps (collections, cores, schema, update, select), in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchCloud
{
    public class SolrException : Exception
    {
        public readonly int Code;
        public readonly JArray Details;
        public SolrException(int code, string message, JArray details = null) : base(message) { Code = code; Details = details; }
    }

    /// <summary>A collection: its config set name (which holds the managed schema) and its documents by id.</summary>
    public class Core
    {
        public string Name, Config;
        public Dictionary<string, JObject> Live = new Dictionary<string, JObject>(), Committed = new Dictionary<string, JObject>();
        public DateTime Started = DateTime.UtcNow, Modified = DateTime.UtcNow;
        public long Version;

        public void Commit() { Committed = new Dictionary<string, JObject>(Live); Modified = DateTime.UtcNow; Version++; }
    }

    public class SolrServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly List<JObject> apps;
        private readonly string node;
        private readonly int port;
        private readonly Dictionary<string, JObject> configSets = new Dictionary<string, JObject>();
        private readonly Dictionary<string, Core> cores = new Dictionary<string, Core>();
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();
        private long version = DateTime.UtcNow.Ticks;

        public SolrServer(IEnumerable<JObject> apps, int port)
        {
            this.apps = apps.ToList();
            this.port = port;
            node = "127.0.0.1:" + port + "_solr";
            foreach (var core in this.apps.Select(CoreOf).Where(c => c != null).Distinct()) Create(core, core + "_cfg");
        }

        /// <summary>Routes /solr/{rest}.</summary>
        public Reply Handle(Req r, string rest)
        {
            try
            {
                if (rest == "admin/collections") return Collections(r);
                if (rest == "admin/cores") return Cores(r);
                var slash = rest.IndexOf('/');
                var name = slash < 0 ? rest : rest.Substring(0, slash);
                var handler = slash < 0 ? "" : rest.Substring(slash + 1);
                var write = handler == "update" || handler == "schema" && r.Method == "POST";
                var owner = Owner(aliases.TryGetValue(name, out var target) ? target.Split(',')[0] : name);
                Require(r, owner, write ? 2 : 1);
                var targets = Resolve(name);
                switch (handler)
                {
                    case "schema" when r.Method == "POST": UpdateSchema(targets[0], r.Body); return Ok(r, new JObject());
                    case "schema": return Ok(r, new JObject { ["schema"] = configSets[targets[0].Config].DeepClone() });
                    case "update": return Update(r, targets[0]);
                    case "select": case "suggest": case "related": return Select(r, targets, owner);
                    // Answers OK without touching the core, unlike Solr's ping handler, which runs
                    // its configured query and reports a failure when that query fails.
                    case "admin/ping": return Ok(r, new JObject { ["status"] = "OK" });
                    default: throw new SolrException(404, "Not found: /solr/" + rest);
                }
            }
            catch (SolrException e) { return Error(r, e); }
        }

        /// <summary>Routes a shared app's /{number}/{core}/emselect or emsuggest, with that app's tokens.</summary>
        public Reply Shared(Req r, string number, string core)
        {
            try
            {
                var prefix = "/" + number + "/" + core + "/";
                var owner = apps.FirstOrDefault(a => ((string)a["index_select"] ?? "").Contains(prefix) || ((string)a["index_suggester"] ?? "").Contains(prefix))
                    ?? throw new SolrException(404, "No shared index at " + prefix);
                Require(r, owner, 1);
                return Select(r, Resolve(core), owner);
            }
            catch (SolrException e) { return Error(r, e); }
        }

        private Reply Collections(Req r)
        {
            var action = (r.Q["action"] ?? "").ToUpperInvariant();
            Require(r, null, action == "CLUSTERSTATUS" ? 1 : 2);
            switch (action)
            {
                case "CREATE":
                    var name = Need(r, "name");
                    if (cores.ContainsKey(name)) throw new SolrException(400, "collection already exists: " + name);
                    // A config set name that does not exist yet gets a fresh default schema here,
                    // where Solr refuses to create a collection on a config set that was never
                    // uploaded; numShards and replicationFactor are ignored, so every collection
                    // has one shard with one replica.
                    Create(name, r.Q["collection.configName"] ?? "_default");
                    var created = new JObject { ["responseHeader"] = new JObject { ["status"] = 0, ["QTime"] = 0 }, ["core"] = name + "_shard1_replica_n1" };
                    return Ok(r, new JObject { ["success"] = new JObject { [node] = created } });
                case "CREATEALIAS":
                    var alias = Need(r, "name");
                    var collections = Need(r, "collections");
                    var missing = collections.Split(',').FirstOrDefault(c => !cores.ContainsKey(c));
                    if (missing != null) throw new SolrException(400, $"Can't create collection alias for collections='{collections}', '{missing}' is not an existing collection");
                    aliases[alias] = collections;
                    return Ok(r, new JObject());
                case "CLUSTERSTATUS":
                    return Ok(r, new JObject { ["cluster"] = ClusterStatus(r.Q["collection"]) });
                // Only CREATE, CREATEALIAS and CLUSTERSTATUS are handled here; the other
                // Collections API actions that Solr supports, such as DELETE, LIST or RELOAD, give
                // 400.
                default:
                    throw new SolrException(400, "Unknown action: " + r.Q["action"]);
            }
        }

        private JObject ClusterStatus(string only)
        {
            var collections = new JObject();
            foreach (var c in cores.Values.Where(c => only == null || c.Name == only))
            {
                var replica = new JObject { ["core"] = c.Name + "_shard1_replica_n1", ["base_url"] = "http://127.0.0.1:" + port + "/solr", ["node_name"] = node, ["state"] = "active", ["type"] = "NRT", ["leader"] = "true" };
                var state = new JObject
                {
                    ["pullReplicas"] = "0", ["replicationFactor"] = "1",
                    ["shards"] = new JObject { ["shard1"] = new JObject { ["range"] = "80000000-7fffffff", ["state"] = "active", ["replicas"] = new JObject { ["core_node2"] = replica } } },
                    ["router"] = new JObject { ["name"] = "compositeId" }, ["maxShardsPerNode"] = "1", ["autoAddReplicas"] = "false",
                    ["nrtReplicas"] = "1", ["tlogReplicas"] = "0", ["znodeVersion"] = 1, ["configName"] = c.Config
                };
                var names = aliases.Where(a => a.Value.Split(',').Contains(c.Name)).Select(a => a.Key).ToList();
                if (names.Count > 0) state["aliases"] = new JArray(names);
                collections[c.Name] = state;
            }
            return new JObject { ["collections"] = collections, ["aliases"] = new JObject(aliases.Select(a => new JProperty(a.Key, a.Value))), ["live_nodes"] = new JArray(node) };
        }

        private Reply Cores(Req r)
        {
            Require(r, null, 1);
            var action = (r.Q["action"] ?? "STATUS").ToUpperInvariant();
            // CoreAdmin handles STATUS only; Solr's other core actions, such as CREATE, RELOAD or
            // UNLOAD, give 400 here.
            if (action != "STATUS") throw new SolrException(400, "Unsupported operation: " + action);
            var names = r.Q["core"] != null ? new[] { r.Q["core"] } : cores.Keys.ToArray();
            var status = new JObject();
            foreach (var n in names)
            {
                if (!cores.TryGetValue(n, out var c)) { status[n] = new JObject(); continue; }
                // The size is the length of the committed documents' JSON text, not the bytes of
                // the index files on disk as in Solr, and deletedDocs, hasDeletions and current
                // are fixed values.
                var size = c.Committed.Values.Sum(d => (long)Json.Write(d).Length);
                var index = new JObject
                {
                    ["numDocs"] = c.Committed.Count, ["maxDoc"] = c.Committed.Count, ["deletedDocs"] = 0, ["version"] = c.Version,
                    ["segmentCount"] = c.Committed.Count > 0 ? 1 : 0, ["current"] = true, ["hasDeletions"] = false,
                    ["directory"] = "/var/solr/data/" + n + "/data/index", ["lastModified"] = c.Modified, ["sizeInBytes"] = size, ["size"] = size + " bytes"
                };
                status[n] = new JObject
                {
                    ["name"] = n, ["instanceDir"] = "/var/solr/data/" + n, ["dataDir"] = "/var/solr/data/" + n + "/data/", ["config"] = "solrconfig.xml",
                    ["schema"] = "managed-schema", ["startTime"] = c.Started, ["uptime"] = (long)(DateTime.UtcNow - c.Started).TotalMilliseconds, ["index"] = index
                };
            }
            return Ok(r, new JObject { ["initFailures"] = new JObject(), ["status"] = status });
        }

        /// <summary>Applies a Solr XML update message: add, delete (id, query), commit, optimize; or a wrapper of several.</summary>
        private Reply Update(Req r, Core core)
        {
            var commands = new[] { "add", "delete", "commit", "optimize" };
            if (r.Body.Trim().Length > 0)
            {
                XElement root;
                // The body is always read as XML; Solr's update handler also takes JSON, CSV and
                // javabin bodies by content type, and here those fail as invalid XML.
                try { root = XElement.Parse(r.Body); }
                catch (XmlException e) { throw new SolrException(400, "Invalid XML update message: " + e.Message); }
                foreach (var command in commands.Contains(root.Name.LocalName) ? new[] { root } : root.Elements())
                {
                    switch (command.Name.LocalName)
                    {
                        case "add":
                            foreach (var doc in command.Elements("doc")) AddDoc(core, doc);
                            // A commitWithin attribute commits at once, where Solr only schedules
                            // a commit within that many milliseconds, so documents become
                            // searchable sooner here than in Solr.
                            if (command.Attribute("commitWithin") != null) core.Commit();
                            break;
                        case "delete":
                            foreach (var id in command.Elements("id")) core.Live.Remove(id.Value);
                            foreach (var query in command.Elements("query").Select(q => new Query(q.Value)))
                                foreach (var id in core.Live.Where(d => query.Matches(d.Value, ClassOf(core))).Select(d => d.Key).ToList()) core.Live.Remove(id);
                            break;
                        case "commit": case "optimize": core.Commit(); break;
                        default: throw new SolrException(400, "Unexpected <" + command.Name.LocalName + "> tag in update message");
                    }
                }
            }
            // The commitWithin parameter likewise commits at once, and softCommit=true makes the
            // same full commit as commit=true.
            if (new[] { "commit", "softCommit", "optimize" }.Any(k => r.Q[k] == "true") || r.Q["commitWithin"] != null) core.Commit();
            return Ok(r, new JObject());
        }

        private void AddDoc(Core core, XElement doc)
        {
            var schema = configSets[core.Config];
            var key = (string)schema["uniqueKey"];
            var raw = new Dictionary<string, List<string>>();
            void Put(string field, IEnumerable<string> values) { if (!raw.TryGetValue(field, out var list)) raw[field] = list = new List<string>(); list.AddRange(values); }
            foreach (var f in doc.Elements("field")) Put((string)f.Attribute("name"), new[] { f.Value });
            var id = raw.TryGetValue(key, out var ids) ? ids[0] : throw new SolrException(400, "Document is missing mandatory uniqueKey field: " + key);
            foreach (var copy in schema["copyFields"])
                foreach (var source in raw.Keys.Where(k => Glob((string)copy["source"], k)).ToList()) Put((string)copy["dest"], raw[source].ToList());
            var stored = new JObject();
            foreach (var field in raw)
            {
                var def = Field(schema, field.Key) ?? throw new SolrException(400, $"ERROR: [doc={id}] unknown field '{field.Key}'");
                var values = field.Value.Select(v => Value(def.Item1, v, id, field.Key)).ToList();
                if (def.Item2) stored[field.Key] = new JArray(values);
                else if (values.Count > 1) throw new SolrException(400, $"ERROR: [doc={id}] multiple values encountered for non multiValued field {field.Key}: [{string.Join(", ", field.Value)}]");
                else stored[field.Key] = values[0];
            }
            if (Field(schema, "_version_") != null) stored["_version_"] = new JValue((object)++version);
            core.Live[id] = stored;
        }

        private static JValue Value(string cls, string v, string id, string field)
        {
            try
            {
                if (cls.Contains("Int")) return new JValue((object)int.Parse(v, Inv));
                if (cls.Contains("Long")) return new JValue((object)long.Parse(v, Inv));
                if (cls.Contains("Float")) return new JValue((object)float.Parse(v, Inv));
                if (cls.Contains("Double")) return new JValue((object)double.Parse(v, Inv));
                if (cls.Contains("Date")) return new JValue(DateTime.Parse(v, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                if (cls.Contains("Bool")) return new JValue(v.Length > 0 && "tT1".IndexOf(v[0]) >= 0);
                return new JValue(v);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new SolrException(400, $"ERROR: [doc={id}] Error adding field '{field}'='{v}' msg={e.Message}");
            }
        }

        private Reply Select(Req r, List<Core> targets, JObject owner)
        {
            // A term with no field, such as q=foo, is looked for as words in every field of the
            // document, where Solr's standard parser searches only the default field named by df.
            var q = new Query(r.Q["q"] ?? "*:*");
            var filters = (r.Q.GetValues("fq") ?? new string[0]).Select(f => new Query(f)).ToList();
            var found = targets.SelectMany(c => c.Committed.Values.Where(d => q.Matches(d, ClassOf(c)) && filters.All(f => f.Matches(d, ClassOf(c)))))
                .OrderBy(d => (long?)d["_version_"] ?? 0).ToList();
            int.TryParse(r.Q["start"] ?? "0", out var start);
            if (!int.TryParse(r.Q["rows"], out var rows)) rows = 10;
            // fl takes only exact field names or *; Solr also accepts glob patterns such as *_s
            // and pseudo-fields such as score, which select nothing here.
            var fl = (r.Q["fl"] ?? "*").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var docs = found.Skip(start).Take(rows).Select(d => new JObject(d.Properties().Where(p => fl.Contains("*") || fl.Contains(p.Name))));
            var body = new JObject { ["response"] = new JObject { ["numFound"] = found.Count, ["start"] = start, ["docs"] = new JArray(docs) } };
            if (owner != null) body["metadata"] = new JObject { ["results"] = owner["stub"]["results_fields"] };
            // Parameters such as facet, hl, sort or defType are only echoed in the header; unlike
            // Solr, they add no facet or highlighting sections and change no results.
            var echo = new JObject(r.Q.AllKeys.Where(k => k != null).Select(k => new JProperty(k, r.Q.GetValues(k).Length > 1 ? (JToken)new JArray(r.Q.GetValues(k)) : r.Q[k])));
            return Ok(r, body, echo);
        }

        /// <summary>Applies schema API commands (one JSON object, keys may repeat, values may be arrays) all or none.</summary>
        private void UpdateSchema(Core core, string body)
        {
            var schema = (JObject)configSets[core.Config].DeepClone();
            var details = new JArray();
            try
            {
                using (var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                {
                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject) throw new SolrException(400, "The schema commands must be a JSON object");
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        var command = (string)reader.Value;
                        reader.Read();
                        var value = JToken.ReadFrom(reader);
                        foreach (var o in value is JArray a ? a.Cast<JObject>() : new[] { (JObject)value })
                        {
                            var error = Apply(schema, command, o);
                            if (error != null) details.Add(new JObject { [command] = o, ["errorMessages"] = new JArray(error) });
                        }
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException) { throw new SolrException(400, "Invalid schema commands: " + e.Message); }
            if (details.Count > 0) throw new SolrException(400, "error processing commands", details);
            configSets[core.Config] = schema;
        }

        private static string Apply(JObject schema, string command, JObject o)
        {
            foreach (var p in o.Properties().Where(p => p.Value.Type == JTokenType.String && ((string)p.Value == "true" || (string)p.Value == "false")).ToList())
                p.Value = (string)p.Value == "true";
            var m = Regex.Match(command, "^(add|delete|replace)-(field-type|dynamic-field|field|copy-field)$");
            if (!m.Success || command == "replace-copy-field") return "Unknown command '" + command + "'";
            string op = m.Groups[1].Value, kind = m.Groups[2].Value;
            var list = (JArray)schema[kind == "field-type" ? "fieldTypes" : kind == "dynamic-field" ? "dynamicFields" : kind == "field" ? "fields" : "copyFields"];
            if (kind == "copy-field")
            {
                var source = (string)o["source"];
                foreach (var dest in o["dest"] is JArray d ? d.Select(x => (string)x) : new[] { (string)o["dest"] })
                {
                    var existing = list.FirstOrDefault(x => (string)x["source"] == source && (string)x["dest"] == dest);
                    if (op == "delete" && existing == null) return $"Copy field directive not found: '{source}' -> '{dest}'";
                    if (op == "delete") existing.Remove();
                    else if (Field(schema, dest) == null) return $"copyField dest :'{dest}' is not an explicit field and doesn't match a dynamicField.";
                    else list.Add(new JObject { ["source"] = source, ["dest"] = dest });
                }
                return null;
            }
            var name = (string)o["name"];
            var current = list.FirstOrDefault(x => (string)x["name"] == name);
            if (string.IsNullOrEmpty(name)) return "The " + kind + " has no name";
            if (op == "add" && current != null) return $"{kind} '{name}' already exists.";
            if (op != "add" && current == null) return $"The {kind} '{name}' is not present in this schema, and so cannot be {op}d.";
            if (op != "delete" && kind != "field-type" && !schema["fieldTypes"].Any(t => (string)t["name"] == (string)o["type"]))
                return $"{kind} '{name}': Field type '{o["type"]}' not found.";
            if (op == "add") list.Add(o);
            else if (op == "delete") current.Remove();
            else current.Replace(o);
            return null;
        }

        /// <summary>The class of the field's type and whether it is multi-valued, from an explicit field or the longest matching dynamic field.</summary>
        private static Tuple<string, bool> Field(JObject schema, string name)
        {
            var f = schema["fields"].FirstOrDefault(x => (string)x["name"] == name)
                ?? schema["dynamicFields"].Where(x => Glob((string)x["name"], name)).OrderByDescending(x => ((string)x["name"]).Length).FirstOrDefault();
            if (f == null) return null;
            var type = schema["fieldTypes"].FirstOrDefault(t => (string)t["name"] == (string)f["type"]);
            return Tuple.Create((string)type?["class"] ?? "solr.StrField", (bool?)(f["multiValued"] ?? type?["multiValued"]) == true);
        }

        private Func<string, string> ClassOf(Core core) => name => Field(configSets[core.Config], name)?.Item1 ?? "";

        private static bool Glob(string pattern, string name) =>
            pattern == name || pattern.StartsWith("*") && name.EndsWith(pattern.Substring(1)) || pattern.EndsWith("*") && name.StartsWith(pattern.Substring(0, pattern.Length - 1));

        private void Create(string name, string config)
        {
            if (!configSets.ContainsKey(config)) configSets[config] = DefaultSchema();
            cores[name] = new Core { Name = name, Config = config };
        }

        private List<Core> Resolve(string name) =>
            (aliases.TryGetValue(name, out var list) ? list.Split(',') : new[] { name })
            .Select(n => cores.TryGetValue(n, out var c) ? c : throw new SolrException(404, "Can not find: /solr/" + name)).ToList();

        private static string CoreOf(JObject app)
        {
            var m = Regex.Match((string)app["index_select"] ?? (string)app["search_endpoint"] ?? "", @"^\w+://[^/]+/(?:solr|\d+)/([^/]+)/");
            return m.Success ? m.Groups[1].Value : null;
        }

        private JObject Owner(string core) => apps.FirstOrDefault(a => CoreOf(a) == core);

        /// <summary>2 = write (engine user, write token), 1 = read (api user, read token, search key), 0 = none.</summary>
        private int Access(Req r, JObject owner)
        {
            var basic = r.Basic();
            if (basic != null)
                return apps.Select(a => basic[0] == (string)a["engine_username"] && basic[1] == (string)a["stub"]["engine_password"] ? 2
                    : basic[0] == (string)a["api_username"] && basic[1] == (string)a["stub"]["api_password"] ? 1 : 0).DefaultIfEmpty(0).Max();
            var token = r.Auth("Token");
            if (token == null || owner == null) return 0;
            return token == (string)owner["index_write_token"] ? 2 : token == (string)owner["index_read_token"] || token == (string)owner["searchAPIKey"] ? 1 : 0;
        }

        private void Require(Req r, JObject owner, int need)
        {
            var level = Access(r, owner);
            if (level == 0) throw new SolrException(401, "Authentication failed: bad or missing credentials");
            if (level < need) throw new SolrException(403, "Unauthorized request: this user may only read");
        }

        private static string Need(Req r, string key) => r.Q[key] ?? throw new SolrException(400, "Missing required parameter: " + key);

        private static Reply Ok(Req r, JObject body, JObject parameters = null)
        {
            // QTime is always 0 here, where Solr reports how long the request took in
            // milliseconds.
            var header = new JObject { ["status"] = 0, ["QTime"] = 0 };
            if (parameters != null) header["params"] = parameters;
            var full = new JObject { ["responseHeader"] = header };
            foreach (var p in body.Properties()) full.Add(p.Name, p.Value);
            return Write(r, 200, full);
        }

        private static Reply Error(Req r, SolrException e)
        {
            var error = new JObject { ["metadata"] = new JArray("error-class", "org.apache.solr.common.SolrException", "root-error-class", "org.apache.solr.common.SolrException") };
            if (e.Details != null) error["details"] = e.Details;
            error["msg"] = e.Message;
            error["code"] = e.Code;
            var reply = Write(r, e.Code, new JObject { ["responseHeader"] = new JObject { ["status"] = e.Code, ["QTime"] = 0 }, ["error"] = error });
            if (e.Code == 401) reply.Headers["WWW-Authenticate"] = "Basic realm=\"solr\"";
            return reply;
        }

        /// <summary>JSON unless wt=xml, which gives Solr's XML response format (lst/arr/str/int/long/bool/date, result with doc).</summary>
        private static Reply Write(Req r, int status, JObject full) =>
            r.Q["wt"] == "xml"
                ? new Reply(status, "application/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + new XElement("response", full.Properties().Select(p => Xml(p.Name, p.Value, false))).ToString(r.Q["indent"] == "true" ? SaveOptions.None : SaveOptions.DisableFormatting))
                : Reply.Json(status, full);

        private static XElement Xml(string name, JToken t, bool doc)
        {
            XElement e;
            if (t is JObject o && name == "response" && o["docs"] != null)
                return new XElement("result", new XAttribute("name", name), new XAttribute("numFound", (long)o["numFound"]), new XAttribute("start", (long)o["start"]),
                    o["docs"].Select(d => new XElement("doc", ((JObject)d).Properties().Select(p => Xml(p.Name, p.Value, true)))));
            if (t is JObject obj) e = new XElement("lst", obj.Properties().Select(p => Xml(p.Name, p.Value, doc)));
            else if (t is JArray arr) e = new XElement("arr", arr.Select(x => Xml(null, x, doc)));
            else
            {
                var v = ((JValue)t).Value;
                var tag = v == null ? "null" : v is bool ? "bool" : v is int ? "int" : v is long l ? (doc || l > int.MaxValue || l < int.MinValue ? "long" : "int")
                    : v is float ? "float" : v is double ? (doc ? "double" : "float") : v is DateTime ? "date" : "str";
                e = new XElement(tag, v == null ? null : Str(t));
            }
            if (name != null) e.Add(new XAttribute("name", name));
            return e;
        }

        public static string Str(JToken t)
        {
            var v = ((JValue)t).Value;
            return v is DateTime d ? d.ToString(Json.DateFormat, Inv) : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, Inv);
        }

        private static JObject DefaultSchema() => (JObject)Json.Parse(@"{
  ""name"": ""default-config"", ""version"": 1.6, ""uniqueKey"": ""id"",
  ""fieldTypes"": [
    { ""name"": ""string"", ""class"": ""solr.StrField"", ""sortMissingLast"": true, ""docValues"": true },
    { ""name"": ""text_general"", ""class"": ""solr.TextField"", ""positionIncrementGap"": ""100"" },
    { ""name"": ""pint"", ""class"": ""solr.IntPointField"", ""docValues"": true },
    { ""name"": ""plong"", ""class"": ""solr.LongPointField"", ""docValues"": true },
    { ""name"": ""pdate"", ""class"": ""solr.DatePointField"", ""docValues"": true },
    { ""name"": ""boolean"", ""class"": ""solr.BoolField"", ""sortMissingLast"": true } ],
  ""fields"": [
    { ""name"": ""id"", ""type"": ""string"", ""multiValued"": false, ""indexed"": true, ""required"": true, ""stored"": true },
    { ""name"": ""_version_"", ""type"": ""plong"", ""indexed"": false, ""stored"": false } ],
  ""dynamicFields"": [
    { ""name"": ""*_s"", ""type"": ""string"", ""indexed"": true, ""stored"": true },
    { ""name"": ""*_sm"", ""type"": ""string"", ""multiValued"": true, ""indexed"": true, ""stored"": true },
    { ""name"": ""*_t"", ""type"": ""text_general"", ""indexed"": true, ""stored"": true },
    { ""name"": ""*_tm"", ""type"": ""text_general"", ""multiValued"": true, ""indexed"": true, ""stored"": true },
    { ""name"": ""*_b"", ""type"": ""boolean"", ""indexed"": true, ""stored"": true },
    { ""name"": ""*_dt"", ""type"": ""pdate"", ""indexed"": true, ""stored"": true },
    { ""name"": ""*_i"", ""type"": ""pint"", ""indexed"": true, ""stored"": true } ],
  ""copyFields"": []
}");
    }

    /// <summary>
    /// Solr query subset: *:* and *, field:value, field:"phrase", field:(..), wildcards, -clause / NOT clause,
    /// clauses joined by spaces or AND (all must hold), OR between such runs, (..) groups. Text fields match words.
    /// </summary>
    public class Query
    {
        private class Clause { public bool Neg, Quoted; public string Field, Value; public Query Sub; }
        private readonly List<List<Clause>> groups = new List<List<Clause>> { new List<Clause>() };

        public Query(string text, string defaultField = null)
        {
            var neg = false;
            foreach (var token in Tokens(text))
            {
                if (token == "AND" || token == "&&") continue;
                if (token == "OR" || token == "||") { groups.Add(new List<Clause>()); continue; }
                if (token == "NOT" || token == "!") { neg = true; continue; }
                var t = token;
                if (t[0] == '-' || t[0] == '+') { neg |= t[0] == '-'; t = t.Substring(1); }
                if (t.Length > 0) groups[groups.Count - 1].Add(Parse(t, neg, defaultField));
                neg = false;
            }
        }

        /// <summary>
        /// Clauses joined by spaces must all hold here, as with q.op=AND; under Solr's default
        /// operator OR, a document needs to match only one of them.
        /// </summary>
        public bool Matches(JObject doc, Func<string, string> classOf) => groups.Any(g => g.Count > 0 && g.All(c => Hit(c, doc, classOf) != c.Neg));

        private static Clause Parse(string t, bool neg, string field)
        {
            var colon = -1;
            for (int i = 0, quote = 0; i < t.Length && colon < 0; i++)
            {
                if (t[i] == '\\') i++;
                else if (t[i] == '"') quote ^= 1;
                else if (t[i] == '(' && quote == 0) break;
                else if (t[i] == ':' && quote == 0) colon = i;
            }
            if (colon > 0) { field = Unescape(t.Substring(0, colon)); t = t.Substring(colon + 1); }
            if (t.StartsWith("(") && t.EndsWith(")")) return new Clause { Neg = neg, Sub = new Query(t.Substring(1, t.Length - 2), field) };
            var quoted = t.Length > 1 && t.StartsWith("\"") && t.EndsWith("\"");
            return new Clause { Neg = neg, Field = field, Quoted = quoted, Value = Unescape(quoted ? t.Substring(1, t.Length - 2) : t) };
        }

        private static List<string> Tokens(string q)
        {
            var tokens = new List<string>();
            var current = new System.Text.StringBuilder();
            for (int i = 0, depth = 0, quote = 0; i < q.Length; i++)
            {
                var ch = q[i];
                if (ch == '\\' && i + 1 < q.Length) { current.Append(ch).Append(q[++i]); continue; }
                if (ch == '"') quote ^= 1;
                else if (quote == 0 && (ch == '(' || ch == '[')) depth++;
                else if (quote == 0 && (ch == ')' || ch == ']')) depth--;
                else if (quote == 0 && depth == 0 && char.IsWhiteSpace(ch))
                {
                    if (current.Length > 0) tokens.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(ch);
            }
            if (current.Length > 0) tokens.Add(current.ToString());
            return tokens;
        }

        private static bool Hit(Clause c, JObject doc, Func<string, string> classOf)
        {
            if (c.Sub != null) return c.Sub.Matches(doc, classOf);
            var any = !c.Quoted && c.Value == "*";
            if (c.Field == null || c.Field == "*") return any || doc.Properties().Any(p => Values(p.Value).Any(v => Match(v, "solr.TextField", c)));
            return doc.TryGetValue(c.Field, out var token) && (any || Values(token).Any(v => Match(v, classOf(c.Field), c)));
        }

        private static IEnumerable<string> Values(JToken t) => (t is JArray a ? (IEnumerable<JToken>)a : new[] { t }).Select(SolrServer.Str);

        /// <summary>
        /// Range values such as field:[1 TO 5], boosts (^) and fuzzy or proximity marks (~) are not
        /// evaluated; they are compared as plain text or words, where Solr treats them as query
        /// syntax.
        /// </summary>
        private static bool Match(string s, string cls, Clause c)
        {
            var wild = !c.Quoted && (c.Value.Contains("*") || c.Value.Contains("?"));
            if (cls.Contains("TextField"))
            {
                var words = Words(s);
                if (wild) return words.Any(w => Wild(c.Value.ToLowerInvariant(), w));
                var terms = Words(c.Value);
                return terms.Length > 0 && words.Length >= terms.Length
                    && Enumerable.Range(0, words.Length - terms.Length + 1).Any(i => terms.SequenceEqual(words.Skip(i).Take(terms.Length)));
            }
            if (wild) return Wild(c.Value, s);
            var value = c.Value;
            if (cls.Contains("Date") && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
                value = date.ToString(Json.DateFormat, CultureInfo.InvariantCulture);
            // Any two values that both parse as numbers count as equal when their numbers are
            // equal, even on a string field, so a stored "01" matches a query for 1 here, where
            // Solr's StrField needs the exact string.
            return string.Equals(s, value, cls.Contains("Bool") ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var y) && x == y;
        }

        private static string[] Words(string s) => Regex.Split(s.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();

        private static bool Wild(string pattern, string s) =>
            Regex.IsMatch(s, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.Singleline);

        private static string Unescape(string s) => Regex.Replace(s, @"\\(.)", "$1");
    }
}
