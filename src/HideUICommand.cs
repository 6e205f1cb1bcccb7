/*
 * A toggle button whose icon shows whether the main window controls are hidden. A press sends
 * setHideShowUI, then after 0.25 s forces a refresh of the plugin's cached info and re-reads it. A
 * timer, started on the first icon request, re-reads the cached HidingUI value every 3 s. The icon
 * is redrawn only when the derived image name changes.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Threading.Tasks;
    using System.Reflection;
    using System.Text.Json;
    using System.Threading;

    internal class HideUICommand : PluginDynamicCommand
    {
        /// <summary>
        /// Image name without extension, HideUI or ShowUI. It stays null until the first
        /// GetCommandImage call sets it.
        /// </summary>
        public string title;
        public Timer timer;

        public HideUICommand() : base(displayName: "Hide Controls",
                                        description: "Hide or show the main window controls.",
                                        groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setHideShowUI");
            // The delay gives the app time to apply the toggle before the refresh. The
            // continuation runs on a thread-pool thread.
            Task.Delay(TimeSpan.FromSeconds(0.25)).ContinueWith(t => this.forceUpdate(actionParameter));
        }

        public void forceUpdate(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            // Fetches fresh info now instead of waiting up to 3 s for the plugin's poll.
            plugin.updateInfo();
            update(actionParameter);
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            if (timer == null)
            {
                // Created lazily on the first image request. It captures that call's
                // actionParameter for every later update.
                timer = new Timer((_) => {
                    update(actionParameter);
                }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
                title = "HideUI";
            }
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                            "Loupedeck.TellaLia.Images." + title + ".png");
        }

        public void update(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            JsonElement thisDoc;
            if (plugin.info.ValueKind == JsonValueKind.Object && plugin.info.TryGetProperty("HidingUI", out thisDoc))
            {
                string newTitle = thisDoc.GetString();
                // Only the exact string yes means hidden, so the button then offers ShowUI. Any
                // other value gives HideUI.
                if (string.Equals(newTitle, "yes"))
                {
                    newTitle = "ShowUI";
                } else
                {
                    newTitle = "HideUI";
                }
                // Comparing first means a steady state causes no redraw on each poll.
                if (!string.Equals(newTitle, title))
                {
                    title = newTitle;
                    ActionImageChanged(actionParameter);
                }
            }
        }
    }
}
