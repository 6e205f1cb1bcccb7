/*
 * A dial that moves the selection in the app's overlay list and picks the selected entry on press.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class OverlaySelection : PluginDynamicAdjustment
    {
        public OverlaySelection() : base(displayName: "Select Overlay", description: "Select a overlay from the Ovelays window.", groupName: "Item Selection", true)
        {
        }

        protected override void ApplyAdjustment(String actionParameter, Int32 ticks)
        {
            var plugin = (TellaLia)this.Plugin;
            // Any turn of zero or fewer ticks sends up, and one or more sends down. For example,
            // -2 gives up and 3 gives down, and a multi-tick turn sends a single request.
            plugin.MakeRequest("setOverlayList?action=" + (ticks < 1 ? "up" : "down"));
        }

        protected override void RunCommand(String actionParameter)
        {
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setOverlayList?action=pick");
        }
    }
}
