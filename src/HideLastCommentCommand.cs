/*
 * A fixed button that sends setHideComment to the connected app, shown with a bundled icon.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class HideLastCommentCommand : PluginDynamicCommand
    {

        public HideLastCommentCommand() : base(displayName: "Hide Last Comment",
                                            description: "Hide the most recently added comment overlay.",
                                            groupName: "Comments")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The JSON reply is not
            // used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setHideComment");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.HideComment.png");
        }
    }
}
