/*
 * Forwards schema populate progress to the ProgressReporter carried by PopulateManagedSchemaArgs,
 * reaching the property and its UpdateIndexProgress overloads through reflection; both public and
 * non-public instance properties are searched. Each step returns silently when the property, its
 * value or a matching method is absent, so a missing reporter leaves progress unrecorded without
 * an error.
 */
using Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema;
using System;
using System.Reflection;
using Sitecore.ContentSearch;

namespace MilaBex.Feature.Connector.Processors
{
    public static class PopulateManagedSchemaHelper
    {
        public static void UpdateIndexProgress(PopulateManagedSchemaArgs args, ISearchIndex index, string state)
        {
            var prop = args.GetType().GetProperty("ProgressReporter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (prop != null)
            {
                var value = prop.GetValue(args);
                if (value != null)
                {
                    // The overload is looked up by the runtime types of the index and the state
                    // string, and is called with those same two arguments.
                    MethodInfo method = value.GetType().GetMethod("UpdateIndexProgress", new[] { index.GetType(), state.GetType() });
                    if (method != null)
                    {
                        method.Invoke(value, new object[] { index, state });
                    }
                }
            }
        }

        public static void UpdateIndexProgress(PopulateManagedSchemaArgs args, ISearchIndex index, Exception exception)
        {

            var prop = args.GetType().GetProperty("ProgressReporter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (prop != null)
            {
                var value = prop.GetValue(args);
                if (value != null)
                {
                    // Here the second parameter type is the exception's runtime type.
                    MethodInfo method = value.GetType().GetMethod("UpdateIndexProgress", new[] { index.GetType(), exception.GetType() });
                    if (method != null)
                    {
                        method.Invoke(value, new object[] { index, exception });
                    }
                }
            }

        }

    }
}
