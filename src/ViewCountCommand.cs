/*
 * Shows the app's viewer count as a button label and does nothing when pressed. The first
 * display-name request starts a 3 s timer. Its update copies Viewers from the plugin's shared info
 * into title, falls back to 0 when the value is absent, and asks the host to redraw on change.
 */
using System;
using System.Threading;
using System.Text.Json;

namespace Loupedeck.TellaLia
{
    internal class ViewCountCommand : PluginDynamicCommand
    {
        public string title = null;
        public Timer timer = null;

        public ViewCountCommand() : base("Viewer Count", "Display current viewer count.", "Control")
        {
        }

        protected override void RunCommand(string actionParameter)
        {
            // no command
        }

        protected override string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize)
        {
            if (timer == null)
            {
                timer = new Timer((_) =>
                {
                    update(actionParameter);
                }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));

                title = "0";
            }

            // Only the exact text 1 takes the singular, so 0 gives 0 Viewers and 12 gives 12
            // Viewers, each on two lines.
            if (!string.Equals("1", title))
            {
                return title + "\nViewers";
            }
            else
            {
                return "1\nViewer";
            }
        }

        public void update(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            if (p.info.ValueKind == JsonValueKind.Object && p.info.TryGetProperty("Viewers", out JsonElement found))
            {
                string text = found.GetString();

                if (!string.Equals(text, title))
                {
                    title = text;
                    base.ActionImageChanged(actionParameter);
                }
            }
            else
            {
                // This branch also runs after another command resets the shared info, so the count
                // reads 0 until info is stored again.
                if (!string.Equals("0", title))
                {
                    title = "0";
                    base.ActionImageChanged(actionParameter);
                }
            }
        }
    }
}
