/*
 * A button that pauses or resumes recording. Its icon is named directly by the PauseButtonLabel
 * value in the plugin's cached info. A press sends setClickPause and, after 0.25 s, forces an info
 * refresh. A timer, started on the first icon request, re-reads the label every 3 s and redraws
 * only when it changes.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Threading.Tasks;
    using System.Reflection;
    using System.Text.Json;
    using System.Threading;

    internal class PauseCommand : PluginDynamicCommand
    {
        /// <summary>
        /// The current label, which is used as the image name. Pause is the starting value.
        /// </summary>
        public string title;
        public Timer timer;

        public PauseCommand() : base(displayName: "Pause",
                                        description: "Pause or resume recording",
                                        groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setClickPause");
            // The delay gives the app time to switch state before the refresh. The continuation
            // runs on a thread-pool thread.
            Task.Delay(TimeSpan.FromSeconds(0.25)).ContinueWith(t => this.forceUpdate(actionParameter));
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            // Returns a single space instead of the default name, so no text label is shown.
            return " ";
        }

        public void forceUpdate(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            // Fetches fresh info now instead of waiting for the plugin's 3-second poll.
            plugin.updateInfo();
            update(actionParameter);
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            if (timer == null)
            {
                // Created lazily on the first image request. It captures that call's
                // actionParameter for all later updates.
                timer = new Timer((_) => {
                    update(actionParameter);
                }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
                title = "Pause";
            }
            // Every label the app can send needs an embedded PNG of the same name. For example, a
            // label Resume loads Images.Resume.png.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                            "Loupedeck.TellaLia.Images." + title + ".png");
        }

        public void update(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            JsonElement thisDoc;
            if (plugin.info.ValueKind == JsonValueKind.Object && plugin.info.TryGetProperty("PauseButtonLabel", out thisDoc))
            {
                string newTitle = thisDoc.GetString();
                // Comparing first avoids a redraw on every poll when the label is steady.
                if (!string.Equals(newTitle, title))
                {
                    title = newTitle;
                    ActionImageChanged(actionParameter);
                }
            }
        }
    }
}
