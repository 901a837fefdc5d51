<%-- Stand-in for the host's Global.asax: adds the host's generic controller route after the module's routes (registered at boot). --%>
<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    void Application_Start()
    {
        RouteTable.Routes.MapRoute("SitecoreGeneric", "api/sitecore/{controller}/{action}");
    }
</script>
