/*
 * A fixed button that sends setNext to move the connected app to its next scene.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class NextSceneCommand : PluginDynamicCommand
    {

        public NextSceneCommand() : base(displayName: "Next Scene",
                                            description: "Go to the next scene.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is ignored.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setNext");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.Next.png");
        }
    }
}
