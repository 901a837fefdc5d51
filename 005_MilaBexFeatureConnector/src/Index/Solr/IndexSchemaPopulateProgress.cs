using System;
using System.Collections.Concurrent;

namespace MilaBex.Feature.Connector.Index.Solr
{
    /// <summary>
    /// Represents the progress of the schema populate of the index.
    /// </summary>
    public class IndexSchemaPopulateProgress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndexSchemaPopulateProgress"/> class.
        /// </summary>
        public IndexSchemaPopulateProgress()
        {
            // Starts as an empty string rather than null, so readers can compare State without a
            // null check.
            State = string.Empty;
            // A concurrent queue because parallel runners can report errors for the same index at
            // once.
            Errors = new ConcurrentQueue<Exception>();
        }

        /// <summary>
        /// Gets or sets the state of the current schema populate of the index.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets the errors occurred during the schema populate of the index.
        /// </summary>
        public ConcurrentQueue<Exception> Errors { get; }
    }
}
