/*
 * Keeps one Show/Hide parameter per overlay in step with the plugin's cached overlay dictionary,
 * and toggles the chosen overlay. A timer reads the plugin's info and overlays JSON, which
 * TellaLia.updateInfo refreshes every 3 s. It rebuilds the list on the first pass that finds an
 * overlay object, and afterwards only when info carries an OverlaysChanged key. Each rebuild is
 * logged.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Text.Json;
    using System.Threading;

    internal class OverlayCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Fires 0.6 s after construction, then every 2 s, on thread-pool threads. syncLock keeps
        /// overlapping passes apart.
        /// </summary>
        public Timer timer;
        /// <summary>
        /// Allows one rebuild before info holds an object. It is cleared only once an overlay
        /// dictionary has been seen.
        /// </summary>
        private Boolean firstRun = true;
        private readonly Object syncLock = new Object();
        public OverlayCommand()
            : base()
        {
            timer = new Timer((_) => {
                this.getOverlays();
            }, null, TimeSpan.FromSeconds(0.6), TimeSpan.FromSeconds(2));
        }

        public void getOverlays()
        {
            lock (syncLock)
            {

                var plugin = (TellaLia)this.Plugin;
                JsonElement info = plugin.info;
                JsonElement overlays = plugin.overlays;
                if (firstRun || info.ValueKind == JsonValueKind.Object)
                {
                    if (overlays.ValueKind == JsonValueKind.Object)
                    {
                        JsonElement nothing;
                        if (firstRun || info.TryGetProperty("OverlaysChanged", out nothing))
                        {
                            firstRun = false;
                            RemoveAllParameters();
                            // Overlays arrive as an object keyed by name, not as an array, so each
                            // property is one overlay.
                            foreach (JsonProperty overlay in overlays.EnumerateObject())
                            {
                                JsonElement val, nameDoc, titleDoc;
                                // Re-reads the entry by its own name. Values that aren't objects,
                                // or that lack UUID or title, are skipped.
                                if (overlays.TryGetProperty(overlay.Name, out val) && val.ValueKind == JsonValueKind.Object)
                                {
                                    if (val.TryGetProperty("UUID", out nameDoc) && val.TryGetProperty("title", out titleDoc))
                                    {
                                        // The UUID is the action parameter that RunCommand sends,
                                        // and the title is what the user sees.
                                        AddParameter(nameDoc.GetString(), titleDoc.GetString(), "Show/Hide Overlay");
                                    }
                                }
                            }
                            ParametersChanged();
                            plugin.log.RalvodexLog("updated overlay params");
                        }
                    }
                }
            }
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            // Sends setOverlay?id=<UUID> with no action, which PlayAnimationsCommand extends with
            // action=play.
            plugin.MakeRequest("setOverlay?id=" + actionParameter);
        }
    }
}
