/*
 * A fixed button that asks the connected app to show its most recent comment as an overlay, and
 * uses a bundled image as its icon.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class AddLastCommentCommand : PluginDynamicCommand
    {

        public AddLastCommentCommand() : base(displayName: "Add Last Comment",
                                            description: "Add the most recent comment as an overlay.",
                                            groupName: "Comments")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. MakeRequest's JSON result
            // is ignored, so a failed or unaddressed request only logs and starts a new discovery
            // probe.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setShowComment");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The resource name must match an image embedded in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.ShowComment.png");
        }
    }
}
