/*
 * Rebuilds this command's parameters from the plugin's soundeffects object, so each sound effect
 * gets a button that plays it. A timer calls getSounds every 2 s after a 0.7 s delay. The rebuild
 * runs under a lock, once when the data first becomes an object and then whenever the shared info
 * holds SoundEffectsChanged. RunCommand passes the stored id to setSound.
 */
using System;
using System.Threading;
using System.Text.Json;

namespace Loupedeck.TellaLia
{
    internal class SoundEffectsCommand : PluginDynamicCommand
    {
        public Timer timer;

        private readonly object syncLock = new object();
        private bool firstRun = true;

        public SoundEffectsCommand() : base()
        {
            timer = new Timer((_) =>
            {
                getSounds();
            }, null, TimeSpan.FromSeconds(0.7), TimeSpan.FromSeconds(2));
        }

        public void getSounds()
        {
            lock(syncLock)
            {
                TellaLia p = (base.Plugin as TellaLia);
                JsonElement info = p.info;
                JsonElement dict = p.soundeffects;

                if (firstRun || info.ValueKind == JsonValueKind.Object)
                {
                    if (dict.ValueKind == JsonValueKind.Object)
                    {
                        if (firstRun || info.TryGetProperty("SoundEffectsChanged", out _))
                        {
                            firstRun = false;
                            // The list is cleared before refilling, so sounds no longer present
                            // disappear from the host.
                            base.RemoveAllParameters();

                            foreach (JsonProperty jsonProperty in dict.EnumerateObject())
                            {
                                if (dict.TryGetProperty(jsonProperty.Name, out JsonElement item))
                                {
                                    if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("title", out JsonElement title))
                                    {
                                        // An OrigPath starting with PRELOADED/ is itself used as
                                        // the id. Any other item falls back to its UUID, and items
                                        // with neither are skipped. Both kinds share the one Play
                                        // Sound Effect group.
                                        if (item.TryGetProperty("OrigPath", out JsonElement origpath) && origpath.GetString().StartsWith("PRELOADED/"))
                                        {
                                            base.AddParameter(origpath.GetString(), title.GetString(), "Play Sound Effect");
                                        }
                                        else if (item.TryGetProperty("UUID", out JsonElement uuid))
                                        {
                                            base.AddParameter(uuid.GetString(), title.GetString(), "Play Sound Effect");
                                        }
                                    }
                                }
                            }

                            base.ParametersChanged();

                            p.log.RalvodexLog("updated sound params");
                        }
                    }
                }
            }
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setSound?id=" + actionParameter);
        }
    }
}
