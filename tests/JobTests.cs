[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Loupedeck.TellaLia.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.Json.Nodes;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Makaretu.Dns;
    using Xunit;

    /// <summary>
    /// The plug-in's jobs, each run through the host stand-in against the app stand-in.
    /// </summary>
    public class JobTests : IClassFixture<Rig>
    {
        /// <summary>
        /// One fixture instance serves every test in the class, so app data, the settings file and
        /// button labels that one test changes carry into the tests that follow.
        /// </summary>
        private readonly Rig rig;

        public JobTests(Rig rig) => this.rig = rig;

        [Fact]
        public void LoadLogsStartConnectsToLocalhostAndPollsEvery3Seconds()
        {
            // The start message must be the very first log line, while the connect line only has
            // to appear somewhere in the log.
            var log = this.rig.Log();
            Assert.EndsWith(": Starting Loupedeck Plugin v1.0.0.0", log[0]);
            Assert.Contains(log, line => line.EndsWith(": Connected to http://localhost:" + this.rig.App.Port + "/"));
            // A press of an earlier test may still refresh once, 0.25 s after it.
            Thread.Sleep(500);
            // Each WaitFor starts from the current output count, so it returns only on a getInfo
            // logged after the previous one, and the moment it returns stands in for that
            // request's time.
            var seen = new DateTime[4];
            for (var i = 0; i < seen.Length; i++)
            {
                this.rig.App.Out.WaitFor("^/getInfo ", this.rig.App.Out.Count);
                seen[i] = DateTime.UtcNow;
            }
            // The middle one of three intervals, as a busy machine can delay any one request by a second.
            var intervals = seen.Skip(1).Select((time, i) => (time - seen[i]).TotalSeconds).OrderBy(seconds => seconds);
            // For example, intervals of 3.0, 4.1 and 2.9 seconds sort to 2.9, 3.0 and 4.1; the
            // middle value, 3.0, passes even though one request came late.
            Assert.InRange(intervals.ElementAt(1), 2.5, 3.5);
        }

        [Fact]
        public void LostAppIsFoundAgainAndOnlyOnThisMachine()
        {
            // Only log lines after this index satisfy the waits below, so probing or connect lines
            // left by earlier tests can't match.
            var from = this.rig.Log().Length;
            this.rig.App.Dispose();
            this.rig.WaitForLog(": probing$", from);

            // An instance announced from an address that isn't this machine's.
            var cut = TellaLia.SERVICE.IndexOf("._");
            var foreign = new ServiceProfile(TellaLia.SERVICE.Substring(0, cut), TellaLia.SERVICE.Substring(cut + 1).Replace(".local.", ""), 1, new[] { IPAddress.Parse("192.0.2.1") });
            using (var discovery = new ServiceDiscovery())
            {
                discovery.Announce(foreign);
            }
            this.rig.WaitForLog(": 192\\.0\\.2\\.1 didn't match ", from);
            Assert.DoesNotContain(this.rig.Log(), line => line.Contains("localhost:1/"));

            this.rig.App = new App(this.rig.DataFile);
            this.rig.WaitForLog(": Connected to http://localhost:" + this.rig.App.Port + "/$", from);
            this.rig.App.Out.WaitFor("^/getInfo ");
        }

        [Fact]
        public void ChangeFlagRefetchesDictionaryAndRebuildsList()
        {
            // Counts taken before the change, so only requests and host lines that come after it
            // satisfy the waits.
            var host = this.rig.HostOut.Count;
            var app = this.rig.App.Out.Count;
            this.rig.ChangeData(data => data["scenes"]["New"] = new JsonObject { ["UUID"] = "scene-new", ["title"] = "New Scene" });
            this.rig.App.Out.WaitFor("^/getSceneDict ", app);
            this.rig.HostOut.WaitFor("^SceneCommand parameters: .*scene-new=New Scene", host);
            this.rig.ChangeData(data => { });
        }

        [Fact]
        public void RequestsCarryClientIdentity()
        {
            var line = this.rig.App.Out.WaitFor("^/getInfo ", this.rig.App.Out.Count);
            Assert.Equal("/getInfo | " + File.ReadAllText(Rig.SettingsFile) + " | Loupedeck | Loupedeck Plugin/1.0.0.0", line);
        }

        [Fact]
        public void ClientUuidIsNewWhenFileIsMissingOrEmptyAndKeptOtherwise()
        {
            // With the file deleted, the next getInfo must carry a fresh GUID, which is also
            // written to the file and then reused by the request after it.
            File.Delete(Rig.SettingsFile);
            var made = this.NextUuid();
            Assert.True(Guid.TryParse(made, out _));
            Assert.Equal(made, File.ReadAllText(Rig.SettingsFile));
            Assert.Equal(made, this.NextUuid());

            // An empty file counts as missing, so a new GUID, different from the first, is made.
            File.WriteAllText(Rig.SettingsFile, "");
            var remade = this.NextUuid();
            Assert.True(Guid.TryParse(remade, out _));
            Assert.NotEqual(made, remade);
        }

        [Theory]
        [InlineData("AddLastCommentCommand", "setShowComment", "ShowComment")]
        [InlineData("HideLastCommentCommand", "setHideComment", "HideComment")]
        [InlineData("AddMarkerCommand", "setAddMarker", "AddMarker")]
        [InlineData("LiveDemoCommand", "setLiveDemo", "LiveDemo")]
        [InlineData("NextPDFPageCommand", "setNextSlide", "NextPDF")]
        [InlineData("PrevPDFPageCommand", "setPrevSlide", "PrevPDF")]
        [InlineData("NextSceneCommand", "setNext", "Next")]
        [InlineData("PreviousSceneCommand", "setPrev", "Prev")]
        [InlineData("PauseSoundCommand", "setSoundPause", "PauseSound")]
        [InlineData("StopSoundCommand", "setSoundStop", "StopSound")]
        [InlineData("PlayPauseVideoCommand", "setPlayPause", "PlayPause")]
        [InlineData("PublishCommand", "setPublish", "Publish")]
        [InlineData("StartNewRecordingCommand", "setStartNewRecording", "StartNewRecording")]
        public void FixedButtonSendsItsRequestAndDrawsItsImage(String action, String request, String image)
        {
            // The image is drawn at load, so this wait searches all host output. The value Run
            // returns marks where the press's requests begin in the app log, e.g. pressing
            // NextPDFPageCommand must send setNextSlide, and the button's image must be
            // NextPDF.png.
            this.rig.HostOut.WaitFor("^" + action + " -: .* image Loupedeck\\.TellaLia\\.Images\\." + image + "\\.png$");
            this.rig.App.Out.WaitFor("^/" + request + " ", this.rig.Run("press " + action));
        }

        [Fact]
        public void GoLiveClicksAndItsImageFollowsTheButtonLabel()
        {
            var host = this.rig.HostOut.Count;
            var app = this.rig.Run("press StartStopCommand");
            // The plug-in reads the label with getButtonLabel before it clicks, and the click URL
            // must carry channel=nothing.
            this.rig.App.Out.WaitFor("^/getButtonLabel ", app);
            this.rig.App.Out.WaitFor("^/setClickButton\\?channel=nothing ", app);
            this.rig.HostOut.WaitFor("^StartStopCommand -: +image Loupedeck\\.TellaLia\\.Images\\.End\\.png$", host);

            host = this.rig.HostOut.Count;
            this.rig.Run("press StartStopCommand");
            // A second click turns End into New, which the plug-in draws as GoLive.png.
            this.rig.HostOut.WaitFor("^StartStopCommand -: +image Loupedeck\\.TellaLia\\.Images\\.GoLive\\.png$", host);
        }

        [Fact]
        public void GoLiveSendsNoClickWhileTheLabelIsWait()
        {
            var host = this.rig.HostOut.Count;
            this.rig.ChangeData(data => data["info"]["ButtonLabel"] = "Wait");
            this.rig.HostOut.WaitFor("^StartStopCommand -: +image Loupedeck\\.TellaLia\\.Images\\.Wait\\.png$", host);
            var app = this.rig.Run("press StartStopCommand");
            this.rig.App.Out.WaitFor("^/getButtonLabel ", app);
            // Gives the plug-in time to send a click it should not send before the check below.
            Thread.Sleep(500);
            this.rig.ChangeData(data => { });
            // The wait from the press's start is expected to throw Xunit's failure, meaning no
            // setClickButton request followed the press.
            Assert.Throws<Xunit.Sdk.XunitException>(() => this.rig.App.Out.WaitFor("^/setClickButton", app, 0));
        }

        [Theory]
        [InlineData("PauseCommand", "setClickPause", "PauseCommand -: +image Loupedeck\\.TellaLia\\.Images\\.Resume\\.png$")]
        [InlineData("HideUICommand", "setHideShowUI", "HideUICommand -: Hide Controls image Loupedeck\\.TellaLia\\.Images\\.ShowUI\\.png$")]
        [InlineData("PreviewModeCommand", "setPreviewMode", "PreviewModeCommand -: Live Mode$")]
        public void ToggleButtonFollowsTheAppState(String action, String request, String drawn)
        {
            var host = this.rig.HostOut.Count;
            this.rig.App.Out.WaitFor("^/" + request + " ", this.rig.Run("press " + action));
            this.rig.HostOut.WaitFor("^" + drawn, host);
        }

        [Fact]
        public void ViewerCountShowsTheViewers()
        {
            // The button shows 0 before the first info arrives and then the data file's count,
            // with the label's newline printed as | by the host.
            this.rig.HostOut.WaitFor("^ViewCountCommand -: 0\\|Viewers$");
            this.rig.HostOut.WaitFor("^ViewCountCommand -: 12\\|Viewers$");
            var host = this.rig.HostOut.Count;
            // A count of one must use the singular Viewer.
            this.rig.ChangeData(data => data["info"]["Viewers"] = "1");
            this.rig.HostOut.WaitFor("^ViewCountCommand -: 1\\|Viewer$", host);
            this.rig.ChangeData(data => { });
        }

        [Fact]
        public void MuteFlipsAtOnceThenFollowsTheApp()
        {
            var host = this.rig.HostOut.Count;
            this.rig.App.Out.WaitFor("^/setMute\\?bus=mic ", this.rig.Run("press ToggleMuteCommand mic"));
            this.rig.HostOut.WaitFor("^ToggleMuteCommand mic: Unmute\\|Mic$", host);

            // The volume dial's press mutes the same bus on the app alone.
            host = this.rig.HostOut.Count;
            this.rig.App.Out.WaitFor("^/setMute\\?bus=mic ", this.rig.Run("press VolumeAdjustment mic"));
            // Mute comes back only when the plug-in reads MUTE_MIC from the app, which proves that
            // the button follows the app's state.
            this.rig.HostOut.WaitFor("^ToggleMuteCommand mic: Mute\\|Mic$", host);
        }

        [Fact]
        public void VolumeDialShowsTheLevelAndTurnsIt()
        {
            // The dial shows -- until a level is known, then 80 from the data file's VOLUME_MIC2.
            this.rig.HostOut.WaitFor("^VolumeAdjustment mic2: Mic 2 value --$");
            this.rig.HostOut.WaitFor("^VolumeAdjustment mic2: Mic 2 value 80$");
            var host = this.rig.HostOut.Count;
            this.rig.App.Out.WaitFor("^/setVolume\\?bus=mic2&volume=85 ", this.rig.Run("turn VolumeAdjustment mic2 5"));
            this.rig.HostOut.WaitFor("^VolumeAdjustment mic2: Mic 2 value 85$", host);
        }

        [Fact]
        public void VolumeTurnFetchesAnUnknownLevelAndClampsTo0To100()
        {
            var host = this.rig.HostOut.Count;
            // Removing VOLUME_MOVIE leaves both the polled info and getVolume without a level for
            // the movie bus, and getVolume then answers with an empty array.
            this.rig.ChangeData(data => data["info"].AsObject().Remove("VOLUME_MOVIE"));
            this.rig.HostOut.WaitFor("^VolumeAdjustment movie: Movie value --$", host);
            var app = this.rig.Run("turn VolumeAdjustment movie 5");
            this.rig.App.Out.WaitFor("^/getVolume\\?bus=movie ", app);
            // The app has no level for the bus either, so the ticks are added to -1.
            this.rig.App.Out.WaitFor("^/setVolume\\?bus=movie&volume=4 ", app);
            // From 4, 200 ticks give 204, which is sent as 100; from 100, -300 ticks give -200,
            // which is sent as 0.
            this.rig.App.Out.WaitFor("^/setVolume\\?bus=movie&volume=100 ", this.rig.Run("turn VolumeAdjustment movie 200"));
            this.rig.App.Out.WaitFor("^/setVolume\\?bus=movie&volume=0 ", this.rig.Run("turn VolumeAdjustment movie -300"));
            this.rig.ChangeData(data => { });
        }

        [Theory]
        [InlineData("SceneSelection", "setSceneList")]
        [InlineData("OverlaySelection", "setOverlayList")]
        [InlineData("SoundSelection", "setSoundList")]
        public void SelectionDialMovesUpOrDownAndPicks(String action, String request)
        {
            // The parameter "-" stands for none; -1 tick must send up, 2 ticks must send down, and
            // a press must send pick.
            this.rig.App.Out.WaitFor("^/" + request + "\\?action=up ", this.rig.Run("turn " + action + " - -1"));
            this.rig.App.Out.WaitFor("^/" + request + "\\?action=down ", this.rig.Run("turn " + action + " - 2"));
            this.rig.App.Out.WaitFor("^/" + request + "\\?action=pick ", this.rig.Run("press " + action));
        }

        [Theory]
        [InlineData("SceneCommand", "scene-main=Main Camera, scene-auto=Auto Group", "scene-auto", "setScene\\?id=scene-auto")]
        [InlineData("OverlayCommand", "overlay-logo=Logo, overlay-intro=Intro Movie, overlay-confetti=Confetti", "overlay-logo", "setOverlay\\?id=overlay-logo")]
        [InlineData("PlayAnimationsCommand", "overlay-intro=Intro Movie, overlay-confetti=Confetti", "overlay-intro", "setOverlay\\?id=overlay-intro&action=play")]
        [InlineData("ProfileCommand", "profile-morning=Morning Show, profile-talk=Talk", "profile-talk", "setProfile\\?id=profile-talk")]
        [InlineData("AudioFilterCommand", "filter-gate=Noise Gate", "filter-gate", "setAudioFilter\\?id=filter-gate")]
        [InlineData("SoundEffectsCommand", "PRELOADED/Applause.m4a=Applause, sound-ding=Ding", "PRELOADED/Applause.m4a", "setSound\\?id=PRELOADED/Applause.m4a")]
        public void ListButtonHoldsTheAppItemsAndSendsThePressedOne(String action, String parameters, String pressed, String request)
        {
            // The host prints this line each time an action's parameters change. Regex.Escape
            // keeps the dots in ids such as PRELOADED/Applause.m4a literal.
            this.rig.HostOut.WaitFor("^" + action + " parameters: " + Regex.Escape(parameters) + "$");
            this.rig.App.Out.WaitFor("^/" + request + " ", this.rig.Run("press " + action + " " + pressed));
        }

        [Fact]
        public void LogFileIsOnePerRunWithTimestampedLines()
        {
            // One file per run, named with the start date and time to the second.
            Assert.Matches("/Library/Logs/RalvodexLive/RalvodexLiveLoupeDeck \\d{4}-\\d\\d-\\d\\d at \\d\\d\\.\\d\\d\\.\\d\\d\\.log$", this.rig.LogFile);
            // Each line starts with a timestamp to the millisecond, then a colon, a space and
            // text.
            Assert.All(this.rig.Log().Take(3), line => Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\\.\\d{3}: \\S", line));
        }

        [Fact]
        public void HostFindsTheRunningApp()
        {
            this.rig.HostOut.WaitFor("^RalvodexApplication: supported process .*RalvodexLive");
        }

        private String NextUuid() =>
            this.rig.App.Out.WaitFor("^/getInfo ", this.rig.App.Out.Count).Split(" | ")[1];
    }
}
