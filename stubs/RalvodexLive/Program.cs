// Stand-in for the Ralvodex Live app (which can't be had here): announces its remote API by mDNS
// and answers the plug-in's HTTP requests from a JSON data file, keeping the state that
// set-requests change. Usage: RalvodexLive [port] [data file]
namespace RalvodexLive
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json.Nodes;
    using Makaretu.Dns;

    public static class Program
    {
        private static String dataFile;
        private static DateTime loadedTime;
        private static JsonObject data;
        private static Boolean changed;

        public static void Main(String[] args)
        {
            var port = args.Length > 0 ? Int32.Parse(args[0]) : 65194;
            dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "RalvodexLive.json");
            Load();
            // The app's log folder, which the plug-in's LogWriter writes into.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Logs/RalvodexLive");

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();

            // TellaLia.SERVICE is "<instance>.<service type>.local.".
            var service = Loupedeck.TellaLia.TellaLia.SERVICE;
            var cut = service.IndexOf("._");
            var addresses = MulticastService.GetIPAddresses()
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
            var profile = new ServiceProfile(service.Substring(0, cut), service.Substring(cut + 1).Replace(".local.", ""), (UInt16)port, addresses);
            var discovery = new ServiceDiscovery();
            discovery.Advertise(profile);
            discovery.Announce(profile);
            Console.WriteLine("Ralvodex Live stand-in on port " + port + ", data " + dataFile);

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                Console.WriteLine(request.RawUrl + " | " + request.Headers["RalvodexLive-UUID"] + " | " +
                                  request.Headers["RalvodexLive-ClientName"] + " | " + request.UserAgent);
                var status = 200;
                var body = Answer(request.Url.AbsolutePath.Trim('/'), request);
                if (body == null)
                {
                    status = 404;
                    body = "Unknown request";
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static void Load()
        {
            loadedTime = File.GetLastWriteTimeUtc(dataFile);
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        }

        private static JsonObject Info => data["info"].AsObject();

        private static String Answer(String what, HttpListenerRequest request)
        {
            var bus = request.QueryString["bus"]?.ToUpperInvariant();
            // A changed data file is reloaded, and the next getInfo alone reports the change.
            if (File.GetLastWriteTimeUtc(dataFile) != loadedTime)
            {
                Load();
                changed = true;
            }
            switch (what)
            {
                case "getInfo":
                    var info = Info.DeepClone().AsObject();
                    if (changed)
                    {
                        changed = false;
                        foreach (var key in new[] { "ScenesChanged", "OverlaysChanged", "ProfilesChanged", "AudioFiltersChanged", "SoundEffectsChanged" })
                        {
                            info[key] = "yes";
                        }
                    }
                    return info.ToJsonString();
                case "getSceneDict": return data["scenes"].ToJsonString();
                case "getOverlayDict": return data["overlays"].ToJsonString();
                case "getSoundDict": return data["sounds"].ToJsonString();
                case "getProfileList": return data["profiles"].ToJsonString();
                case "getAudioFilterList": return data["audiofilters"].ToJsonString();
                case "getButtonLabel": return new JsonArray((String)Info["ButtonLabel"]).ToJsonString();
                case "getVolume":
                    var volume = (String)Info["VOLUME_" + bus];
                    return (volume == null ? new JsonArray() : new JsonArray(volume)).ToJsonString();
                case "setMute": Flip("MUTE_" + bus, "yes", "no"); break;
                case "setVolume": Info["VOLUME_" + bus] = request.QueryString["volume"]; break;
                case "setClickButton":
                    var label = (String)Info["ButtonLabel"];
                    Info["ButtonLabel"] = label == "Go Live" || label == "New" ? "End" : label == "End" ? "New" : label;
                    break;
                case "setClickPause": Flip("PauseButtonLabel", "Pause", "Resume"); break;
                case "setHideShowUI": Flip("HidingUI", "yes", "no"); break;
                case "setPreviewMode": Flip("PreviewMode", "yes", "no"); break;
                case "setLiveDemo": Flip("LiveDemo", "yes", "no"); break;
                case "setScene": Info["CurrentScene"] = request.QueryString["id"]; break;
                default:
                    if (!what.StartsWith("set"))
                    {
                        return null;
                    }
                    break;
            }
            return "Done";
        }

        private static void Flip(String key, String one, String other) =>
            Info[key] = (String)Info[key] == one ? other : one;
    }
}
