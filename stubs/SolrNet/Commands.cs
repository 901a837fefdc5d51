// Stand-in for SolrNet's commands: update messages POSTed to /update as Solr XML, admin commands sent as GET.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SolrNet.Commands.Parameters;
using SolrNet.Impl;

namespace SolrNet
{
    public interface ISolrCommand
    {
        /// <summary>Runs the command on the connection and returns Solr's raw response.</summary>
        string Execute(ISolrConnection connection);
    }
}

namespace SolrNet.Commands.Parameters
{
    public class AddParameters
    {
        public int? CommitWithin { get; set; }
        public bool? Overwrite { get; set; }
    }

    public class QueryOptions
    {
        public int? Start { get; set; }
        public int? Rows { get; set; }
        public ICollection<string> Fields { get; set; } = new List<string>();
        public ICollection<ISolrQuery> FilterQueries { get; set; } = new List<ISolrQuery>();
        public IEnumerable<KeyValuePair<string, string>> ExtraParams { get; set; } = new List<KeyValuePair<string, string>>();
    }
}

namespace SolrNet.Commands
{
    /// <summary>A Solr XML update message POSTed to the core's /update handler.</summary>
    public abstract class UpdateCommand : ISolrCommand
    {
        protected abstract XElement Message();

        public string Execute(ISolrConnection connection)
        {
            return connection.Post("/update?wt=xml", Message().ToString(SaveOptions.DisableFormatting));
        }
    }

    public class AddCommand<T> : UpdateCommand
    {
        private readonly IEnumerable<T> documents;
        private readonly ISolrDocumentSerializer<T> serializer;
        private readonly AddParameters parameters;

        public AddCommand(IEnumerable<T> documents, ISolrDocumentSerializer<T> serializer, AddParameters parameters)
        {
            this.documents = documents;
            this.serializer = serializer;
            this.parameters = parameters;
        }

        protected override XElement Message()
        {
            var add = new XElement("add", documents.Select(serializer.Serialize));
            if (parameters?.CommitWithin != null)
                add.SetAttributeValue("commitWithin", parameters.CommitWithin.Value);
            if (parameters?.Overwrite != null)
                add.SetAttributeValue("overwrite", parameters.Overwrite.Value ? "true" : "false");
            return add;
        }
    }

    public class DeleteCommand : UpdateCommand
    {
        private readonly IEnumerable<string> ids;
        private readonly string query;

        /// <param name="ids">Unique keys to delete, or null.</param>
        /// <param name="query">A serialized query whose matches are deleted, or null.</param>
        public DeleteCommand(IEnumerable<string> ids, string query)
        {
            this.ids = ids ?? Enumerable.Empty<string>();
            this.query = query;
        }

        protected override XElement Message()
        {
            var delete = new XElement("delete", ids.Select(id => new XElement("id", id)));
            if (!string.IsNullOrEmpty(query))
                delete.Add(new XElement("query", query));
            return delete;
        }
    }

    public class CommitCommand : UpdateCommand
    {
        protected override XElement Message() => new XElement("commit");
    }

    public class OptimizeCommand : UpdateCommand
    {
        protected override XElement Message() => new XElement("optimize");
    }

    /// <summary>A GET to an admin handler (such as /admin/cores or /admin/collections) with the parameters the subclass adds.</summary>
    public abstract class AdminCommand : ISolrCommand
    {
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        protected AdminCommand(string handler)
        {
            Handler = handler;
        }

        public string Handler { get; }

        public IEnumerable<KeyValuePair<string, string>> Parameters => parameters;

        protected void AddParameter(string key, string value)
        {
            parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        public string Execute(ISolrConnection connection)
        {
            return connection.Get(Handler, parameters);
        }
    }
}

namespace SolrNet.Commands.Cores
{
    /// <summary>Core admin STATUS of one core, or of all cores when the name is null.</summary>
    public class StatusCommand : AdminCommand
    {
        public StatusCommand(string coreName = null) : base("/admin/cores")
        {
            AddParameter("action", "STATUS");
            if (!string.IsNullOrEmpty(coreName))
                AddParameter("core", coreName);
            AddParameter("wt", "xml");
        }
    }
}
