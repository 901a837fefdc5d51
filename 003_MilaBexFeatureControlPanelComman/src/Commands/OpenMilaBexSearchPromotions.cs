/*
 * Sitecore shell command that opens the relevance models view of the external search dashboard in
 * a new tab.
 */
using Sitecore;
using Sitecore.Diagnostics;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web;
using Sitecore.Web.UI.Sheer;

namespace MilaBex.Feature.ControlPanel.Commands
{
    public class OpenMilaBexSearchPromotions : Command
    {
        public override void Execute(CommandContext context)
        {
            // Relies on the current Sheer client page to carry the script.
            var clientPage = Context.ClientPage;
            clientPage.ClientResponse.Eval("window.open('https://searchstudio.milabex.com/#/relevance-models', '_blank');");
        }
    }
}
