/*
 * A fixed button that sends setPrevSlide to move the current PDF overlay back one page.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class PrevPDFPageCommand : PluginDynamicCommand
    {

        public PrevPDFPageCommand() : base(displayName: "Previous PDF Page",
                                            description: "Go to previous page of the current PDF Overlay.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is ignored.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setPrevSlide");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.PrevPDF.png");
        }
    }
}
