using Microsoft.Extensions.DependencyInjection;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Pipelines;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.Diagnostics;
using Sitecore.DependencyInjection;
using MilaBex.Feature.Connector.Index.Solr;
using System.Collections.Generic;

namespace MilaBex.Feature.Connector.Processors
{
    /// <inheritdoc />
    public class MilaBexPopulateManagedSchemaArgs : SearchPipelineArgs
    {
        /// <summary>Initializes a new instance of the <see cref="T:MilaBex.Feature.Connector.Processors.MilaBexPopulateManagedSchemaArgs" /> class.</summary>
        /// <param name="index">The index.</param>
        public MilaBexPopulateManagedSchemaArgs(ISearchIndex index) : this(new[] { index })
        {
            // This check runs only after the chained constructor has already wrapped index in a
            // one-element array, so a null index first becomes a collection holding null.
            Assert.ArgumentNotNull(index, nameof(index));

            // Only this constructor sets Index; the collection constructors leave it null, so
            // callers that pass several indexes should read Indexes.
            Index = index;
        }

        /// <summary>Initializes a new instance of the <see cref="T:MilaBex.Feature.Connector.Processors.MilaBexPopulateManagedSchemaArgs" /> class.</summary>
        /// <param name="indexes">The indexes.</param>
        public MilaBexPopulateManagedSchemaArgs(IReadOnlyCollection<ISearchIndex> indexes) :
            this(indexes, ServiceLocator.ServiceProvider.GetRequiredService<BaseIndexSchemaPopulateProgressReporter>())
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:MilaBex.Feature.Connector.Processors.MilaBexPopulateManagedSchemaArgs" /> class.</summary>
        /// <param name="indexes">The indexes.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        internal MilaBexPopulateManagedSchemaArgs(
  IReadOnlyCollection<ISearchIndex> indexes,
  BaseIndexSchemaPopulateProgressReporter progressReporter)
        {
            Assert.ArgumentNotNull(indexes, nameof(indexes));
            Assert.ArgumentNotNull(progressReporter, nameof(progressReporter));

            // The collection is stored as given, not copied.
            Indexes = indexes;
            ProgressReporter = progressReporter;
        }

        /// <summary>Gets the index.</summary>
        public virtual ISearchIndex Index { get; }

        /// <summary>Gets the indexes.</summary>
        public virtual IReadOnlyCollection<ISearchIndex> Indexes { get; }

        /// <summary>Gets or sets the cores.</summary>
        public virtual IEnumerable<string> Cores { get; set; }

        /// <summary>Gets or sets the solr index core map.</summary>
        /// <value>The solr index core map.</value>
        public IReadOnlyDictionary<SolrSearchIndex, string[]> SolrIndexCoreMap { get; set; }

        /// <summary>Gets the progress reporter.</summary>
        /// <value>The progress reporter.</value>
        internal BaseIndexSchemaPopulateProgressReporter ProgressReporter { get; }
    }
}
