/*
 * A button that toggles preview mode and labels itself with the mode it would switch to, using the
 * PreviewMode value in the plugin's cached info. A press sends setPreviewMode, then after 0.25 s
 * forces an info refresh. A timer, started on the first name request, re-reads the value every 3
 * s.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Threading.Tasks;
    using System.Text.Json;
    using System.Threading;

    internal class PreviewModeCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Holds the raw PreviewMode string, not a display label. It is null until the first read.
        /// </summary>
        public string title;
        public Timer timer;

        public PreviewModeCommand() : base(displayName: "Preview Mode",
                                        description: "Toggle between live mode and preview mode.",
                                        groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setPreviewMode");
            // The delay gives the app time to switch modes before the refresh, which runs on a
            // thread-pool thread.
            Task.Delay(TimeSpan.FromSeconds(0.25)).ContinueWith(t => this.forceUpdate(actionParameter));
        }

        public void forceUpdate(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            plugin.updateInfo();
            update(actionParameter);
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            if (timer == null)
            {
                // Created lazily here, not in an image request, and it captures that call's
                // actionParameter.
                timer = new Timer((_) => {
                    update(actionParameter);
                }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
            }
            // Only the exact string yes shows Live Mode. Null before the first read, or any other
            // value, shows Preview Mode.
            if (! string.Equals(title, "yes"))
            {
                return "Preview Mode";
            } else
            {
                return "Live Mode";
            }
        }

        public void update(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            JsonElement thisDoc;
            if (plugin.info.ValueKind == JsonValueKind.Object && plugin.info.TryGetProperty("PreviewMode", out thisDoc))
            {
                string newTitle = thisDoc.GetString();
                // Signals a change only when the value differs, so steady polling causes no
                // redraw.
                if (!string.Equals(newTitle, title))
                {
                    title = newTitle;
                    ActionImageChanged(actionParameter);
                }
            }
        }
    }
}
