using System;
using System.Collections.Generic;
using Sitecore.Diagnostics;
using Sitecore.Abstractions;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Maintenance;

namespace MilaBex.Feature.Connector.SitecoreHelpers
{

	/// <summary>
	/// Action runner that runs in single thread.
	/// </summary>
	/// <typeparam name="TItem">The type of items.</typeparam>
	public class SequentialActionRunner<TItem> : ActionRunner<TItem>
	{
		/// <summary>
		/// Resolves the log through the content search locator; the internal constructor lets a log
		/// be passed in directly.
		/// </summary>
		public SequentialActionRunner()
			: base(ContentSearchManager.Locator.GetInstance<BaseLog>()) { }
		internal SequentialActionRunner(BaseLog log)
			: base(log)
		{
		}

		/// <summary>
		/// Performs an action on a collection of items.
		/// </summary>
		/// <param name="items">The items to perform the action on.</param>
		/// <param name="itemAction">The item action.</param>
		public override void Execute(IReadOnlyCollection<TItem> items, Action<TItem> itemAction)
		{
			Assert.ArgumentNotNull(items, nameof(items));
			Assert.ArgumentNotNull(itemAction, nameof(itemAction));

			// Items run in collection order on the calling thread; ExecuteSafe handles failures so
			// iteration continues past a failing item.
			foreach (var item in items)
				this.ExecuteSafe(item, itemAction);
		}
	}
}
