/*
 * Turns a dial into an input-level control for eighteen fixed audio buses, showing each bus's
 * level as its adjustment value. The first value request for a bus starts a timer that polls at
 * once and then every 3 s. Each poll copies VOLUME_ plus the upper-cased bus from the plugin's
 * shared info into a per-bus cache, where -1 stands for unknown. Turning the dial fills an unknown
 * level with getVolume, adds the ticks, clamps to 0 to 100 and sends setVolume; the reset action
 * sends setMute. One lock guards the dictionaries against the timer threads.
 */
using System;
using System.Threading;
using System.Text.Json;
using System.Collections.Generic;

namespace Loupedeck.TellaLia
{
    internal class VolumeAdjustment : PluginDynamicAdjustment
    {
        /// <summary>
        /// Holding the timers keeps them referenced so they keep firing; there is one per bus, made
        /// in GetAdjustmentValue.
        /// </summary>
        public Dictionary <string, Timer> timers;
        /// <summary>
        /// Level per bus from 0 to 100, or -1 when not known. A bus has a key here only once
        /// GetAdjustmentValue has run for it.
        /// </summary>
        public Dictionary <string, int> volumes;

        private readonly object syncLock = new object();

        public VolumeAdjustment()
            : base(hasReset: true)
        {
            // Initialize the adjustments with additional parameters.
            timers = new Dictionary <string, Timer>();
            volumes = new Dictionary <string, int>();

            // Initialize the adjustments with additional parameters.
            base.AddParameter("mic", "Primary Mic", "Input Level");
            base.AddParameter("mic2", "Secondary Mic", "Input Level");
            base.AddParameter("movie", "Movie", "Input Level");
            base.AddParameter("systemaudio", "System Audio", "Input Level");
            base.AddParameter("skype", "Skype", "Input Level");
            base.AddParameter("soundeffects", "Sound Effects", "Input Level");
            base.AddParameter("interview", "Interview", "Input Level");
            base.AddParameter("zoom", "Zoom", "Input Level");
            base.AddParameter("guest_1", "Guest 1", "Input Level");
            base.AddParameter("guest_2", "Guest 2",  "Input Level");
            base.AddParameter("guest_3", "Guest 3", "Input Level");
            base.AddParameter("guest_4", "Guest 4",  "Input Level");
            base.AddParameter("guest_5", "Guest 5", "Input Level");
            base.AddParameter("guest_6", "Guest 6", "Input Level");
            base.AddParameter("guest_7", "Guest 7", "Input Level");
            base.AddParameter("guest_8", "Guest 8", "Input Level");
            base.AddParameter("guest_9", "Guest 9", "Input Level");
            base.AddParameter("guest_10", "Guest 10", "Input Level");
        }

        /// <summary>
        /// Short names fit the dial display: mic and any unknown id give Mic, and null gives null.
        /// </summary>
        protected override string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize)
        {
            if (actionParameter == null)
            {
                    return null;
            }
            else if (string.Equals(actionParameter, "mic2"))
            {
                return "Mic 2";
            }
            else if (string.Equals(actionParameter, "movie"))
            {
                return "Movie";
            }
            else if (string.Equals(actionParameter, "systemaudio"))
            {
                return "System";
            }
            else if (string.Equals(actionParameter, "skype"))
            {
                return "Skype";
            }
            else if (string.Equals(actionParameter, "soundeffects"))
            {
                return "FX";
            }
            else if (string.Equals(actionParameter, "interview"))
            {
                return "Intrvw";
            }
            else if (string.Equals(actionParameter, "zoom"))
            {
                return "Zoom";
            }
            else if (string.Equals(actionParameter, "guest_1"))
            {
                return "Guest 1";
            }
            else if (string.Equals(actionParameter, "guest_2"))
            {
                return "Guest 2";
            }
            else if (string.Equals(actionParameter, "guest_3"))
            {
                return "Guest 3";
            }
            else if (string.Equals(actionParameter, "guest_4"))
            {
                return "Guest 4";
            }
            else if (string.Equals(actionParameter, "guest_5"))
            {
                return "Guest 5";
            }
            else if (string.Equals(actionParameter, "guest_6"))
            {
                return "Guest 6";
            }
            else if (string.Equals(actionParameter, "guest_7"))
            {
                return "Guest 7";
            }
            else if (string.Equals(actionParameter, "guest_8"))
            {
                return "Guest 8";
            }
            else if (string.Equals(actionParameter, "guest_9"))
            {
                return "Guest 9";
            }
            else if (string.Equals(actionParameter, "guest_10"))
            {
                return "Guest 10";
            }

            return "Mic";
        }

