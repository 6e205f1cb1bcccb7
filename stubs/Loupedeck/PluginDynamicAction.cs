// Stand-in for the Loupedeck host's SDK (not served by any registry): the dynamic commands and
// adjustments that stand for console buttons and dials, with only the members that the plug-in
// uses. The host stand-in listens to ImageChanged and ParametersChangedEvent.
namespace Loupedeck
{
    using System;
    using System.Collections.Generic;

    public abstract class PluginDynamicAction
    {
        private readonly List<KeyValuePair<String, String>> parameters = new List<KeyValuePair<String, String>>();

        internal event Action<String> ImageChanged;

        internal event Action ParametersChangedEvent;

        protected PluginDynamicAction(String displayName) => this.DisplayName = displayName;

        public Plugin Plugin { get; internal set; }

        public String DisplayName { get; }

        /// <summary>
        /// A copy of the parameters, as name and display name.
        /// </summary>
        internal List<KeyValuePair<String, String>> Parameters
        {
            get
            {
                lock (this.parameters)
                {
                    return new List<KeyValuePair<String, String>>(this.parameters);
                }
            }
        }

        /// <summary>
        /// groupName is dropped in this stub, unlike the Loupedeck SDK, which lists parameters
        /// under their group.
        /// </summary>
        protected void AddParameter(String name, String displayName, String groupName)
        {
            lock (this.parameters)
            {
                this.parameters.Add(new KeyValuePair<String, String>(name, displayName));
            }
        }

        protected void RemoveAllParameters()
        {
            lock (this.parameters)
            {
                this.parameters.Clear();
            }
        }

        protected void ParametersChanged() => this.ParametersChangedEvent?.Invoke();

        protected void ActionImageChanged(String actionParameter) => this.ImageChanged?.Invoke(actionParameter);

        protected internal virtual void RunCommand(String actionParameter)
        {
        }

        protected internal virtual String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => null;

        protected internal virtual BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize) => null;
    }

    public abstract class PluginDynamicCommand : PluginDynamicAction
    {
        protected PluginDynamicCommand()
            : base(null)
        {
        }

        /// <summary>
        /// description and groupName are ignored in this stub, unlike the Loupedeck SDK, which
        /// keeps them for the host's action list.
        /// </summary>
        protected PluginDynamicCommand(String displayName, String description, String groupName)
            : base(displayName)
        {
        }
    }

    public abstract class PluginDynamicAdjustment : PluginDynamicAction
    {
        protected PluginDynamicAdjustment(Boolean hasReset)
            : base(null)
        {
        }

        /// <summary>
        /// description, groupName and hasReset are ignored in this stub, unlike the Loupedeck SDK,
        /// which uses them for the action list and the dial's reset.
        /// </summary>
        protected PluginDynamicAdjustment(String displayName, String description, String groupName, Boolean hasReset)
            : base(displayName)
        {
        }

        protected internal virtual void ApplyAdjustment(String actionParameter, Int32 diff)
        {
        }

        protected internal virtual String GetAdjustmentValue(String actionParameter) => null;
    }
}
