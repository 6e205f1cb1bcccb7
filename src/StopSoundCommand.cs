/*
 * A Control-group command that sends setSoundStop through MakeRequest to halt the playing sound
 * effect, and shows an embedded StopSound image.
 */
using System.Reflection;

namespace Loupedeck.TellaLia
{
    internal class StopSoundCommand : PluginDynamicCommand
    {
        public StopSoundCommand() : base("Stop Sound", "Stop the currently playing sound effect.", "Control")
        {
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // The reply is ignored, and the image is fixed, so the button looks the same whether
            // or not a sound was playing.
            p.MakeRequest("setSoundStop");
        }

        protected override BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize)
        {
            return BitmapImage.FromResource(Assembly.GetExecutingAssembly(), "Loupedeck.TellaLia.Images.StopSound.png");
        }
    }
}
