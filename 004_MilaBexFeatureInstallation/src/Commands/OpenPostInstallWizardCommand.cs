/*
 * Sitecore shell command that, when executed, opens the MilaBexPostInstallWizard control as a
 * modal dialog; the command context argument is not used.
 */
using Sitecore;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;

namespace MilaBex.Feature.Installation.Commands
{
    public class OpenPostInstallWizardCommand : Command
    {
        protected string ControlUri => "control:MilaBexPostInstallWizard";

        public override void Execute(CommandContext p_Context)
        {
            ClientResponse clientResponse = Context.ClientPage.ClientResponse;
            ClientCommand clientCmd = clientResponse.ShowModalDialog(UIUtil.GetUri(this.ControlUri));
            // The dialog command is broadcast to the frame named "Shell", so the modal is shown
            // there.
            clientResponse.Broadcast(clientCmd, "Shell");
        }
    }
}
