/*
 * Keeps a dynamic command's parameters matched to the profiles the plugin holds, with one button
 * per profile that asks the app to switch to it. A timer calls getProfiles every 2.5 s after a 0.8
 * s delay. The rebuild reads the plugin's shared info and profiles elements, runs once at start,
 * and later runs only when info has a ProfilesChanged property.
 */
using System;
using System.Threading;
using System.Text.Json;

namespace Loupedeck.TellaLia
{
    internal class ProfileCommand : PluginDynamicCommand
    {
        public Timer timer = null;

        /// <summary>
        /// Only a rebuild clears this, so each tick retries while profiles is not yet an object.
        /// </summary>
        private bool firstRun = true;
        /// <summary>
        /// Timer callbacks run on pool threads and may overlap, so rebuilds are serialized on this
        /// lock.
        /// </summary>
        private readonly object syncLock = new object();

        public ProfileCommand() : base()
        {
            timer = new Timer((_) =>
            {
                getProfiles();
            }, null, TimeSpan.FromSeconds(0.8), TimeSpan.FromSeconds(2.5));
        }

        public void getProfiles()
        {
            lock(syncLock)
            {
                TellaLia p = (base.Plugin as TellaLia);
                JsonElement info = p.info;
                JsonElement dict = p.profiles;

                if (firstRun || info.ValueKind == JsonValueKind.Object)
                {
                    if (dict.ValueKind == JsonValueKind.Object)
                    {
                        if (firstRun || info.TryGetProperty("ProfilesChanged", out _))
                        {
                            firstRun = false;
                            base.RemoveAllParameters();

                            if (dict.TryGetProperty("items", out JsonElement array))
                            {
                                foreach (JsonElement element in array.EnumerateArray())
                                {
                                    if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("UUID", out JsonElement uuid) && element.TryGetProperty("title", out JsonElement title))
                                    {
                                        // The UUID becomes the parameter that RunCommand appends
                                        // to setProfile?id=. Items missing a UUID or a title are
                                        // skipped.
                                        base.AddParameter(uuid.GetString(), title.GetString(), "Pick Profile");
                                    }
                                }
                            }

                            base.ParametersChanged();

                            p.log.RalvodexLog("updated profile params");
                        }
                    }
                }
            }
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setProfile?id=" + actionParameter);
        }
    }
}
