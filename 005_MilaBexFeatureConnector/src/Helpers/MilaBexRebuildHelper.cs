using System;
using System.Globalization;

namespace MilaBex.Feature.Connector.Helpers
{
    /// <summary>
    /// Holds the timestamp of the rebuild in progress. Each document the rebuild adds carries it in rebuildtimestamp_t,
    /// so the documents of earlier rebuilds can be told apart and deleted afterwards.
    /// </summary>
    public static class MilaBexRebuildHelper
    {
        private static string _RebuildTimestamp;

        /// <summary>
        /// Starts a rebuild with a new timestamp: the UTC ticks, digits only, so it is a single term in a Solr query.
        /// </summary>
        public static void StartRebuild()
        {
            _RebuildTimestamp = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The timestamp of the rebuild in progress, or null when no rebuild runs.
        /// </summary>
        public static string GetRebuildTimestamp()
        {
            return _RebuildTimestamp;
        }

        /// <summary>
        /// Ends the rebuild; documents added afterwards carry no timestamp.
        /// </summary>
        public static void FinishRebuild()
        {
            _RebuildTimestamp = null;
        }
    }
}
