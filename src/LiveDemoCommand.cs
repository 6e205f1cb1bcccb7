/*
 * A fixed button that sends setLiveDemo to toggle Live Demo Mode in the connected app.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class LiveDemoCommand : PluginDynamicCommand
    {

        public LiveDemoCommand() : base(displayName: "Live Demo Mode",
                                            description: "Toggle Live Demo Mode.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is not used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setLiveDemo");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.LiveDemo.png");
        }
    }
}
