/*
 * A Control-group command that sends setStartNewRecording through the plugin when pressed and
 * draws its button from an embedded StartNewRecording image.
 */
using System.Reflection;

namespace Loupedeck.TellaLia
{
    internal class StartNewRecordingCommand : PluginDynamicCommand
    {
        public  StartNewRecordingCommand() : base("Start New Recording", "Start a new recording.", "Control")
        {
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // The result is discarded; nothing here confirms that a recording started.
            p.MakeRequest("setStartNewRecording");
        }

        protected override BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize)
        {
            return BitmapImage.FromResource(Assembly.GetExecutingAssembly(), "Loupedeck.TellaLia.Images.StartNewRecording.png");
        }
    }
}
