/*
 * A fixed button that sends setSoundPause to pause the sound effect that is playing.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class PauseSoundCommand : PluginDynamicCommand
    {

        public PauseSoundCommand() : base(displayName: "Pause Sound",
                                            description: "Pause the currently playing sound effect.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is not used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setSoundPause");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.PauseSound.png");
        }
    }
}
