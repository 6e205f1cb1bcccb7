/*
 * Offers a Play Animation parameter only for overlays that are movies or WebM files, taken from
 * the plugin's cached overlay dictionary. A timer rebuilds the list on the first pass that finds
 * an overlay object, and afterwards only when info carries OverlaysChanged. This uses the same
 * flag that OverlayCommand watches, so both lists rebuild on the same change. Pressing sends
 * setOverlay with action=play for the chosen UUID.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Threading;
    using System.Text.Json;

    internal class PlayAnimationsCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Fires 0.8 s after construction, then every 2 s. syncLock serialises overlapping passes
        /// on thread-pool threads.
        /// </summary>
        public Timer timer;
        private readonly Object syncLock = new Object();
        /// <summary>
        /// Allows one rebuild before info is an object. It is cleared only once an overlay
        /// dictionary exists.
        /// </summary>
        private Boolean firstRun = true;

        public PlayAnimationsCommand()
            : base()
        {
            timer = new Timer((_) => {
                this.getOverlays();
            }, null, TimeSpan.FromSeconds(0.8), TimeSpan.FromSeconds(2));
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
                            // Starting from empty drops overlays that were removed or stopped
                            // being animations.
                            RemoveAllParameters();
                            foreach (JsonProperty overlay in overlays.EnumerateObject())
                            {
                                JsonElement val, nameDoc, titleDoc, isMovieDoc, isWebMDoc;
                                if (overlays.TryGetProperty(overlay.Name, out val) && val.ValueKind == JsonValueKind.Object)
                                {
                                    // An entry needs all four keys. One missing key skips the
                                    // overlay even if it is a movie.
                                    if (val.TryGetProperty("UUID", out nameDoc) && val.TryGetProperty("title", out titleDoc) &&
                                       val.TryGetProperty("IsMovie", out isMovieDoc) && val.TryGetProperty("IsWebM", out isWebMDoc))
                                    {
                                        // Both flags must be JSON booleans, since GetBoolean
                                        // accepts only true or false. Either one being true
                                        // qualifies the overlay.
                                        if (isMovieDoc.GetBoolean() || isWebMDoc.GetBoolean())
                                        {
                                            AddParameter(nameDoc.GetString(), titleDoc.GetString(), "Play Animation");
                                        }
                                    }
                                }
                            }
                            ParametersChanged();
                            plugin.log.RalvodexLog("updated animation params");
                        }
                    }
                }
            }
        }

        protected override void RunCommand(string actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            // For UUID X this sends setOverlay?id=X&action=play.
            plugin.MakeRequest("setOverlay?id=" + actionParameter + "&action=play");
        }
    }

}
