using Sitecore.Diagnostics;

using System;

namespace MilaBex.Feature.Connector.SitecoreHelpers
{
    /// <summary>
    /// Helps executing actions.
    /// </summary>
    public class ExecutionHelper
    {
        /// <summary>
        /// Executes the defined action without throwing exception.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <param name="exception">The exception, if was occurred.</param>
        public static void ExecuteSafe(Action action, out Exception exception)
        {
            // The out parameter is assigned on both paths, so callers can test it for null to tell
            // success from failure.
            Assert.ArgumentNotNull(action, nameof(action));

            try
            {
                // Every exception type is caught here, including ones raised deep inside the
                // action; nothing escapes this method.
                action();
                exception = null;
            }
            catch (Exception capturedException)
            {
                exception = capturedException;
            }
        }

        /// <summary>
        /// Executes the defined function without throwing exception.
        /// </summary>
        /// <typeparam name="TResult">The result type.</typeparam>
        /// <param name="func">The function to execute.</param>
        /// <param name="exception">The exception, if was occurred.</param>
        /// <returns>
        /// A value returned from the function or <c>default(TResult)</c> if exception was occurred.
        /// </returns>
        public static TResult ExecuteSafe<TResult>(Func<TResult> func, out Exception exception)
        {
            // Same contract as the action overload, but a failure also yields default(TResult),
            // which callers cannot tell apart from a real default result without checking the
            // exception.
            Assert.ArgumentNotNull(func, nameof(func));

            try
            {
                var result = func();
                exception = null;
                return result;
            }
            catch (Exception capturedException)
            {
                exception = capturedException;
                return default(TResult);
            }
        }
    }
}
