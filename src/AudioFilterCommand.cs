/*
 * Keeps this command's list of audio-filter toggles in step with the filter list the plugin
 * caches, and sends a toggle for the chosen filter. A timer reads the plugin's info and
 * audiofilters JSON, which TellaLia.updateInfo refreshes on its own 3-second poll. It rebuilds the
 * parameter list only on the first pass that finds a filter list, or later when info carries an
 * AudioFiltersChanged key.
 */
namespace Loupedeck.TellaLia
{
    using System;
    using System.Text.Json;
    using System.Threading;

    internal class AudioFilterCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Fires 0.8 s after construction, then every 2.5 s, on thread-pool threads.
        /// </summary>
        public Timer timer;
        /// <summary>
        /// Lets the first rebuild happen before info holds an object, as soon as a filter list
        /// exists.
        /// </summary>
        private Boolean firstRun = true;
        /// <summary>
        /// Passes can overlap when one runs longer than the period, so getFilters holds this lock
        /// for the whole rebuild.
        /// </summary>
        private readonly Object syncLock = new Object();
        public AudioFilterCommand()
            : base()
        {
            timer = new Timer((_) => {
                this.getFilters();
            }, null, TimeSpan.FromSeconds(0.8), TimeSpan.FromSeconds(2.5));
        }

        public void getFilters()
        {
            lock (syncLock)
            {

                var plugin = (TellaLia)this.Plugin;
                // Copies the two cached values once, so the checks below see one consistent
                // snapshot even if updateInfo replaces them meanwhile.
                JsonElement info = plugin.info;
                JsonElement filters = plugin.audiofilters;
                if (firstRun || info.ValueKind == JsonValueKind.Object)
                {
                    if (filters.ValueKind == JsonValueKind.Object)
                    {
                        JsonElement thisDoc;
                        if (firstRun || info.TryGetProperty("AudioFiltersChanged", out thisDoc))
                        {
                            // Cleared only here, so it stays set until a filter list with an
                            // object shape has arrived.
                            firstRun = false;
                            // Starting from empty drops filters that were removed or renamed.
                            // Items lacking UUID or title are skipped.
                            RemoveAllParameters();
                            if (filters.TryGetProperty("items", out thisDoc))
                            {
                                foreach (JsonElement item in thisDoc.EnumerateArray())
                                {
                                    if (item.ValueKind == JsonValueKind.Object)
                                    {
                                        JsonElement uuidDoc, titleDoc;
                                        if (item.TryGetProperty("UUID", out uuidDoc) && item.TryGetProperty("title", out titleDoc))
                                        {
                                            // The UUID becomes the action parameter that
                                            // RunCommand sends back, and the title is the shown
                                            // name.
                                            AddParameter(uuidDoc.GetString(), titleDoc.GetString(), "Toggle Audio Filter");
                                        }
                                    }
                                }
                            }
                            ParametersChanged();
                        }
                    }
                }
            }
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            // The parameter is appended as-is. A filter with UUID X sends setAudioFilter?id=X.
            plugin.MakeRequest("setAudioFilter?id=" + actionParameter);
        }
    }
}