        protected override void ApplyAdjustment(string actionParameter, int ticks)
        {
            TellaLia p = (base.Plugin as TellaLia);
            int volume;

            lock(syncLock)
            {
                // An unknown level is first read from the app with getVolume, and the first
                // element of the reply array is parsed as an integer.
                if (volumes[actionParameter] == -1)
                {
                    var getVolume = p.MakeRequest("getVolume?bus=" + actionParameter);

                    if (getVolume.ValueKind == JsonValueKind.Array && getVolume.GetArrayLength() > 0)
                    {
                        // int.Parse throws on non-numeric text, unlike the TryParse used in
                        // update.
                        volumes[actionParameter] = int.Parse(getVolume[0].GetString());
                    }
                }

                // For example, 98 plus 5 ticks gives 103, clamped to 100, and 4 minus 6 gives -2,
                // clamped to 0.
                volumes[actionParameter] = volumes[actionParameter] + ticks;

                if (volumes[actionParameter] > 100)
                {
                    volumes[actionParameter] = 100;
                }
                else if (volumes[actionParameter] < 0)
                {
                    volumes[actionParameter] = 0;
                }
                volume = volumes[actionParameter];
            }

            // Sent outside the lock with the level taken inside it, so a poll that marks the level
            // unknown meanwhile neither waits for the app nor changes what is sent.
            _ = p.MakeRequest("setVolume?bus=" + actionParameter + "&volume=" + volume.ToString());

            // Clearing the shared info makes the next poll of each bus take update's else branch.
            // The level becomes -1 and shows --, and the next turn reads it again, unless fresh
            // info has been stored first.
            p.info = default;
            base.ActionImageChanged(actionParameter);
        }

        public void update(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // For example, systemaudio reads VOLUME_SYSTEMAUDIO, whose value arrives as a string.
            string key = "VOLUME_" + actionParameter.ToUpper();

            lock(syncLock)
            {
                if (p.info.ValueKind == JsonValueKind.Object && p.info.TryGetProperty(key, out JsonElement found))
                {
                    // Unparseable text leaves the cached level as it was.
                    if (int.TryParse(found.GetString(), out int volume))
                    {
                        if (volume != volumes[actionParameter])
                        {
                            volumes[actionParameter] = volume;
                            base.ActionImageChanged(actionParameter);
                        }
                    }
                }
                else
                {
                    // A missing key or unset info marks the level unknown and redraws on every
                    // such poll, even when it was already -1.
                    volumes[actionParameter] = -1;
                    base.ActionImageChanged(actionParameter);
                }
            }
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // The reset action mutes or unmutes through the same setMute bus id as the mute
            // buttons; the cached level is left alone.
            _ = p.MakeRequest("setMute?bus=" + actionParameter);

            base.ActionImageChanged(actionParameter);
        }

        protected override string GetAdjustmentValue(string actionParameter)
        {
            lock(syncLock)
            {
                if (!timers.ContainsKey(actionParameter))
                {
                    // A due time of 0 starts polling at once; until a poll finds a level, the -1
                    // set below makes the value read --.
                    timers[actionParameter] = new Timer((_) =>
                    {
                        update(actionParameter);
                    }, null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(3));
                    volumes[actionParameter] = -1;
                }

                if (!volumes.ContainsKey(actionParameter) || volumes[actionParameter] == -1)
                {
                    return "--";
                }

                // Plain integer text such as 42, with no unit.
                return volumes[actionParameter].ToString();
            }
        }
    }
}
