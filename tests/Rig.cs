namespace Loupedeck.TellaLia.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json.Nodes;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xunit;
    using Xunit.Sdk;

    /// <summary>
    /// Collects the lines that the host or the app prints, and waits for one that matches.
    /// </summary>
    public class Lines : TextWriter
    {
        private readonly List<String> lines = new List<String>();

        public override Encoding Encoding => Encoding.UTF8;

        public Int32 Count
        {
            get
            {
                lock (this.lines)
                {
                    return this.lines.Count;
                }
            }
        }

        public override void WriteLine(String value)
        {
            lock (this.lines)
            {
                this.lines.Add(value);
                Monitor.PulseAll(this.lines);
            }
        }

        /// <summary>
        /// Returns the first line from index <paramref name="from"/> on that matches the pattern.
        /// </summary>
        public String WaitFor(String pattern, Int32 from = 0, Int32 seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            lock (this.lines)
            {
                while (true)
                {
                    var found = this.lines.Skip(from).FirstOrDefault(line => Regex.IsMatch(line, pattern));
                    if (found != null)
                    {
                        return found;
                    }
                    if (DateTime.UtcNow >= end)
                    {
                        throw new XunitException("No line matches " + pattern + "; lines from " + from + ":\n" + String.Join("\n", this.lines.Skip(from).TakeLast(40)));
                    }
                    Monitor.Wait(this.lines, end - DateTime.UtcNow);
                }
            }
        }
    }

    /// <summary>
    /// The Ralvodex Live stand-in, started as its own process on a free port.
    /// </summary>
    public sealed class App : IDisposable
    {
        public static readonly String ShippedData = Path.Combine(AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/RalvodexLive/bin/"), "RalvodexLive.json");

        private readonly Process process;

        public App(String dataFile)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.process = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(ShippedData), "RalvodexLive"), this.Port + " " + dataFile)
            {
                RedirectStandardOutput = true,
            });
            this.process.OutputDataReceived += (sender, e) => this.Out.WriteLine(e.Data ?? "");
            this.process.BeginOutputReadLine();
            this.Out.WaitFor("stand-in on port " + this.Port);
        }

        public Lines Out { get; } = new Lines();

        public Int32 Port { get; }

        public void Dispose()
        {
            this.process.Kill();
            this.process.WaitForExit();
        }
    }

    /// <summary>
    /// One app stand-in with its own copy of the data file, and one host that has loaded the
    /// plug-in and seen it connect. It is the test run's only plug-in, so that no other one polls
    /// the app.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        public static readonly String SettingsFile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/.local/share/Loupedeck/PluginData/TellaLia/RalvodexLive.settings";

        public readonly String DataFile = Path.GetTempFileName();

        public readonly String LogFile;

        public Rig()
        {
            this.ChangeData(data => { });
            this.App = new App(this.DataFile);
            this.Host = new PluginHost(this.HostOut);
            this.Host.Load(Path.Combine(AppContext.BaseDirectory, "TellaLia.dll"));
            this.App.Out.WaitFor("^/getSoundDict ");
            this.LogFile = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Logs/RalvodexLive")
                .Where(file => File.ReadAllText(file).Contains("Connected to http://localhost:" + this.App.Port + "/"))
                .OrderBy(File.GetLastWriteTimeUtc).Last();
        }

        public App App { get; set; }

        public PluginHost Host { get; }

        public Lines HostOut { get; } = new Lines();

        public String[] Log() => File.ReadAllLines(this.LogFile);

        /// <summary>
        /// Waits for a line of the plug-in log from index <paramref name="from"/> on that matches.
        /// </summary>
        public String WaitForLog(String pattern, Int32 from)
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (true)
            {
                var found = this.Log().Skip(from).FirstOrDefault(line => Regex.IsMatch(line, pattern));
                if (found != null)
                {
                    return found;
                }
                Assert.True(DateTime.UtcNow < end, "No log line matches " + pattern);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Writes the shipped data with a change into this rig's data file. The app reloads it at its
        /// next request and flags the change in the next getInfo.
        /// </summary>
        public void ChangeData(Action<JsonObject> change)
        {
            var data = JsonNode.Parse(File.ReadAllText(App.ShippedData)).AsObject();
            change(data);
            File.WriteAllText(this.DataFile, data.ToJsonString());
        }

        /// <summary>
        /// Runs a host command and returns the count of app lines before it.
        /// </summary>
        public Int32 Run(String command)
        {
            var from = this.App.Out.Count;
            this.Host.Execute(command);
            return from;
        }

        public void Dispose()
        {
            this.Host.Execute("quit");
            this.App.Dispose();
            File.Delete(this.DataFile);
        }
    }
}
