/*
 * Offers mute toggles for eighteen fixed audio buses and labels each button Mute or Unmute plus
 * the bus name. The first time the host asks for a bus's display name, that bus gets its own 3 s
 * polling timer and a cached mute flag. The timer's update reads MUTE_ plus the upper-cased bus
 * from the plugin's shared info and redraws on change. Pressing sends setMute, flips the cached
 * flag at once and clears the shared info. One lock guards both dictionaries against the timer
 * threads.
 */
using System;
using System.Threading;
using System.Text.Json;
using System.Collections.Generic;

namespace Loupedeck.TellaLia
{
    internal class ToggleMuteCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Keyed by action parameter; true means the button currently offers Unmute.
        /// </summary>
        public Dictionary <string, bool> mutes;
        /// <summary>
        /// Holding each timer here keeps it referenced; an unreferenced System.Threading.Timer can
        /// be collected and stop firing.
        /// </summary>
        public Dictionary <string, Timer> timers;

        private readonly object syncLock = new object();

        public ToggleMuteCommand() : base()
        {
            // Initialize the commands with additional parameters.
            mutes = new Dictionary <string, bool>();
            timers = new Dictionary <string, Timer>();

            // The first argument is the bus id sent to setMute and upper-cased into the MUTE_ key;
            // the second is the name shown in the host.
            base.AddParameter("mic", "Primary Mic", "Mute");
            base.AddParameter("mic2", "Secondary Mic", "Mute");
            base.AddParameter("movie", "Movie", "Mute");
            base.AddParameter("systemaudio", "System Audio", "Mute");
            base.AddParameter("skype", "Skype", "Mute");
            base.AddParameter("soundeffects", "Sound Effects", "Mute");
            base.AddParameter("interview", "Interview", "Mute");
            base.AddParameter("zoom", "Zoom", "Mute");
            base.AddParameter("guest_1", "Guest 1", "Mute");
            base.AddParameter("guest_2", "Guest 2",  "Mute");
            base.AddParameter("guest_3", "Guest 3", "Mute");
            base.AddParameter("guest_4", "Guest 4",  "Mute");
            base.AddParameter("guest_5", "Guest 5", "Mute");
            base.AddParameter("guest_6", "Guest 6", "Mute");
            base.AddParameter("guest_7", "Guest 7", "Mute");
            base.AddParameter("guest_8", "Guest 8", "Mute");
            base.AddParameter("guest_9", "Guest 9", "Mute");
            base.AddParameter("guest_10", "Guest 10", "Mute");
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // Run the instance commands.
            _ = p.MakeRequest("setMute?bus=" + actionParameter);

            lock(syncLock)
            {
                // Resetting the shared info to default leaves it undefined, so update skips every
                // bus until the plugin stores fresh info, and a stale value cannot undo the flip
                // below. Every other command reading info also sees it as absent meanwhile.
                p.info = default;
                // Flipped locally without waiting for the app, so the label changes on this press.
                mutes[actionParameter] = !mutes[actionParameter];
            }

            base.ActionImageChanged(actionParameter);
        }

        protected override string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize)
        {
            if (actionParameter == null)
            {
                return "";
            }

            lock(syncLock)
            {
                // The first display-name request for a bus sets up its polling with the bus
                // unmuted; the first poll fires 3 s later.
                if (!timers.ContainsKey(actionParameter))
                {
                    timers[actionParameter] = new Timer((_) =>
                    {
                        update(actionParameter);
                    }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
                    mutes[actionParameter] = false;
                }
            }

            // mic and any unknown id fall through to Mic.
            string title = "Mic";
            if (string.Equals(actionParameter, "mic2"))
            {
                title = "Mic 2";
            }
            else if (string.Equals(actionParameter, "movie"))
            {
                title = "Movie";
            }
            else if (string.Equals(actionParameter, "systemaudio"))
            {
                title = "System Audio";
            }
            else if (string.Equals(actionParameter, "skype"))
            {
                title = "Skype";
            }
            else if (string.Equals(actionParameter, "soundeffects"))
            {
                title = "Sound Effects";
            }
            else if (string.Equals(actionParameter, "interview"))
            {
                title = "Interview";
            }
            else if (string.Equals(actionParameter, "zoom"))
            {
                title = "Zoom";
            }
            else if (string.Equals(actionParameter, "guest_1"))
            {
                title = "Guest 1";
            }
            else if (string.Equals(actionParameter, "guest_2"))
            {
                title = "Guest 2";
            }
            else if (string.Equals(actionParameter, "guest_3"))
            {
                title = "Guest 3";
            }
            else if (string.Equals(actionParameter, "guest_4"))
            {
                title = "Guest 4";
            }
            else if (string.Equals(actionParameter, "guest_5"))
            {
                title = "Guest 5";
            }
            else if (string.Equals(actionParameter, "guest_6"))
            {
                title = "Guest 6";
            }
            else if (string.Equals(actionParameter, "guest_7"))
            {
                title = "Guest 7";
            }
            else if (string.Equals(actionParameter, "guest_8"))
            {
                title = "Guest 8";
            }
            else if (string.Equals(actionParameter, "guest_9"))
            {
                title = "Guest 9";
            }
            else if (string.Equals(actionParameter, "guest_10"))
            {
                title = "Guest 10";
            }

            lock(syncLock)
            {
                // For example, mutes for mic2 set to true gives Unmute, a line break, then Mic 2;
                // a bus not yet set up shows Mute.
                return (mutes.ContainsKey(actionParameter) && mutes[actionParameter] ? "Unmute\n" : "Mute\n") + title;
            }
        }

        public void update(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // For example, guest_3 reads MUTE_GUEST_3, and only the string yes counts as muted.
            string key = "MUTE_" + actionParameter.ToUpper();

            lock(syncLock)
            {
                if (p.info.ValueKind == JsonValueKind.Object && p.info.TryGetProperty(key, out JsonElement found))
                {
                    bool mute = string.Equals(found.GetString(), "yes");

                    // Redraws only on a change, so steady polls cause no image refresh.
                    if (mute != mutes[actionParameter])
                    {
                        mutes[actionParameter] = mute;
                        base.ActionImageChanged(actionParameter);
                    }
                }
            }
        }
    }
}
