/*
 * Sitecore shell command that opens the external search configuration view in a new browser tab.
 */
using Sitecore;
using Sitecore.Diagnostics;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;

namespace MilaBex.Feature.ControlPanel.Commands
{
    public class OpenMilaBexSearchConfigurationCommand : Command
    {
        public override void Execute(CommandContext context)
        {
            var clientPage = Context.ClientPage;
            // The context argument is ignored, so the same page opens for any selected item.
            clientPage.ClientResponse.Eval("window.open('https://searchstudio.milabex.com/#/search-configuration', '_blank');");
        }
    }
}
