namespace Loupedeck.TellaLia
{
    using System;
    using System.Net;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text.Json;
    using Zeroconf;
    using System.IO;

    // This class contains the plugin-level logic of the Loupedeck plugin.

    public class TellaLia : Plugin
    {
        /// <summary>
        /// Null until discovery finds the app. While it is null, MakeRequest sends nothing and
        /// starts another probe.
        /// </summary>
        public string webAddress = null;
        /// <summary>
        /// Serialises reading and creating the settings file that holds the client UUID, and a
        /// probe's or Unload's change of the discovery token source, timer and address.
        /// </summary>
        private readonly Object syncLock = new Object();
        /// <summary>
        /// Lets one updateInfo run at a time, whether the poll timer or a button started it.
        /// </summary>
        private readonly Object updateLock = new Object();
        public Timer timer = null;
        /// <summary>
        /// These caches start as default JsonElements with ValueKind Undefined. updateInfo treats
        /// that as not yet fetched, and the commands skip it.
        /// </summary>
        public JsonElement info;
        public JsonElement scenes;
        public JsonElement overlays;
        public JsonElement profiles;
        public JsonElement audiofilters;
        public JsonElement soundeffects;
        public LogWriter log;
        public string versionString;
        /// <summary>
        /// Full service instance name, looked up in the discovery results. ProbeForRalvodex
        /// resolves the bare service type.
        /// </summary>
        public const string SERVICE = "Ralvodex Live Remote._ecammliveremote._tcp.local.";
        CancellationTokenSource cancellationSource;

