/*
 * Keeps schema populate progress inside the background job that runs the populate. Per-index
 * progress lives in a ConcurrentDictionary stored as the job's Options.CustomData, which must be
 * set when the job is created. Each update looks the dictionary up there and creates an entry for
 * an index on first use. The constructor rejects any job whose name is not the schema populate job
 * name, and GetCurrentProgress combines the job's status with that shared dictionary.
 */
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Diagnostics;
using Sitecore.ContentSearch.Maintenance;
using MilaBex.Feature.Connector.Index.Solr;
using System;
using System.Collections.Concurrent;
using Sitecore.Abstractions;
using Sitecore.Diagnostics;

namespace MilaBex.Feature.Connector.SitecoreHelpers
{
    /// <summary>
    /// Represents the class that encapsulates reporting of an index populate progress base on a background job.
    /// </summary>
    public class JobBasedIndexSchemaPopulateProgressReporter : BaseIndexSchemaPopulateProgressReporter
    {
        #region Fields

        /// <summary>
        /// The job owns all progress state; this reporter keeps no copy of its own.
        /// </summary>
        private readonly BaseJob _schemaPopulateJob;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobBasedIndexSchemaPopulateProgressReporter"/> class.
        /// </summary>
        /// <param name="schemaPopulateJob">The background job that performs the schema populate.</param>
        /// <exception cref="System.InvalidOperationException">
        /// If the specified job doesn't belong to the schema populate.
        /// </exception>
        public JobBasedIndexSchemaPopulateProgressReporter(BaseJob schemaPopulateJob)
        {
            Assert.ArgumentNotNull(schemaPopulateJob, nameof(schemaPopulateJob));

            // Checked before the field is set, so a reporter never exists for a job with the wrong
            // name.
            EnsureValidJob(schemaPopulateJob);

            _schemaPopulateJob = schemaPopulateJob;
        }

        #endregion

        #region BaseIndexSchemaPopulateProgressReporter members

        /// <inheritdoc/>
        public override void UpdateIndexProgress(ISearchIndex index, string status)
        {
            Assert.ArgumentNotNull(index, nameof(index));
            Assert.ArgumentNotNull(status, nameof(status));

            var indexProgress = RetrieveIndexProgress(index);

            if (indexProgress == null)
            {
                CrawlingLog.Log.Warn($"[Index={index.Name}] {nameof(JobBasedIndexSchemaPopulateProgressReporter)}: Progress cannot be stored for the index.");
                return;
            }

            // Overwrites the index's previous state, so only the latest status is kept, whereas
            // errors accumulate.
            indexProgress.State = status;

            if (CrawlingLog.Log.IsDebugEnabled)
            {
                CrawlingLog.Log.Debug($"[Index={index.Name}] {nameof(JobBasedIndexSchemaPopulateProgressReporter)}: Progress is set to the state: {status}");
            }
        }

        /// <inheritdoc/>
        public override void UpdateIndexProgress(ISearchIndex index, Exception exception)
        {
            Assert.ArgumentNotNull(index, nameof(index));
            Assert.ArgumentNotNull(exception, nameof(exception));

            var indexProgress = RetrieveIndexProgress(index);

            if (indexProgress == null)
            {
                CrawlingLog.Log.Warn($"[Index={index.Name}] {nameof(JobBasedIndexSchemaPopulateProgressReporter)}: Progress cannot be stored for the index.");
                return;
            }

            // Errors are queued rather than replaced, so every exception reported for an index
            // remains in its progress.
            indexProgress.Errors.Enqueue(exception);

            if (CrawlingLog.Log.IsDebugEnabled)
            {
                CrawlingLog.Log.Debug($"[Index={index.Name}] {nameof(JobBasedIndexSchemaPopulateProgressReporter)}: Progress is set to the error:{Environment.NewLine}{exception}");
            }
        }

        /// <inheritdoc/>
        public override SchemaPopulateProgress GetCurrentProgress()
        {
            // Builds a new snapshot on every call.
            return ConstructFromJob(_schemaPopulateJob);
        }

        #endregion

        #region Others

        private void EnsureValidJob(BaseJob schemaPopulateJob)
        {
            // Names are compared ordinally, so a difference in case alone fails the check.
            var schemaPopulateJobName = SchemaCustodian.GetJobName();

            if (!string.Equals(schemaPopulateJob.Name, schemaPopulateJobName, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("The job must belong to the index schema populate.");
            }
        }

        private IndexSchemaPopulateProgress RetrieveIndexProgress(ISearchIndex index)
        {
            var indexProgress = RetrieveIndexProgressFromJob(_schemaPopulateJob);

            // GetOrAdd makes concurrent updates for the same index share one
            // IndexSchemaPopulateProgress.
            return indexProgress.GetOrAdd(index, i => new IndexSchemaPopulateProgress());
        }

        private SchemaPopulateProgress ConstructFromJob(BaseJob schemaPopulateJob)
        {
            // The dictionary from the job is passed by reference, so Indexes reflects later
            // updates. IsCompleted, IsFailed and JobState are read once, at this call.
            var progress = new SchemaPopulateProgress(RetrieveIndexProgressFromJob(schemaPopulateJob))
            {
                IsCompleted = schemaPopulateJob.IsDone,
                IsFailed    = schemaPopulateJob.Status.Failed,
                JobState    = schemaPopulateJob.Status.State,
            };

            // Job-level exceptions are copied into the new progress's queue; a null list leaves it
            // empty.
            var exceptions = schemaPopulateJob.Status.Exceptions;

            if (exceptions == null)
            {
                return progress;
            }

            foreach (var exception in exceptions)
            {
                progress.Exceptions.Enqueue(exception);
            }

            return progress;
        }

        private ConcurrentDictionary<ISearchIndex, IndexSchemaPopulateProgress> RetrieveIndexProgressFromJob(BaseJob schemaPopulateJob)
        {
            // A missing or differently typed CustomData fails with InvalidOperationException,
            // which propagates from both UpdateIndexProgress overloads and from
            // GetCurrentProgress.
            var indexProgress = schemaPopulateJob.Options.CustomData as ConcurrentDictionary<ISearchIndex, IndexSchemaPopulateProgress>;

            if (indexProgress == null)
            {
                throw new InvalidOperationException("Cannot retrieve the current progress of the schema populate from the job.");
            }

            return indexProgress;
        }

        #endregion
    }
}
