// Stand-in for Sitecore.ContentSearch (host): property store, rebuild timer, action runners, schema populate base, logs, pipelines.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Sitecore.Abstractions;
using Sitecore.Pipelines;
using Sitecore.SecurityModel;

namespace Sitecore.ContentSearch.Maintenance
{
    public interface IIndexPropertyStore
    {
        string Get(string key);
        void Set(string key, string value);
    }

    /// <summary>An index's properties, kept in memory for the life of the process.</summary>
    public class IndexDatabasePropertyStore : IIndexPropertyStore
    {
        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Get(string key) => values.TryGetValue(key, out string value) ? value : null;
        public void Set(string key, string value) => values[key] = value;
    }

    /// <summary>Writes the rebuild's duration (ms) and end time (UTC, ISO 8601) to the property store when disposed.</summary>
    public class RebuildIndexingTimer : IDisposable
    {
        private readonly IIndexPropertyStore propertyStore;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public RebuildIndexingTimer(IIndexPropertyStore propertyStore) { this.propertyStore = propertyStore; }

        public void Dispose()
        {
            propertyStore?.Set("LastRebuildDuration", stopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture));
            propertyStore?.Set("LastRebuild", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }
    }

    public abstract class ActionRunner<T>
    {
        protected ActionRunner(BaseLog log) { Log = log; }
        protected BaseLog Log { get; }
        public abstract void Execute(IReadOnlyCollection<T> items, Action<T> itemAction);

        /// <summary>Runs the action; a failure is logged and does not escape.</summary>
        protected void ExecuteSafe(T item, Action<T> itemAction)
        {
            try { itemAction(item); }
            catch (Exception ex) { Log?.Error("The action failed for " + item, ex, this); }
        }
    }

    public class IndexTaskSchedulerFactory
    {
        /// <summary>A scheduler running at most that many tasks at once; the default scheduler for 0.</summary>
        public virtual TaskScheduler GetTaskScheduler(int maxDegreeOfParallelism) =>
            maxDegreeOfParallelism > 0 ? new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, maxDegreeOfParallelism).ConcurrentScheduler : TaskScheduler.Default;
    }

    public static class SchemaCustodian
    {
        /// <summary>The name of the job that populates index schemas.</summary>
        public static string GetJobName() => "Index_Schema_Populate";
    }
}

namespace Sitecore.ContentSearch.Maintenance.Schema
{
    public abstract class BaseIndexSchemaPopulate
    {
        public abstract void PopulateSchema(ISearchIndex index);
    }
}

namespace Sitecore.ContentSearch.Diagnostics
{
    public static class CrawlingLog
    {
        public static CrawlingLogger Log { get; } = new CrawlingLogger();
    }

    /// <summary>The crawling log: the host log with the owner left out.</summary>
    public class CrawlingLogger : BaseLog
    {
        public void Debug(string message) => Debug(message, typeof(CrawlingLog));
        public void Info(string message) => Info(message, typeof(CrawlingLog));
        public void Warn(string message) => Warn(message, typeof(CrawlingLog));
    }
}

namespace Sitecore.ContentSearch.Utilities
{
    public class ParallelDisabledSecurityProxy
    {
        public void ForEach<T>(IEnumerable<T> source, ParallelOptions options, Action<T> body) =>
            Parallel.ForEach(source, options, item =>
            {
                using (new SecurityDisabler()) body(item);
            });
    }
}

namespace Sitecore.ContentSearch.Pipelines
{
    public class SearchPipelineArgs : PipelineArgs
    {
    }
}
