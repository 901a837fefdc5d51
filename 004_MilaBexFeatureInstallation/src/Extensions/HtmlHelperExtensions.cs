using System;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Web.Routing;

namespace MilaBex.Feature.Installation.Extensions
{
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// Renders a property's value as text inside a span; a null value gives an empty span.
        /// </summary>
        public static MvcHtmlString SpanFor<TModel, TProperty>(this HtmlHelper<TModel> helper, Expression<Func<TModel, TProperty>> expression,
            object htmlAttributes = null)
        {
            // The expression is compiled on every call, and a null model throws unless the
            // expression ignores its argument.
            Func<TModel, TProperty> deleg = expression.Compile();
            TProperty propValue = deleg(helper.ViewData.Model);

            var tag = new TagBuilder("span");
            tag.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            if (propValue != null)
            {
                // SetInnerText HTML-encodes the value.
                tag.SetInnerText(propValue.ToString());
            }

            return MvcHtmlString.Create(tag.ToString());
        }
    }
}
