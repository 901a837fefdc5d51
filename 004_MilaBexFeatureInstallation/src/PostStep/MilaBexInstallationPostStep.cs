using Sitecore.Install.Framework;
using System.Collections.Specialized;

namespace MilaBex.Feature.Installation.PostStep
{
    /// <summary>
    /// Install post step that runs once the package has been installed.
    /// </summary>
    public class MilaBexInstallationPostStep : IPostStep
    {
        /// <summary>
        /// Signals that client applications should open the post-install wizard
        /// after this installation has finished.
        /// </summary>
        /// <param name="output">An <see cref="ITaskOutput"/> interface</param>
        /// <param name="metaData">Any meta data</param>
        public void Run(ITaskOutput output, NameValueCollection metaData)
        {
            // Only sends a message to the client job context; opening the wizard is left to
            // whatever handles "milabex:OpenPostInstallWizard".
            Sitecore.Jobs.AsyncUI.JobContext.SendMessage("milabex:OpenPostInstallWizard");
        }
    }
}
