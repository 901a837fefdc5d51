// Stand-in for Sitecore.ContentSearch.SolrProvider (host): the populate-schema pipeline's args and processor base, and the schema services.
using System.Collections.Generic;
using Sitecore.ContentSearch.Maintenance.Schema;
using Sitecore.ContentSearch.Pipelines;
using Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema;
using Sitecore.ContentSearch.SolrProvider.SolrConnectors;
using Sitecore.Diagnostics;
using Sitecore.Pipelines;

namespace Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema
{
    /// <summary>The index whose schema is populated; Cores holds its core.</summary>
    public class PopulateManagedSchemaArgs : SearchPipelineArgs
    {
        public PopulateManagedSchemaArgs(ISearchIndex index)
        {
            Assert.ArgumentNotNull(index, nameof(index));
            Index = index;
            Cores = index is SolrSearchIndex solrIndex ? new[] { solrIndex.Core } : new string[0];
        }

        public virtual ISearchIndex Index { get; }
        public virtual IEnumerable<string> Cores { get; set; }
    }

    public abstract class PopulateManagedSchemaProcessor
    {
        public abstract void Process(PopulateManagedSchemaArgs args);

        /// <summary>The index's connector (the index is initialized first).</summary>
        protected ISolrConnector GetSolrConnector(SolrSearchIndex index) => index.Connector;
    }

    /// <summary>Registered with the services; the project carries its own transformator.</summary>
    public class SolrSchemaXmlTransformator
    {
    }
}

namespace Sitecore.ContentSearch.SolrProvider.Schema
{
    /// <summary>Runs the pipeline contentSearch.PopulateSolrSchema for the index.</summary>
    public class PipelineBasedIndexSchemaPopulate : BaseIndexSchemaPopulate
    {
        public const string PipelineName = "contentSearch.PopulateSolrSchema";

        public override void PopulateSchema(ISearchIndex index) => CorePipeline.Run(PipelineName, new PopulateManagedSchemaArgs(index));
    }

    // The types below are only registered with the services (ContentSearchServicesConfigurator); nothing resolves them.
    public interface INamedSchemaPopulateHelperFactory
    {
    }

    public interface ISolrVersionToSchemaNameTranslator
    {
    }

    public class DefaultNamedSchemaPopulateHelperFactory : INamedSchemaPopulateHelperFactory, ISolrVersionToSchemaNameTranslator
    {
    }
}

namespace Sitecore.ContentSearch.SolrProvider.Summary
{
    // Only registered with the services; nothing resolves them.
    public interface ISolrVersionResolver
    {
    }

    public class SolrVersionResolver : ISolrVersionResolver
    {
    }
}
