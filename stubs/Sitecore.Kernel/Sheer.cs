// Stand-in for Sitecore.Kernel (host): Sheer UI: the client response that records client commands, XML controls, dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Web.UI.HtmlControls;

namespace Sitecore.Web.UI.Sheer
{
    public class ClientPage
    {
        public ClientResponse ClientResponse { get; } = new ClientResponse();
    }

    /// <summary>A command for the browser: its name, its main value (script, url...) and further attributes.</summary>
    public class ClientCommand
    {
        public ClientCommand(string command, string value)
        {
            Command = command;
            Value = value;
        }
        public string Command { get; }
        public string Value { get; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public override string ToString() =>
            Command + "(" + Value + ")" + string.Concat(Attributes.Select(a => " " + a.Key + "=" + a.Value));
    }

    /// <summary>Records every client command it is given, in order, in Commands.</summary>
    public class ClientResponse
    {
        private readonly List<ClientCommand> commands = new List<ClientCommand>();
        public IReadOnlyList<ClientCommand> Commands => commands;

        private ClientCommand Add(string command, string value)
        {
            var c = new ClientCommand(command, value);
            commands.Add(c);
            return c;
        }

        public ClientCommand Eval(string script) => Add("Eval", script);
        public ClientCommand CloseWindow() => Add("CloseWindow", null);

        public ClientCommand ShowModalDialog(string url)
        {
            ClientCommand c = Add("ShowModalDialog", url);
            c.Attributes["url"] = url;
            return c;
        }

        /// <summary>Sends the command to the named frame: recorded as the command's "frame" attribute.</summary>
        public ClientCommand Broadcast(ClientCommand command, string frameName)
        {
            command.Attributes["frame"] = frameName;
            return command;
        }
    }

    /// <summary>Forwards to Context.ClientPage.ClientResponse.</summary>
    public static class SheerResponse
    {
        public static ClientCommand Eval(string script) => Context.ClientPage.ClientResponse.Eval(script);
        public static ClientCommand CloseWindow() => Context.ClientPage.ClientResponse.CloseWindow();
        public static ClientCommand ShowModalDialog(string url) => Context.ClientPage.ClientResponse.ShowModalDialog(url);
    }

    public static class UIUtil
    {
        /// <summary>"control:NAME" becomes "/sitecore/shell/default.aspx?xmlcontrol=NAME"; other values are kept.</summary>
        public static string GetUri(string uri) =>
            uri != null && uri.StartsWith("control:", StringComparison.OrdinalIgnoreCase)
                ? "/sitecore/shell/default.aspx?xmlcontrol=" + Uri.EscapeDataString(uri.Substring("control:".Length))
                : uri;
    }

    public static class ControlManager
    {
        /// <summary>The XML control file NAME.xml under the site root (name compared case-insensitively), or null.</summary>
        public static string ResolveControlFile(string name) =>
            !Directory.Exists(ConfigReader.SiteRoot) ? null
                : Directory.GetFiles(ConfigReader.SiteRoot, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Sitecore.Web.UI.HtmlControls
{
    public class Button
    {
        public string ID { get; set; }
        public event EventHandler OnClick;
        /// <summary>What the browser's click on the button does: raises OnClick.</summary>
        public void Click() => OnClick?.Invoke(this, EventArgs.Empty);
    }
}

namespace Sitecore.Web.UI.Pages
{
    /// <summary>A dialog with OK and Cancel buttons; the host calls Load() when the dialog's page loads.</summary>
    public class DialogForm
    {
        protected Button OK { get; set; } = new Button { ID = "OK" };
        protected Button Cancel { get; set; } = new Button { ID = "Cancel" };
        public Button OKButton => OK;
        public Button CancelButton => Cancel;
        public void Load() => OnLoad(EventArgs.Empty);
        protected virtual void OnLoad(EventArgs e) { }
    }
}
