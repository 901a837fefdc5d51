using MilaBex.Foundation.Core.Models;
using MilaBex.Foundation.Core.RuleExpressions;
using Sitecore;
using Sitecore.Mvc.Presentation;
using Sitecore.Rules;
using System.Linq;
using System.Xml.Linq;

namespace MilaBex.Foundation.Core.Fetchers
{
    using Sitecore.Diagnostics;

    public class SearchModelFetcher : ISearchModelFetcher
    {
        /// <summary>
        /// An explicit SearchModel field value wins. Otherwise the first rule in
        /// SearchModelDefinition that matches and has actions decides. Returns null when neither
        /// gives a model.
        /// </summary>
        public string GetSearchModel()
        {
            var datasourceItem = GetDatasourceItem();
            if (datasourceItem != null)
            {
                if (datasourceItem.Fields["SearchModel"] != null && !string.IsNullOrEmpty(datasourceItem.Fields["SearchModel"].Value))
                {
                    return datasourceItem.Fields["SearchModel"].Value;
                }
                if (datasourceItem.Fields["SearchModelDefinition"] != null)
                {
                    string rule = datasourceItem.Fields["SearchModelDefinition"].Value;
                    if (string.IsNullOrEmpty(rule)) return null;
                    // The field must hold rule XML; malformed XML throws.
                    RuleList<RuleContext> rules = RuleFactory.ParseRules<RuleContext>(datasourceItem.Database, XElement.Parse(rule));
                    var ruleContext = new RuleContext
                    {
                        Item = datasourceItem
                    };
                    foreach (Rule<RuleContext> r in rules.Rules)
                    {

                        if (r.Evaluate(ruleContext) && r.Actions.Any())
                        {
                            // Only the first action is used. If it is of another type the cast
                            // gives null and so does the model.
                            var action = r.Actions.First() as SetSearchModelAction<RuleContext>;
                            return action?.Model;
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Names of the fields that fill the result template, from the same item as the search model.
        /// </summary>
        public ResultTemplateFields GetResultTemplateFields()
        {
            var datasourceItem = GetDatasourceItem();
            return new ResultTemplateFields
            {
                TitleField = datasourceItem?.Fields["TitleField"]?.Value,
                UrlField = datasourceItem?.Fields["UrlField"]?.Value,
                RibbonField = datasourceItem?.Fields["RibbonField"]?.Value,
                PathsField = datasourceItem?.Fields["PathsField"]?.Value,
                DateField = datasourceItem?.Fields["DateField"]?.Value
            };
        }

        /// <summary>
        /// The core name the page overrides the resolved index with; empty when none is set.
        /// </summary>
        public string GetOverrideCoreIndexName()
        {
            return GetDatasourceItem()?.Fields["OverrideCoreIndexName"]?.Value ?? string.Empty;
        }

        private Sitecore.Data.Items.Item GetDatasourceItem()
        {
            // Throws when there is no rendering context.
            string datasourceID = RenderingContext.CurrentOrNull.Rendering.DataSource;
            // A missing or unresolvable datasource falls back to the context item.
            return Context.Database.GetItem(datasourceID) ?? Context.Item;
        }
    }
}
