/*
 * Sitecore shell command that opens the external search analytics dashboard in a new browser tab.
 */
using MilaBex.Feature.ControlPanel;
using Sitecore;
using Sitecore.Diagnostics;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;

namespace MilaBex.Feature.ControlPanel.Commands
{
    public class OpenMilaBexSearchAnalyticsCommand : Command
    {
        public override void Execute(CommandContext context)
        {
            var clientPage = Context.ClientPage;
            // The script runs in the user's browser once this Sheer response arrives.
            clientPage.ClientResponse.Eval("window.open('https://searchstudio.milabex.com/#/dashboard', '_blank');");
        }
    }
}
