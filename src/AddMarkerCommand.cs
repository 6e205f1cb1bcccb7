/*
 * A fixed button that sends setAddMarker to the connected app, shown with a bundled icon.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class AddMarkerCommand : PluginDynamicCommand
    {

        public AddMarkerCommand() : base(displayName: "Add Marker",
                                            description: "Add a marker.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The reply is ignored. When no address is known, MakeRequest returns a placeholder
            // object and starts discovery again.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setAddMarker");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.AddMarker.png");
        }
    }
}
