using System;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.ContentSearch.Pipelines.CleanUp;
using Sitecore.ContentSearch.Pipelines.IndexingFilters;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Events;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.Diagnostics;
using MilaBex.Feature.Connector.Provider;
using Sitecore.ContentSearch.Linq.Common;
using Sitecore.ContentSearch.Abstractions;
using Sitecore.Abstractions;

namespace MilaBex.Feature.Connector.Crawler
{
    /// <summary>
    /// Handles normal index operations, including update, delete and add.
    /// </summary>
    public partial class MilaBexIndexOperations : IIndexOperations
    {
        /// <summary>The index.</summary>
        private readonly MilaBexSearchIndex index;

        /// <summary>Initializes a new instance of the <see cref="MilaBexIndexOperations"/> class.</summary>
        /// <param name="index">The index.</param>
        /// <exception cref="ArgumentNullException">Thrown when index or index.Schema parameter(s) are null.</exception>
        public MilaBexIndexOperations(MilaBexSearchIndex index)
        {
            // The index is required because the exclusion event in ApplyPermissionsThenIndex reads
            // its locator and name, and the schema is checked here so that a missing schema fails
            // at construction rather than on the first update.
            Assert.ArgumentNotNull((object)index, nameof(index));
            Assert.IsNotNull((object)index.Schema, "Index schema not available.");

            this.index = index;
        }

        /// <summary>Initializes a new instance of the <see cref="MilaBexIndexOperations"/> class.</summary>
        internal MilaBexIndexOperations()
        {
        }

        /// <summary>Updates the index entry for the item represented by the indexable</summary>
        /// <param name="indexable">The indexable whose version is to be updated</param>
        /// <param name="context">The update context.</param>
        /// <param name="indexConfiguration">The index configuration, used to determine optimizations.</param>
        public virtual void Update(
          IIndexable indexable,
          IProviderUpdateContext context,
          ProviderIndexConfiguration indexConfiguration)
        {
            Assert.ArgumentNotNull((object)indexable, nameof(indexable));
            // An update is handled as a full add of the current version, so it runs the same
            // cleanup and exclusion filters.
            this.Add(indexable, context, indexConfiguration);
        }

        /// <summary>
        /// Deletes item from index. <see cref="IIndexOperations.Delete(Sitecore.ContentSearch.IIndexable,Sitecore.ContentSearch.IProviderUpdateContext)" />
        /// </summary>
        /// <param name="indexable">The indexable.</param>
        /// <param name="context">The context.</param>
        public virtual void Delete(IIndexable indexable, IProviderUpdateContext context)
        {
            Assert.ArgumentNotNull((object)indexable, nameof(indexable));
            Assert.ArgumentNotNull((object)context, nameof(context));

            context.Delete(indexable.UniqueId);
        }

        /// <summary>
        /// Deletes item from index. <see cref="M:Sitecore.ContentSearch.IIndexOperations.Delete(Sitecore.ContentSearch.IIndexableId,Sitecore.ContentSearch.IProviderUpdateContext)" />
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="context">The context.</param>
        public virtual void Delete(IIndexableId id, IProviderUpdateContext context)
        {
            // The log call reads context.Index before the null checks below, so a null context
            // fails here with a NullReferenceException instead of the assertion message.
            Log.Info("MilaBexIndexOperations.Delete - Called for " + id + "in the index " + context.Index.Name, this);

            Assert.ArgumentNotNull((object)id, nameof(id));
            Assert.ArgumentNotNull((object)context, nameof(context));

            context.Delete(id);

            Log.Info("MilaBexIndexOperations.Delete - context.Delete - Called for " + id + "in the index " + context.Index.Name, this);
        }

        /// <summary>
        /// Deletes item from index. <see cref="M:Sitecore.ContentSearch.IIndexOperations.Delete(Sitecore.ContentSearch.IIndexableUniqueId,Sitecore.ContentSearch.IProviderUpdateContext)" />
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="context">The context.</param>
        public virtual void Delete(IIndexableUniqueId id, IProviderUpdateContext context)
        {
            // As in the other overload, context is used here before it is asserted non-null.
            Log.Info("MilaBexIndexOperations.Delete - Called for " + id + "in the index " + context.Index.Name, this);

            Assert.ArgumentNotNull((object)id, nameof(id));
            Assert.ArgumentNotNull((object)context, nameof(context));

            context.Delete(id);

            Log.Info("MilaBexIndexOperations.Delete - context.Delete - Called for " + id + "in the index " + context.Index.Name, this);
        }

        /// <summary>Adds an entry to the index for the item version represented by indexing</summary>
        /// <param name="indexable">The indexable whose version is to be added to the index</param>
        /// <param name="context">The update context to be used to add the index entry.</param>
        /// <param name="indexConfiguration">The index configuration, used to determine indexing optimizations.</param>
        public virtual void Add(
          IIndexable indexable,
          IProviderUpdateContext context,
          ProviderIndexConfiguration indexConfiguration)
        {
            Assert.ArgumentNotNull((object)indexable, nameof(indexable));
            Assert.ArgumentNotNull((object)context, nameof(context));
            Assert.ArgumentNotNull((object)indexConfiguration, nameof(indexConfiguration));

            // Add goes through the cleanup and inbound filter pipelines, so a caller cannot add a
            // document that skips them.
            ApplyPermissionsThenIndex(context, indexable);
        }

        private void ApplyPermissionsThenIndex(IProviderUpdateContext context, IIndexable version)
        {
            // Both pipelines are run through the pipeline manager from the context's index, while
            // the exclusion event below uses this instance's index field.
            var corePipelineManager = context.Index.Locator.GetInstance<BaseCorePipelineManager>();
            var cleanUpArgs = new CleanUpArgs(version, context);
            // Cleanup runs first and may return a different indexable, so every later step,
            // including the exclusion check, works on the returned value.
            version = CleanUpPipeline.Run(corePipelineManager, cleanUpArgs);

            var inboundFilterArgs = new InboundIndexFilterArgs(version);
            // A true result means the inbound filters rejected the item, so no document is built
            // or sent.
            var isExcluded = InboundIndexFilterPipeline.Run(corePipelineManager, inboundFilterArgs);

            if (isExcluded)
            {
                // The exclusion event carries the index name and unique id of the cleaned-up
                // version, so listeners can tell which item was skipped.
                index.Locator.GetInstance<BaseEventManager>()
                    .RaiseEvent(new ExcludeFromIndexingEvent().WithIndexName(index.Name).WithUniqueId(version.UniqueId));
                return;
            }

            // Now do the add
            var doc = IndexVersion(version, context);

            // A null document is logged and skipped so that no null reaches AddDocument; the item
            // then gets no index entry and no exception is thrown.
            if (doc == null)
            {
                CrawlingLog.Log.Warn($"{nameof(SolrIndexOperations)} : AddItem : {nameof(IndexVersion)} produced a NULL doc for version {version.UniqueId}. Skipping.", null);
                return;
            }

            // No execution contexts are passed to the add.
            context.AddDocument(doc, (IExecutionContext[])null);
        }
    }
}
