/*
 * A fixed button that sends setPlayPause to play or pause the current video.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class PlayPauseVideoCommand : PluginDynamicCommand
    {

        public PlayPauseVideoCommand() : base(displayName: "Play/Pause Video",
                                            description: "Play or pause the current video.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is not used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setPlayPause");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.PlayPause.png");
        }
    }
}
