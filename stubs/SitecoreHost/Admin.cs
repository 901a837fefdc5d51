// Stand-in for the host's admin pages (/sitecore/admin/...): indexes, rebuild, schema populate, item delete, shell commands, health checks.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Maintenance.Schema;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;

namespace SitecoreHost
{
    public static class Admin
    {
        private static string E(object value) => HttpUtility.HtmlEncode(value?.ToString() ?? "");

        public static Response Page(int status, string title, string html)
        {
            string page = "<!DOCTYPE html><html><head><title>" + E(title) + "</title></head><body><h1>" + E(title) + "</h1>" + html + "</body></html>";
            var response = new Response { Status = status, Body = Encoding.UTF8.GetBytes(page) };
            response.Headers.Add(new[] { "Content-Type", "text/html; charset=utf-8" });
            return response;
        }

        /// <summary>
        /// Unlike the host's own admin pages, which need a signed-in administrator, these pages run
        /// for any request that reaches this path, with no access check.
        /// </summary>
        public static Response Handle(string path, NameValueCollection query)
        {
            switch (path.Substring("/sitecore/admin/".Length).TrimEnd('/').ToLowerInvariant())
            {
                case "indexes": return Page(200, "Indexes", Table(ContentSearchManager.Indexes.Select(Row)));
                case "rebuild": return OnIndex(query["index"], "Rebuilt", index => index.Rebuild());
                case "populate": return OnIndex(query["index"], "Populated the managed schema of", Populate);
                case "delete": return Delete(query["item"]);
                case "command": return Command(query["name"]);
                case "dialog": return Dialog(query["control"], query["click"]);
                case "healthchecks": return HealthChecks();
                default: return Page(404, "Not found", "<p>Admin pages: indexes, rebuild?index=, populate?index=, delete?item=, command?name=, dialog?control=&amp;click=, healthchecks</p>");
            }
        }

        private static string Table(System.Collections.Generic.IEnumerable<string> rows)
        {
            string body = string.Concat(rows);
            return body.Length == 0 ? "<p>None.</p>" : "<table border=\"1\">" + body + "</table>";
        }

        private static string Row(ISearchIndex index)
        {
            string summary;
            try { summary = "documents: " + index.Summary.NumberOfDocuments + ", healthy: " + index.Summary.IsHealthy; }
            catch (Exception e) { summary = "summary failed: " + e.Message; }
            return "<tr><td>" + E(index.Name) + "</td><td>" + E(index.GetType().FullName) + "</td><td>" + E(summary) + "</td>"
                + "<td><a href=\"/sitecore/admin/rebuild?index=" + Uri.EscapeDataString(index.Name) + "\">rebuild</a> "
                + "<a href=\"/sitecore/admin/populate?index=" + Uri.EscapeDataString(index.Name) + "\">populate schema</a></td></tr>";
        }

        private static Response OnIndex(string name, string done, Action<ISearchIndex> action)
        {
            ISearchIndex index = ContentSearchManager.Indexes.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            if (index == null) return Page(404, "No index " + name, "<p><a href=\"/sitecore/admin/indexes\">Indexes</a></p>");
            action(index);
            return Page(200, done + " " + index.Name, Table(new[] { Row(index) }));
        }

        /// <summary>As the host does: the schema populate service (the services configurator maps it to the populate pipeline).</summary>
        private static void Populate(ISearchIndex index) =>
            ServiceLocator.ServiceProvider.GetRequiredService<BaseIndexSchemaPopulate>().PopulateSchema(index);

        /// <summary>Deletes the item (path or ID) and its descendants from master and web, as deleting and publishing it would.</summary>
        private static Response Delete(string item)
        {
            Item[] found = new[] { "master", "web" }.Select(n => Database.GetDatabase(n).GetItem(item ?? "")).Where(i => i != null).ToArray();
            foreach (Item i in found) i.Delete();
            return Page(found.Length == 0 ? 404 : 200, (found.Length == 0 ? "No item " : "Deleted ") + item, "");
        }

        /// <summary>Runs the shell command named in config with a fresh client page and shows the client commands it gave.</summary>
        private static Response Command(string name)
        {
            Command command = CommandManager.GetCommand(name ?? "");
            if (command == null) return Page(404, "No command " + name, "");
            Context.ClientPage = new ClientPage();
            command.Execute(new CommandContext());
            return Page(200, "Command " + name, ClientCommands());
        }

        private static string ClientCommands()
        {
            var html = new StringBuilder("<ol>");
            foreach (ClientCommand c in Context.ClientPage.ClientResponse.Commands)
            {
                html.Append("<li>").Append(E(c.ToString()));
                string control = c.Command == "ShowModalDialog" ? HttpUtility.ParseQueryString(new Uri(new Uri("http://host"), c.Value).Query)["xmlcontrol"] : null;
                string file = control == null ? null : ControlManager.ResolveControlFile(control);
                if (control != null)
                    html.Append(file == null ? "<p>Control file not found.</p>" : "<p>Control " + E(file.Substring(ConfigReader.SiteRoot.Length))
                        + ": <a href=\"/sitecore/admin/dialog?control=" + Uri.EscapeDataString(control) + "\">open</a></p><pre>" + E(File.ReadAllText(file)) + "</pre>");
                html.Append("</li>");
            }
            return html.Append("</ol>").ToString();
        }

        /// <summary>Opens the dialog form of the control's CodeBeside type (OnLoad), clicks OK or Cancel if asked, shows the client commands.</summary>
        private static Response Dialog(string control, string click)
        {
            string file = ControlManager.ResolveControlFile(control ?? "");
            if (file == null) return Page(404, "No control " + control, "");
            var xml = new XmlDocument();
            xml.Load(file);
            string typeName = (xml.SelectSingleNode("//CodeBeside/@Type") as XmlAttribute)?.Value;
            Type type = Type.GetType(typeName ?? "", false);
            if (!(type != null && Activator.CreateInstance(type) is DialogForm form)) return Page(500, "No dialog form " + typeName, "");
            Context.ClientPage = new ClientPage();
            form.Load();
            if (string.Equals(click, "OK", StringComparison.OrdinalIgnoreCase)) form.OKButton.Click();
            else if (string.Equals(click, "Cancel", StringComparison.OrdinalIgnoreCase)) form.CancelButton.Click();
            string link = "/sitecore/admin/dialog?control=" + Uri.EscapeDataString(control) + "&amp;click=";
            return Page(200, "Dialog " + control + (click == null ? "" : ": " + click + " clicked"),
                "<p>" + E(typeName) + " <a href=\"" + link + "OK\">OK</a> <a href=\"" + link + "Cancel\">Cancel</a></p>" + ClientCommands());
        }

        private static Response HealthChecks()
        {
            var service = ServiceLocator.ServiceProvider?.GetService<HealthCheckService>();
            if (service == null) return Page(500, "Health checks", "<p>No HealthCheckService registered.</p>");
            HealthReport report = service.CheckHealthAsync().GetAwaiter().GetResult();
            return Page(200, "Health checks: " + report.Status, Table(report.Entries.Select(e => "<tr><td>" + E(e.Key) + "</td><td>" + E(e.Value.Status)
                + "</td><td>" + E(e.Value.Description) + "</td><td>" + E(e.Value.Exception?.Message) + "</td><td>" + E(string.Join(",", e.Value.Tags)) + "</td></tr>")));
        }
    }
}
