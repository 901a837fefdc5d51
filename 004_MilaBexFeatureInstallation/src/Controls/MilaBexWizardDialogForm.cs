using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;
using System;
using System.Web.UI;

namespace MilaBex.Feature.Installation.Controls
{
    /// <summary>
    /// Wizard dialog whose OK and Cancel buttons both just close the window.
    /// </summary>
    public class MilaBexWizardDialogForm : DialogForm
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Buttons may be absent from the layout, hence the null checks.
            if (OK != null) OK.OnClick += this.OnOK;
            if (Cancel != null) Cancel.OnClick += this.OnCancel;
        }

        protected virtual void OnCancel(object sender, EventArgs args)
        {
            SheerResponse.CloseWindow();
        }

        protected virtual void OnOK(object sender, EventArgs args)
        {
            SheerResponse.CloseWindow();
        }
    }
}
