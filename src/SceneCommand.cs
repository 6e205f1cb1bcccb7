/*
 * Mirrors the plugin's scenes object into this command's parameters, so each listed scene can be
 * run from a button. A timer calls getScenes every 2 s after a 0.5 s delay. Under a lock, it
 * rebuilds the list on the first pass that finds scenes loaded, and afterwards only when the
 * shared info reports ScenesChanged. Pressing a button sends setScene with that scene's UUID.
 */
using System;
using System.Threading;
using System.Text.Json;

namespace Loupedeck.TellaLia
{
    internal class SceneCommand : PluginDynamicCommand
    {
        public Timer timer;

        private readonly object syncLock = new object();
        private bool firstRun = true;

        public SceneCommand() : base()
        {
            timer = new Timer((_) =>
            {
                getScenes();
            }, null, TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(2));
        }

        public void getScenes()
        {
            lock(syncLock)
            {
                TellaLia p = (base.Plugin as TellaLia);
                JsonElement info = p.info;
                JsonElement dict = p.scenes;

                if (firstRun || info.ValueKind == JsonValueKind.Object)
                {
                    if (dict.ValueKind == JsonValueKind.Object)
                    {
                        // On the first pass, info may still be unset; only the scenes object
                        // itself has to be present.
                        if (firstRun || info.TryGetProperty("ScenesChanged", out _))
                        {
                            firstRun = false;
                            base.RemoveAllParameters();

                            // Each property of the scenes object is one scene; its name is used
                            // only to look the value up.
                            foreach (JsonProperty jsonProperty in dict.EnumerateObject())
                            {
                                if (dict.TryGetProperty(jsonProperty.Name, out JsonElement item))
                                {
                                    if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("UUID", out JsonElement uuid) && item.TryGetProperty("title", out JsonElement title))
                                    {
                                        // Scenes with no Group property are added. A scene with
                                        // Group is added only if it also has AutoGroup, so an item
                                        // holding UUID, title and Group alone is left out.
                                        if (!item.TryGetProperty("Group", out _) || item.TryGetProperty("AutoGroup", out _))
                                        {
                                            base.AddParameter(uuid.GetString(), title.GetString(), "Run Scene");
                                        }
                                    }
                                }
                            }

                            base.ParametersChanged();

                            p.log.RalvodexLog("updated scene params");
                        }
                    }
                }
            }
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setScene?id=" + actionParameter);
        }
    }
}
