using Sitecore.ContentSearch;
using Sitecore.Diagnostics;
using Sitecore.Jobs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MilaBex.Feature.Connector.Index.Solr
{
    /// <summary>
    /// Represents the progress of the schema populate.
    /// </summary>
    public class SchemaPopulateProgress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaPopulateProgress"/> class.
        /// </summary>
        /// <param name="indexes">The indexes processed with the populate.</param>
        public SchemaPopulateProgress(IReadOnlyDictionary<ISearchIndex, IndexSchemaPopulateProgress> indexes)
        {
            // The dictionary is held as given, not copied, so the progress reflects later
            // additions by the reporter.
            Assert.ArgumentNotNull(indexes, nameof(indexes));

            Indexes = indexes;
            // Starts empty; filled with the job's global exceptions, separate from per-index
            // errors.
            Exceptions = new ConcurrentQueue<Exception>();
        }

        /// <summary>
        /// Gets or sets the value indicating whether the schema populate is completed.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the schema populate is completed with failure.
        /// </summary>
        public bool IsFailed { get; set; }

        /// <summary>
        /// Gets or sets the state of the schema populate job.
        /// </summary>
        public JobState JobState { get; set; }

        /// <summary>
        /// Gets the indexes processed with the populate.
        /// </summary>
        public IReadOnlyDictionary<ISearchIndex, IndexSchemaPopulateProgress> Indexes { get; }

        /// <summary>
        /// Gets the global exceptions occurred during the schema populate.
        /// </summary>
        public ConcurrentQueue<Exception> Exceptions { get; }
    }
}