        // This method retrieves all the IPv4 addresses of the Ethernet and Wi-Fi adaptors
        public List<string> GetLocalIPAddresses()
        {
            var list = new List<string>();
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                        {
                            // Only IPv4 addresses are listed, so a host reported by an IPv6
                            // address won't match in callback.
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                list.Add(ip.Address.ToString());
                            }
                        }
                    }

                }
            }

            return list;
        }
        // Update the version cache from Ralvodex.
        public void updateInfo()
        {
            // Fetch getInfo first, because its "...Changed" keys decide which dictionaries to
            // refetch. info is assigned last, so a poller that sees a change flag also sees the
            // refreshed dictionary.
            lock (updateLock)
            {
                JsonElement newInfo = MakeRequest("getInfo");
                JsonElement nothing;
                // Only the presence of the flag is checked, not its value. Undefined also forces a
                // fetch. The failure placeholder is an object, so it stays cached until the next
                // change flag.
                if (newInfo.TryGetProperty("ScenesChanged", out nothing) || scenes.ValueKind != JsonValueKind.Object)
                {
                    scenes = MakeRequest("getSceneDict");
                }

                if (newInfo.TryGetProperty("OverlaysChanged", out nothing) || overlays.ValueKind != JsonValueKind.Object)
                {
                    overlays = MakeRequest("getOverlayDict");
                }

                if (newInfo.TryGetProperty("ProfilesChanged", out nothing) || profiles.ValueKind != JsonValueKind.Object)
                {
                    profiles = MakeRequest("getProfileList");
                }

                if (newInfo.TryGetProperty("AudioFiltersChanged", out nothing) || audiofilters.ValueKind != JsonValueKind.Object)
                {
                    audiofilters = MakeRequest("getAudioFilterList");
                }
                if (newInfo.TryGetProperty("SoundEffectsChanged", out nothing) || soundeffects.ValueKind != JsonValueKind.Object)
                {
                    soundeffects = MakeRequest("getSoundDict");
                }
                info = newInfo;
            }
        }

        // Called whenever we connect to Ralvodex
        public void resolved()
        {
            // Replaces any running poll timer so only one timer polls. Polling starts at once,
            // then repeats every 3 seconds.
            if (timer != null)
            {
                timer.Dispose();
            }
            timer = new Timer((_) => {
                updateInfo();
            }, null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(3));
        }

        // Callback when Ralvodex responds telling us its IP and port.
        public void callback(IZeroconfHost zeroconfigHost)
        {
            // Only accept an instance announced from one of this machine's own addresses. It is
            // then reached through localhost on its advertised port.
            List<string> localIPs = GetLocalIPAddresses();
            if (localIPs.Contains(zeroconfigHost.IPAddress) && zeroconfigHost.Services.ContainsKey(SERVICE))
            {
                webAddress = "http://localhost:" + zeroconfigHost.Services[SERVICE].Port + "/";
                // Ends the discovery run once a match is found, because the resolve is otherwise
                // given 365 hours.
                cancellationSource.Cancel();
                log.RalvodexLog("Connected to " + webAddress);
                resolved();
            }
            else
            {
                log.RalvodexLog(zeroconfigHost.IPAddress + " didn't match " + string.Join(", ", localIPs) + "!");
            }
        }

        // Here we locate Ralvodex and record its IP and port.
        async Task ProbeForRalvodex()
        {
            // Cancels any earlier discovery and stops polling before starting over. webAddress
            // stays null until callback finds the app again.
            log.RalvodexLog("probing");
            lock (syncLock)
            {
                if (cancellationSource != null) { cancellationSource.Cancel(); }
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                webAddress = null;
                cancellationSource = new CancellationTokenSource();
            }
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            try { 
                // The 365-hour scan time keeps the resolve listening until callback cancels it.
                // Cancellation ends it with an exception, which the first catch absorbs. Any other
                // failure is logged.
                await ZeroconfResolver.ResolveAsync("_ecammliveremote._tcp.local.", new TimeSpan(365, 0 ,0), 2, 2000, callback, cancellationSource.Token, interfaces);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                log.RalvodexLog(e.ToString());
            }
        }

        // Our Ralvodex access method.
        public JsonElement MakeRequest(string what)
        {
            // Placeholder returned on every failure path. Callers see ValueKind Object but none of
            // the keys they expect.
            var ret = JsonDocument.Parse("{\"nothing\":\"here\"}").RootElement;
            string text = null;
            if (webAddress != null)
            {
                var request = (HttpWebRequest)WebRequest.Create(webAddress + what);
                request.Method = "GET";
                request.UserAgent = "Loupedeck Plugin/" + versionString;
                request.Timeout = 10000;
                // The client UUID is stored in the plugin data directory so the app sees the same
                // client across restarts. A missing or empty file gets a new GUID.
                string dataDirectory = this.GetPluginDataDirectory();
                IoHelpers.EnsureDirectoryExists(dataDirectory);
                string path = Path.Combine(dataDirectory,"RalvodexLive.settings");
                lock (syncLock)
                {
                    string uuid = "";
                    try
                    {
                        uuid = File.ReadAllText(path);
                    }
                    catch (Exception e) {}

                    if (uuid.Length == 0)
                    {
                        uuid = System.Guid.NewGuid().ToString();
                        File.WriteAllText(path, uuid);
                    }
                    request.Headers["RalvodexLive-UUID"] = uuid;
                    request.Headers["RalvodexLive-ClientName"] = "Loupedeck";
                    request.Headers["RalvodexLive-ClientIcon"] = "https://www.vendor.example/images/ld_icon.png";
                }
                try{
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        var stream = response.GetResponseStream();
                        using (var reader = new StreamReader(stream))
                        {
                            text = reader.ReadToEnd();
                            if (text != null)
                            {
                                // A body that isn't JSON is logged and yields the placeholder
                                // without starting a new probe.
                                try{
                                    return JsonDocument.Parse(text).RootElement;
                                } catch (Exception e) {
                                    log.RalvodexLog("not JSON: " + text);
                                    return ret;
                                }
                            }
                        }
                    }
                } catch (Exception e) {
                    log.RalvodexLog(e.ToString());
                    _ = this.ProbeForRalvodex();
                    return ret;
                }
            }
            // Reached when no address is known. Each such call starts a new probe, which cancels
            // the previous one.
            if (text == null || webAddress == null) {
                log.RalvodexLog("probing again");
                _ = this.ProbeForRalvodex();
            }
            return ret;
        }

        public override void Load()
        {
            // The assembly version goes into the User-Agent and the first log line.
            versionString = this.Assembly.GetName().Version.ToString();
            log = new LogWriter("Starting Loupedeck Plugin v" + versionString);
            try 
            {
                // Discovery is not awaited, so this catch only sees exceptions thrown before its
                // first await.
                _ = this.ProbeForRalvodex();
            } catch (Exception e)
            {
                log.RalvodexLog("Exception apparently: " + e.Message);
            }
        }

        public override void Unload()
        {
            // Ends a running discovery and stops polling.
            lock (syncLock)
            {
                if (cancellationSource != null) { cancellationSource.Cancel(); }
                if (timer != null) { timer.Dispose(); }
            }
        }

        public override Boolean UsesApplicationApiOnly => true;

        #region Application Status

        private void OnApplicationStarted(Object sender, EventArgs e)
        {
        }

        private void OnApplicationStopped(Object sender, EventArgs e)
        {

        }

        #endregion

        #region Commands

        // This method is called when a [Command] is executed.
        public override void RunCommand(String commandName, String parameter)
        {
        }

        #endregion

        #region Adjustments

        // This method is called when an [Adjustment] is executed.

        public override void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }

        #endregion
    }
}
