// Stand-in for Sitecore.Kernel (host): rules parsed from rule XML, with conditions and actions made from definition items.
//
// Rule XML: <ruleset><rule uid="..."><conditions>CONDITION</conditions><actions><action id="{defItemId}" Model="x"/></actions></rule></ruleset>
// CONDITION is <condition id="{defItemId}" .../>, or <and>/<or> holding conditions; except="true" on any of them negates it.
// A rule without conditions is true. Conditions and actions are created from their definition item (looked up by "id"
// in the given database): its "Type" field holds "Namespace.Type, Assembly"; a generic definition ("Type`1") is closed
// over the rule context type; the element's other attributes set same-named public properties. The template
// "Rule Element" {27D06C1E-C641-4195-9479-110AE8618FAC} (built in) gives definition items that field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Rules.Actions;
using Sitecore.Rules.Conditions;

namespace Sitecore.Rules
{
    /// <summary>
    /// This stub's context carries only Item, while Sitecore's RuleContext also has parameters and
    /// abort state (IsAborted, Abort).
    /// </summary>
    public class RuleContext
    {
        public Item Item { get; set; }
    }

    public class Rule<T> where T : RuleContext
    {
        public string UniqueId { get; set; }
        public RuleCondition<T> Condition { get; set; }
        public List<RuleAction<T>> Actions { get; } = new List<RuleAction<T>>();
        public bool Evaluate(T ruleContext) => Condition == null || Condition.Evaluate(ruleContext);
    }

    /// <summary>
    /// Unlike Sitecore's RuleList, this stub has no Run method, so a caller has to evaluate each
    /// rule and apply its actions itself.
    /// </summary>
    public class RuleList<T> where T : RuleContext
    {
        public List<Rule<T>> Rules { get; } = new List<Rule<T>>();
        public int Count => Rules.Count;
    }

    public static class RuleFactory
    {
        public static RuleList<T> ParseRules<T>(Database database, XElement rules) where T : RuleContext
        {
            Assert.ArgumentNotNull(database, nameof(database));
            Assert.ArgumentNotNull(rules, nameof(rules));
            var list = new RuleList<T>();
            foreach (XElement r in rules.Elements("rule"))
            {
                var rule = new Rule<T> { UniqueId = (string)r.Attribute("uid") };
                XElement condition = r.Element("conditions")?.Elements().FirstOrDefault();
                if (condition != null) rule.Condition = ParseCondition<T>(database, condition);
                foreach (XElement a in r.Element("actions")?.Elements("action") ?? Enumerable.Empty<XElement>())
                {
                    var action = Create<RuleAction<T>, T>(database, a);
                    if (action != null) rule.Actions.Add(action);
                }
                list.Rules.Add(rule);
            }
            return list;
        }

        private static RuleCondition<T> ParseCondition<T>(Database database, XElement e) where T : RuleContext
        {
            RuleCondition<T> condition;
            string kind = e.Name.LocalName;
            if (kind == "and" || kind == "or")
                condition = new CompositeCondition<T>(kind == "and", e.Elements().Select(c => ParseCondition<T>(database, c)));
            else if (kind == "condition")
                condition = Create<RuleCondition<T>, T>(database, e) ?? new CompositeCondition<T>(false, new RuleCondition<T>[0]);
            else
                throw new InvalidOperationException("Unknown rule condition element <" + kind + ">.");
            return (string)e.Attribute("except") == "true" ? new CompositeCondition<T>(true, new[] { condition }, negate: true) : condition;
        }

        private static TBase Create<TBase, T>(Database database, XElement e) where TBase : class
        {
            string id = (string)e.Attribute("id");
            Item definition = database.GetItem(id);
            Type type = TypeUtil.Resolve(definition?["Type"]);
            if (type != null && type.IsGenericTypeDefinition) type = type.MakeGenericType(typeof(T));
            if (type == null || !typeof(TBase).IsAssignableFrom(type))
            {
                Log.Warn("Rules: no usable type for the definition item " + id + " in " + database.Name + "; left out.", typeof(RuleFactory));
                return null;
            }
            object obj = Activator.CreateInstance(type);
            foreach (XAttribute a in e.Attributes().Where(a => a.Name != "id" && a.Name != "uid" && a.Name != "except"))
            {
                PropertyInfo property = type.GetProperty(a.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanWrite && TypeUtil.TryConvert(a.Value, property.PropertyType, out object value))
                    property.SetValue(obj, value);
            }
            return (TBase)obj;
        }

        private sealed class CompositeCondition<T> : RuleCondition<T> where T : RuleContext
        {
            private readonly bool all, negate;
            private readonly List<RuleCondition<T>> parts;
            public CompositeCondition(bool all, IEnumerable<RuleCondition<T>> parts, bool negate = false)
            {
                this.all = all;
                this.negate = negate;
                this.parts = parts.ToList();
            }
            public override bool Evaluate(T ruleContext) =>
                negate ^ (all ? parts.All(p => p.Evaluate(ruleContext)) : parts.Any(p => p.Evaluate(ruleContext)));
        }
    }
}

namespace Sitecore.Rules.Actions
{
    public abstract class RuleAction<T> where T : RuleContext
    {
        public abstract void Apply(T ruleContext);
    }
}

namespace Sitecore.Rules.Conditions
{
    public abstract class RuleCondition<T> where T : RuleContext
    {
        public abstract bool Evaluate(T ruleContext);
    }

    /// <summary>True when the context item's field FieldName has the value Value.</summary>
    public class WhenFieldEquals<T> : RuleCondition<T> where T : RuleContext
    {
        public string FieldName { get; set; }
        public string Value { get; set; }
        public override bool Evaluate(T ruleContext) => ruleContext?.Item != null && ruleContext.Item[FieldName ?? ""] == (Value ?? "");
    }
}
