/*
 * Rule action holding a Model value. Apply only logs it at debug level, while SearchModelFetcher
 * reads Model straight from the first action of a matching rule.
 */
namespace MilaBex.Foundation.Core.RuleExpressions
{
    using Sitecore.Diagnostics;
    using Sitecore.Rules;
    using Sitecore.Rules.Actions;

    public class SetSearchModelAction<T> : RuleAction<T> where T : RuleContext
    {
        public string Model { get; set; }

        public override void Apply(T ruleContext)
        {
            Log.Debug("MilaBex: The following Relevance Model is being used: " + this.Model, this);
        }
    }
}
