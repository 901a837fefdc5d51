using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Sitecore.Diagnostics;
using Sitecore.Abstractions;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Maintenance;
using Sitecore.ContentSearch.Utilities;

namespace MilaBex.Feature.Connector.SitecoreHelpers
{

    /// <summary>
    /// Action runner that runs multithreaded.
    /// </summary>
    /// <typeparam name="T">The type of items.</typeparam>
    public class ParallelActionRunner<T> : ActionRunner<T>
    {
        /// <summary>
        /// Zero means no explicit limit; see GetParallelOptions.
        /// </summary>
        private readonly int _maxDegreeOfParallelism;

        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// Parses with the invariant culture so a configured value such as "4" is read the same on
        /// every server locale; a non-numeric string throws FormatException.
        /// </summary>
        public ParallelActionRunner(string maxDegreeOfParallelism)
            : this(int.Parse(maxDegreeOfParallelism, CultureInfo.InvariantCulture)) { }
        public ParallelActionRunner(int maxDegreeOfParallelism)
            : this(maxDegreeOfParallelism, ContentSearchManager.Locator.GetInstance<IndexTaskSchedulerFactory>(), ContentSearchManager.Locator.GetInstance<BaseLog>())
        {
        }

        private readonly ParallelDisabledSecurityProxy _parallelDisabledSecurityProxy = new ParallelDisabledSecurityProxy();


        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelActionRunner{T}"/> class.
        /// </summary>
        /// <param name="maxDegreeOfParallelism">The maximum threads to run the action on.</param>
        /// <param name="taskSchedulerFactory">The task scheduler factory.</param>
        /// <param name="log">The log.</param>
        internal ParallelActionRunner(int maxDegreeOfParallelism, IndexTaskSchedulerFactory taskSchedulerFactory, BaseLog log)
            : base(log)
        {
            // Zero is accepted despite the message; only negative values fail.
            Assert.ArgumentCondition(maxDegreeOfParallelism >= 0, nameof(maxDegreeOfParallelism), "The value must be a positive number.");
            Assert.ArgumentNotNull(taskSchedulerFactory, nameof(taskSchedulerFactory));

            this._maxDegreeOfParallelism = maxDegreeOfParallelism;
            // The scheduler is created once per runner and reused for every Execute call.
            this._taskScheduler = taskSchedulerFactory.GetTaskScheduler(this._maxDegreeOfParallelism);
        }

        /// <summary>
        /// Performs an action on a collection of items.
        /// </summary>
        /// <param name="items">The items to perform the action on.</param>
        /// <param name="itemAction">The item action.</param>
        public override void Execute(IReadOnlyCollection<T> items, Action<T> itemAction)
        {
            Assert.ArgumentNotNull(items, nameof(items));
            Assert.ArgumentNotNull(itemAction, nameof(itemAction));
            
			var parallelOptions = this.GetParallelOptions();
			// Each item goes through ExecuteSafe, so one failing item does not stop the rest from
			// running.
			this._parallelDisabledSecurityProxy.ForEach(items, parallelOptions, item => this.ExecuteSafe(item, itemAction));
        }

        private ParallelOptions GetParallelOptions()
        {
            var parallelOptions = new ParallelOptions
            {
                TaskScheduler = this._taskScheduler
            };

            // MaxDegreeOfParallelism is left at its default (-1, unlimited) when the value is
            // zero, so the scheduler alone bounds concurrency.
            if (this._maxDegreeOfParallelism > 0)
                parallelOptions.MaxDegreeOfParallelism = this._maxDegreeOfParallelism;

            return parallelOptions;
        }
    }
}
