/*
 * Runs the control panel commands, the installation post step and the wizard dialog against a
 * fresh client page, then inspects what each one queued for the browser. Each control panel
 * command must queue one Eval that opens its studio page in a new tab. The post step sends a
 * message, and the wizard command then opens a modal dialog in the Shell frame.
 */
using System.Linq;
using MilaBex.Feature.ControlPanel.Commands;
using MilaBex.Feature.Installation.Commands;
using MilaBex.Feature.Installation.Controls;
using MilaBex.Feature.Installation.PostStep;
using Sitecore.Jobs.AsyncUI;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;
using Xunit;

namespace MilaBex.Tests
{
    public class ShellCommandTests
    {
        public ShellCommandTests()
        {
            TestSite.Reset();
            Sitecore.Context.ClientPage = new ClientPage();
        }

        /// <summary>
        /// Reads the client page set in the constructor, so Assert.Single proves that the action
        /// queued exactly one command.
        /// </summary>
        private static ClientCommand[] Sent => Sitecore.Context.ClientPage.ClientResponse.Commands.ToArray();

        [Theory]
        [InlineData(typeof(OpenMilaBexSearchAnalyticsCommand), "#/dashboard")]
        [InlineData(typeof(OpenMilaBexSearchConfigurationCommand), "#/search-configuration")]
        [InlineData(typeof(OpenMilaBexSearchPromotions), "#/relevance-models")]
        public void ControlPanelCommand_OpensItsStudioPageInANewTab(System.Type commandType, string page)
        {
            ((Command)System.Activator.CreateInstance(commandType)).Execute(new CommandContext());

            ClientCommand eval = Assert.Single(Sent);
            Assert.Equal("Eval", eval.Command);
            Assert.Contains("window.open('https://searchstudio.milabex.com/" + page + "', '_blank')", eval.Value);
        }

        [Fact]
        public void PostStep_AsksTheClientToOpenTheWizard_WhichOpensAsAModalDialogInTheShell()
        {
            new MilaBexInstallationPostStep().Run(null, null);
            // The post step reports through the job context, and its last message names the client
            // command that opens the wizard.
            Assert.Equal("milabex:OpenPostInstallWizard", JobContext.Messages.Last());

            new OpenPostInstallWizardCommand().Execute(new CommandContext());

            ClientCommand dialog = Assert.Single(Sent);
            Assert.Equal("ShowModalDialog", dialog.Command);
            Assert.Contains("MilaBexPostInstallWizard", dialog.Value);
            Assert.Equal("Shell", dialog.Attributes["frame"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WizardDialog_OkAndCancelCloseTheWindow(bool ok)
        {
            var form = new MilaBexWizardDialogForm();
            form.Load();
            (ok ? form.OKButton : form.CancelButton).Click();

            Assert.Equal("CloseWindow", Assert.Single(Sent).Command);
        }
    }
}
