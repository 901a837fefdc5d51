using Sitecore.Pipelines;
using System.Web.Mvc;
using System.Web.Routing;

namespace MilaBex.Feature.Installation.UI
{
    /// <summary>
    /// Pipeline processor that adds the add-on's MVC routes to the global route table when the
    /// pipeline runs.
    /// </summary>
    public class InitializeRoutes
    {
        /// <summary>
        /// Registers the necessary routes for the MVC controllers
        /// </summary>
        /// <param name="p_Args"></param>
        public void Process(PipelineArgs p_Args)
        {
            // Each route maps a fixed URL to one action on the MilaBex controller; route names
            // must stay unique in the table.
            RouteTable.Routes.MapRoute(
            name: "MilaBexConfiguration",
            url: "milabex/configuration",
            defaults: new { controller = "MilaBex", action = "Configuration", id = UrlParameter.Optional }
            );

            RouteTable.Routes.MapRoute(
            name: "MilaBexCreate",
            url: "milabex/create",
            defaults: new { controller = "MilaBex", action = "Create", id = UrlParameter.Optional }
            );

            RouteTable.Routes.MapRoute(
            name: "MilaBexEdit",
            url: "milabex/edit",
            defaults: new { controller = "MilaBex", action = "Edit", id = UrlParameter.Optional }
            );
        }
    }
}
