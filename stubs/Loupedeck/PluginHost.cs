// Stand-in for the Loupedeck host program (not served by any registry): loads a plug-in, draws
// its buttons and dials as text lines, and runs the commands that a person types. The host
// program and the tests both use this class.
namespace Loupedeck
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Loader;

    public class PluginHost
    {
        private readonly TextWriter output;
        private readonly List<PluginDynamicAction> actions = new List<PluginDynamicAction>();
        private Plugin plugin;

        public PluginHost(TextWriter output) => this.output = output;

        /// <summary>
        /// Loads the plug-in, calls Load, tells whether a running process belongs to its client
        /// application, then creates every dynamic action and draws it.
        /// </summary>
        public void Load(String pluginPath)
        {
            // The plug-in's own dependencies are found through its deps.json; the SDK types stay
            // the host's.
            var fullPath = Path.GetFullPath(pluginPath);
            var resolver = new AssemblyDependencyResolver(fullPath);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
                resolver.ResolveAssemblyToPath(name) is String path ? context.LoadFromAssemblyPath(path) : null;
            var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(fullPath);
            var types = assembly.GetTypes().Where(type => !type.IsAbstract).ToList();
            var pluginType = types.First(type => type.IsSubclassOf(typeof(Plugin)));
            this.plugin = (Plugin)Activator.CreateInstance(pluginType);
            this.plugin.Assembly = assembly;
            this.plugin.DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".local", "share", "Loupedeck", "PluginData", pluginType.Name);
            Directory.CreateDirectory(this.plugin.DataDirectory);
            this.plugin.Load();

            foreach (var type in types.Where(type => type.IsSubclassOf(typeof(ClientApplication))))
            {
                var application = (ClientApplication)Activator.CreateInstance(type);
                // Processes are checked only once, at load, so an application started later goes
                // unreported, unlike the Loupedeck host, which keeps watching for it.
                var supported = Process.GetProcesses().Select(process => process.ProcessName)
                    .Where(application.IsProcessNameSupported).ToList();
                this.output.WriteLine(type.Name + ": " + (supported.Count == 0 ? "no supported process runs" : "supported process " + String.Join(", ", supported)));
            }

            foreach (var type in types.Where(type => type.IsSubclassOf(typeof(PluginDynamicAction))))
            {
                var action = (PluginDynamicAction)Activator.CreateInstance(type);
                action.Plugin = this.plugin;
                action.ImageChanged += parameter => this.Draw(action, parameter);
                action.ParametersChangedEvent += () =>
                {
                    this.output.WriteLine(type.Name + " parameters: " + String.Join(", ", action.Parameters.Select(p => p.Key + "=" + p.Value)));
                    this.DrawAll(action);
                };
                this.actions.Add(action);
            }
            this.actions.ForEach(this.DrawAll);
        }

        /// <summary>
        /// Runs one typed command. Returns false after quit.
        /// </summary>
        public Boolean Execute(String line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length == 0)
                {
                    return true;
                }
                var parameter = words.Length > 2 && words[2] != "-" ? words[2] : null;
                switch (words[0])
                {
                    case "press" when words.Length > 1:
                        this.Find(words[1]).RunCommand(parameter);
                        break;
                    case "turn" when words.Length > 2:
                        var dial = this.Find(words[1]) as PluginDynamicAdjustment ?? throw new ArgumentException(words[1] + " is no adjustment");
                        var cut = words[2].LastIndexOf(' ');
                        var name = cut < 0 ? throw new ArgumentException("usage: turn <Class> <parameter or -> <ticks>") : words[2].Substring(0, cut);
                        dial.ApplyAdjustment(name == "-" ? null : name, Int32.Parse(words[2].Substring(cut + 1)));
                        break;
                    case "draw" when words.Length > 1:
                        var action = this.Find(words[1]);
                        if (words.Length > 2)
                        {
                            this.Draw(action, parameter);
                        }
                        else
                        {
                            this.DrawAll(action);
                        }
                        break;
                    case "list":
                        this.actions.ForEach(this.DrawAll);
                        break;
                    case "quit":
                        this.plugin.Unload();
                        return false;
                    default:
                        throw new ArgumentException("unknown command: " + line.Trim() + " (press, turn, draw, list, quit)");
                }
            }
            catch (Exception e)
            {
                this.output.WriteLine("error: " + e.Message);
            }
            return true;
        }

        private PluginDynamicAction Find(String className) =>
            this.actions.FirstOrDefault(action => action.GetType().Name == className)
                ?? throw new ArgumentException("no action " + className);

        private void DrawAll(PluginDynamicAction action)
        {
            var parameters = action.Parameters;
            if (parameters.Count == 0)
            {
                this.Draw(action, null);
            }
            parameters.ForEach(parameter => this.Draw(action, parameter.Key));
        }

        /// <summary>
        /// Prints one button: "Class parameter: display name [image resource] [value value]".
        /// </summary>
        private void Draw(PluginDynamicAction action, String parameter)
        {
            try
            {
                var name = action.GetCommandDisplayName(parameter, PluginImageSize.Width90);
                if (String.IsNullOrEmpty(name))
                {
                    name = action.Parameters.FirstOrDefault(p => p.Key == parameter).Value ?? action.DisplayName;
                }
                var image = action.GetCommandImage(parameter, PluginImageSize.Width90);
                var value = (action as PluginDynamicAdjustment)?.GetAdjustmentValue(parameter);
                this.output.WriteLine(action.GetType().Name + " " + (parameter ?? "-") + ": " + name?.Replace("\n", "|") +
                                      (image == null ? "" : " image " + image.Name) + (value == null ? "" : " value " + value));
            }
            catch (Exception e)
            {
                this.output.WriteLine("error: " + action.GetType().Name + " " + (parameter ?? "-") + ": " + e.Message);
            }
        }
    }
}
