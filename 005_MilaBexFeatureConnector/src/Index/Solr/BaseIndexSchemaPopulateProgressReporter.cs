using Sitecore.ContentSearch;
using System;

namespace MilaBex.Feature.Connector.Index.Solr
{
    /// <summary>
    /// Represents the action to report update of the index schema populate progress.
    /// </summary>
    public abstract class BaseIndexSchemaPopulateProgressReporter
    {
        /// <summary>
        /// Updates the progress of the index with the specified status.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="status">The status. See <see cref="SchemaPopulateStates"/>.</param>
        public abstract void UpdateIndexProgress(ISearchIndex index, string status);

        /// <summary>
        /// Updates the error of the index during schema populate.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="exception">The exception.</param>
        public abstract void UpdateIndexProgress(ISearchIndex index, Exception exception);

        /// <summary>
        /// Returns the current index schema populate progress.
        /// </summary>
        /// <returns>A <see cref="SchemaPopulateProgress"/> object.</returns>
        public abstract SchemaPopulateProgress GetCurrentProgress();
    }
}
