using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using MilaBex.Feature.Connector.Index.Solr;
using MilaBex.Feature.Connector.SitecoreHelpers;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.ComputedFields;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.Data;
using Sitecore.Jobs;
using Xunit;

namespace MilaBex.Tests
{
    /// <summary>The module's computed fields as the index configuration joins them, and the indexing helpers.</summary>
    public class ComputedFieldTests
    {
        private const string Root = "/sitecore/content/Index Test";

        public ComputedFieldTests() => TestSite.Reset();

        /// <summary>The field's value for the web item, computed by the field the module's index configuration names.</summary>
        private static object Compute(string fieldName, string path)
        {
            var configuration = (ProviderIndexConfiguration)Factory.CreateObject(Factory.GetConfigNode("contentSearch/indexConfigurations/milaBexIndexConfiguration"), true);
            AbstractComputedIndexField field = configuration.ComputedIndexFields.Single(f => f.FieldName == fieldName);
            return field.ComputeFieldValue(new SitecoreIndexableItem(Database.GetDatabase("web").GetItem(path)));
        }

        [Theory]
        [InlineData(Root + "/Page One", "First page")]
        [InlineData(Root + "/Page Two", "Page Two")]
        public void ResultTitle_IsTheDisplayNameElseTheName(string path, string title) => Assert.Equal(title, Compute("ResultTitle_t", path));

        [Theory]
        [InlineData(Root + "/Page One", "/page-one")]
        [InlineData(Root + "/Data/Block", "/block")]
        [InlineData("/sitecore/media library/Index Test/Boot Photo", "/-/media/index-test/boot-photo.png")]
        public void ResultURL_IsTheUrlOnTheSiteWithTheLongestRootHoldingTheItem_OrTheMediaUrl(string path, string url) =>
            Assert.Equal(url, Compute("ResultURL_s", path));

        [Fact]
        public void RenderedContent_IsTheItemsTextThenItsDatasourcesOnce_LeavingOutIndexedRenderings() =>
            Assert.Equal("Index test | Welcome, hikers and friends | Boots for every trail.", Compute("RenderedContent_t", Root));

        [Fact]
        public void RenderedContent_WithoutADefaultDevice_IsNothing()
        {
            Database.GetDatabase("web").GetItem("/sitecore/layout/Devices/Default").Delete();

            Assert.Null(Compute("RenderedContent_t", Root));
        }

        [Fact]
        public void Runners_RunTheActionOnEveryItemPastAFailingOne()
        {
            foreach (ActionRunner<int> runner in new ActionRunner<int>[] { new SequentialActionRunner<int>(), new ParallelActionRunner<int>(2) })
            {
                var done = new ConcurrentBag<int>();
                runner.Execute(new[] { 1, 2, 3, 4 }, i => { if (i == 2) throw new InvalidOperationException(); done.Add(i); });
                Assert.Equal(new[] { 1, 3, 4 }, done.OrderBy(i => i));
            }
        }

        private static Job Run(string name, Action action, object data = null)
        {
            Job job = JobManager.Start(new JobOptions(name, "index", "shell", action, "Invoke") { CustomData = data });
            while (!job.IsDone) Thread.Sleep(10);
            return job;
        }

        [Fact]
        public void ProgressReporter_KeepsEachIndexsStateAndErrorsInThePopulateJobsData_AndReportsTheJob()
        {
            ISearchIndex index = new SolrSearchIndex("index", "core", null);
            Job job = Run(SchemaCustodian.GetJobName(), () =>
            {
                var reporter = new JobBasedIndexSchemaPopulateProgressReporter(Context.Job);
                reporter.UpdateIndexProgress(index, SchemaPopulateStates.Failed);
                reporter.UpdateIndexProgress(index, new InvalidOperationException("field"));
                throw new InvalidOperationException("job");
            }, new ConcurrentDictionary<ISearchIndex, IndexSchemaPopulateProgress>());

            SchemaPopulateProgress progress = new JobBasedIndexSchemaPopulateProgressReporter(job).GetCurrentProgress();

            Assert.True(progress.IsCompleted && progress.IsFailed);
            Assert.Equal("job", Assert.Single(progress.Exceptions).Message);
            Assert.Equal(SchemaPopulateStates.Failed, progress.Indexes[index].State);
            Assert.Equal("field", Assert.Single(progress.Indexes[index].Errors).Message);
        }

        [Fact]
        public void ProgressReporter_TakesOnlyThePopulateJob_AndFailsWithoutItsData()
        {
            Assert.Throws<InvalidOperationException>(() => new JobBasedIndexSchemaPopulateProgressReporter(Run("Other", () => { })));
            var reporter = new JobBasedIndexSchemaPopulateProgressReporter(Run(SchemaCustodian.GetJobName(), () => { }));

            var error = Assert.Throws<InvalidOperationException>(() => reporter.UpdateIndexProgress(new SolrSearchIndex("index", "core", null), "Populating"));
            Assert.Equal("Cannot retrieve the current progress of the schema populate from the job.", error.Message);
        }
    }
}
