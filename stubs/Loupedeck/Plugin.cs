// Stand-in for the Loupedeck host's SDK (not served by any registry): the plug-in and client
// application base classes, with only the members that the plug-in uses.
namespace Loupedeck
{
    using System;
    using System.Reflection;

    public abstract class Plugin
    {
        internal String DataDirectory;

        public Assembly Assembly { get; internal set; }

        public String GetPluginDataDirectory() => this.DataDirectory;

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }

        public virtual Boolean UsesApplicationApiOnly => false;

        public virtual void RunCommand(String commandName, String parameter)
        {
        }

        public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }
    }

    public abstract class ClientApplication
    {
        protected internal virtual Boolean IsProcessNameSupported(String processName) => false;
    }
}
