using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MilaBex.Feature.Connector.Helpers;
using MilaBex.Feature.Connector.Index.MilaBex;
using MilaBex.Feature.Connector.Processors;
using MilaBex.Feature.Connector.SitecoreHelpers;
using Newtonsoft.Json.Linq;
using Sitecore.ContentSearch.SolrNetExtension;
using Sitecore.ContentSearch.SolrProvider.SolrNetIntegration;
using SolrNet;
using Xunit;

namespace MilaBex.Tests
{
    public class ConnectorTests
    {
        /// <summary>A Solr core seen through the connection: it answers the schema read and records what is posted.</summary>
        private class RecordingConnection : ISolrConnection
        {
            public string SchemaXml;
            public readonly List<JObject> SchemaPosts = new List<JObject>();
            public string Get(string relativeUrl, IEnumerable<KeyValuePair<string, string>> parameters) => SchemaXml;
            public string Post(string relativeUrl, string s) => throw new NotSupportedException(relativeUrl);
            public string PostStream(string relativeUrl, string contentType, Stream content, IEnumerable<KeyValuePair<string, string>> getParameters)
            {
                SchemaPosts.Add(JObject.Parse(new StreamReader(content).ReadToEnd()));
                return "<response><lst name=\"responseHeader\"><int name=\"status\">0</int><int name=\"QTime\">0</int></lst></response>";
            }
        }

        private class Populate : MilaBexPopulateFields
        {
            public void Run(string core, ISolrOperationsEx<Dictionary<string, object>> operations) => PopulateCore(core, operations);
        }

        private static string Schema(IEnumerable<string> fields) =>
            "<response><lst name=\"schema\"><str name=\"name\">c</str><str name=\"uniqueKey\">id</str>" +
            "<arr name=\"fieldTypes\"><lst><str name=\"name\">string</str><str name=\"class\">solr.StrField</str></lst></arr><arr name=\"fields\">" +
            string.Concat(fields.Select(f => "<lst><str name=\"name\">" + f + "</str><str name=\"type\">string</str></lst>")) +
            "</arr><arr name=\"dynamicFields\"><lst><str name=\"name\">*_s</str><str name=\"type\">string</str></lst></arr></lst></response>";

        private static RecordingConnection PopulateAgainst(IEnumerable<string> liveFields)
        {
            var connection = new RecordingConnection { SchemaXml = Schema(liveFields) };
            var factory = new MilaBexSolrFactory<Dictionary<string, object>>(new DefaultSolrLocator<Dictionary<string, object>>());
            new Populate().Run("core1", factory.CreateServer(connection));
            return connection;
        }

        [Fact]
        public void Populate_DeletesFieldsTheIndexDoesNotDefineAndAddsThoseTheSchemaLacks()
        {
            RecordingConnection solr = PopulateAgainst(new[] { "id", "_version_", "_indexname", "stale" });

            JObject commands = Assert.Single(solr.SchemaPosts);
            Assert.Equal("stale", (string)commands["delete-field"]["name"]);
            string[] added = commands["add-field"].Select(f => (string)f["name"]).ToArray();
            Assert.Contains("_uniqueid", added);
            Assert.DoesNotContain("_indexname", added);
            Assert.DoesNotContain("id", added);
            Assert.Equal("*_t", (string)commands["add-dynamic-field"]["name"]);
            Assert.Equal("text_general", (string)commands["add-field-type"]["name"]);
        }

        [Fact]
        public void Populate_SendsTheCommandsInBatches()
        {
            RecordingConnection solr = PopulateAgainst(new[] { "id" }.Concat(Enumerable.Range(0, 150).Select(i => "stale" + i)));

            Assert.Equal(2, solr.SchemaPosts.Count);
            Assert.Equal(100, solr.SchemaPosts[0].Properties().Sum(p => p.Value is JArray a ? a.Count : 1));
        }

        [Theory]
        [InlineData("http://admin:p%40ss@127.0.0.1/solr", "Basic YWRtaW46cEBzcw==")]
        [InlineData("http://admin:@127.0.0.1/solr", null)]
        public void Connection_TakesBasicCredentialsFromTheAddress(string address, string authorization)
        {
            var connection = new MilaBexSolrConnectionEx(address);
            Assert.Equal(authorization, connection.HttpWebRequestFactory.Create(new Uri("http://127.0.0.1/solr")).Headers["Authorization"]);
        }

        [Fact]
        public void Transformator_TurnsNamedListsIntoElementsAndStopsAtAnUnnamedOne()
        {
            XElement schemaXml = XElement.Parse(
                "<lst name='fieldType'><str name='name'>text</str><lst name='analyzer'><lst name='tokenizer'><str name='class'>std</str></lst>" +
                "<arr name='filters'><lst><str name='class'>lower</str></lst><lst><str name='class'>stop</str></lst></arr></lst>" +
                "<str>unnamed</str><str name='after'>x</str></lst>");

            XElement schema = new SolrSchemaXmlTransformator().Transform(schemaXml);

            Assert.Equal("text", schema.Element("name").Value);
            Assert.Equal("std", schema.Element("analyzer").Element("tokenizer").Element("class").Value);
            Assert.Equal(new[] { "lower", "stop" }, schema.Element("analyzer").Elements("filters").Select(f => f.Element("class").Value));
            Assert.Null(schema.Element("after"));
        }

        [Fact]
        public void ExecutionHelper_HandsBackTheResultOrTheException()
        {
            Assert.Equal(3, ExecutionHelper.ExecuteSafe(() => 3, out Exception none));
            Assert.Null(none);
            ExecutionHelper.ExecuteSafe(() => throw new InvalidOperationException("x"), out Exception caught);
            Assert.IsType<InvalidOperationException>(caught);
        }
    }
}
