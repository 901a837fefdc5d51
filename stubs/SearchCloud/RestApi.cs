// Stand-in server for the hosted search service: its REST API (tokens, accounts, apps) and hosted search pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchCloud
{
    /// <summary>
    /// Answers from the data file: users (username, password, account ids), accounts (id, name, apps).
    /// Each app holds its public JSON plus a "stub" object with what the service keeps to itself:
    /// Solr passwords, the hosted page (url, username, password) and the result field mapping.
    /// </summary>
    public class RestApi
    {
        private const string AppsPath = "/api/rest/experience-manager/v1/apps";
        private readonly JObject data;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public RestApi(JToken data) { this.data = (JObject)data; }

        public IEnumerable<JObject> Apps => data["accounts"].SelectMany(a => a["apps"]).Cast<JObject>();

        public Reply Handle(Req r)
        {
            var path = r.Path.TrimEnd('/');
            if (path == "/api/rest/v1/obtain-auth-token")
                return r.Method == "POST" ? GetToken(r) : Detail(405, "Method \"" + r.Method + "\" not allowed.");
            var token = r.Auth("Token");
            if (token == null) return Detail(401, "Authentication credentials were not provided.");
            if (!tokens.TryGetValue(token, out var username)) return Detail(401, "Invalid token.");
            var user = data["users"].First(u => (string)u["username"] == username);
            var accounts = data["accounts"].Where(a => user["accounts"].Any(id => (string)id == (string)a["id"])).ToList();
            if (path == "/api/rest/v2/account")
                return Reply.Json(200, new JArray(accounts.Select(a => new JObject { ["id"] = a["id"], ["name"] = a["name"] })));
            if (!path.StartsWith(AppsPath)) return Detail(404, "Not found.");
            if (r.Q["account"] == null) return Reply.Json(400, new JObject { ["account"] = new JArray("This field is required.") });
            var account = accounts.FirstOrDefault(a => (string)a["id"] == r.Q["account"]);
            if (account == null) return Detail(404, "Not found.");
            var appId = r.Q["appId"];
            if (path == AppsPath && appId == null) return Reply.Json(200, new JArray(account["apps"].Select(a => Public((JObject)a))));
            var app = (JObject)account["apps"].FirstOrDefault(a => (string)a["id"] == appId);
            if (app == null) return Detail(404, "Not found.");
            var stub = app["stub"];
            switch (path.Substring(AppsPath.Length))
            {
                case "": return Reply.Json(200, Public(app));
                case "/hosted-search": return Reply.Json(200, new JObject { ["url"] = stub["hosted_page"]["url"], ["username"] = stub["hosted_page"]["username"] });
                case "/search/results/fields": return Reply.Json(200, stub["results_fields"]);
                default: return Detail(404, "Not found.");
            }
        }

        /// <summary>Serves the page an app's hosted_page url points at, behind Basic auth when it names a username.</summary>
        public Reply HostedPage(Req r)
        {
            var app = Apps.FirstOrDefault(a => new Uri((string)a["stub"]["hosted_page"]["url"]).AbsolutePath == r.Path);
            if (app == null) return Reply.Text(404, "No hosted search page at " + r.Path);
            var page = app["stub"]["hosted_page"];
            var basic = r.Basic();
            if (!string.IsNullOrEmpty((string)page["username"]) && (basic == null || basic[0] != (string)page["username"] || basic[1] != (string)page["password"]))
                return Reply.Challenge("Hosted search page", "Unauthorized");
            var shared = (bool?)app["is_shared"] == true;
            var endpoint = shared ? app["index_select"] : app["search_endpoint"];
            var key = shared ? app["index_read_token"] : app["searchAPIKey"];
            var fields = new JObject(app["stub"]["results_fields"].Where(f => !string.IsNullOrEmpty((string)f["result_card"])).Select(f => new JProperty((string)f["result_card"], f["name"])));
            var name = WebUtility.HtmlEncode((string)app["name"]);
            return new Reply(200, "text/html; charset=utf-8", $@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"">
<title>{name}</title>
<style>.hosted-search li {{ margin: .5em 0; }}</style>
</head>
<body>
<div class=""hosted-search"">
<h1>{name}</h1>
<form id=""hosted-search-form""><input id=""hosted-search-q"" type=""search""> <button type=""submit"">Search</button></form>
<p id=""hosted-search-count""></p>
<ul id=""hosted-search-results""></ul>
</div>
<script>
var hostedSearch = {{
    searchEndpoint: {JsonConvert.ToString((string)endpoint)},
    authorization: {JsonConvert.ToString("Token " + key)},
    searchAdditionalArgs: 'hl.fragsize=200',
    fields: {fields.ToString(Formatting.None)}
}};
document.getElementById('hosted-search-form').onsubmit = function (e) {{
    e.preventDefault();
    var q = document.getElementById('hosted-search-q').value || '*:*';
    var url = hostedSearch.searchEndpoint + '?wt=json&q=' + encodeURIComponent(q) + '&' + hostedSearch.searchAdditionalArgs;
    fetch(url, {{ headers: {{ Authorization: hostedSearch.authorization }} }}).then(function (r) {{ return r.json(); }}).then(function (data) {{
        var list = document.getElementById('hosted-search-results');
        list.innerHTML = '';
        document.getElementById('hosted-search-count').textContent = data.response.numFound + ' results';
        data.response.docs.forEach(function (doc) {{
            var link = document.createElement('a');
            link.href = doc[hostedSearch.fields.url] || '#';
            link.textContent = doc[hostedSearch.fields.title] || doc.id;
            var item = document.createElement('li');
            item.appendChild(link);
            list.appendChild(item);
        }});
    }});
}};
</script>
</body>
</html>
");
        }

        private Reply GetToken(Req r)
        {
            var body = r.ContentType.Contains("json") ? (JObject)Json.Parse(r.Body) : new JObject { ["username"] = r.Q["username"], ["password"] = r.Q["password"] };
            var missing = new[] { "username", "password" }.Where(k => string.IsNullOrEmpty((string)body[k])).ToList();
            if (missing.Count > 0) return Reply.Json(400, new JObject(missing.Select(k => new JProperty(k, new JArray("This field is required.")))));
            var user = data["users"].FirstOrDefault(u => (string)u["username"] == (string)body["username"] && (string)u["password"] == (string)body["password"]);
            if (user == null) return Reply.Json(400, new JObject { ["non_field_errors"] = new JArray("Unable to log in with provided credentials.") });
            var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);
            tokens[token] = (string)user["username"];
            return Reply.Json(200, new JObject { ["token"] = token });
        }

        private static JObject Public(JObject app)
        {
            var copy = (JObject)app.DeepClone();
            copy.Remove("stub");
            return copy;
        }

        private static Reply Detail(int status, string detail) => Reply.Json(status, new JObject { ["detail"] = detail });
    }
}
