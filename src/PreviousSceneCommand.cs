/*
 * A fixed button that sends setPrev to move the connected app to its previous scene.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class PreviousSceneCommand : PluginDynamicCommand
    {

        public PreviousSceneCommand() : base(displayName: "Previous Scene",
                                            description: "Go to the previous scene.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is not used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setPrev");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.Prev.png");
        }
    }
}
