/*
 * A fixed button that sends setNextSlide to move the current PDF overlay to its next page.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal class NextPDFPageCommand : PluginDynamicCommand
    {

        public NextPDFPageCommand() : base(displayName: "Next PDF Page",
                                            description: "Go to next page of the current PDF Overlay.",
                                            groupName: "Control")
        {
        }

        protected override void RunCommand(String actionParameter)
        {
            // The cast assumes the TellaLia plugin loaded this command. The reply is not used.
            var plugin = (TellaLia)this.Plugin;
            plugin.MakeRequest("setNextSlide");
        }

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            // The name must match an embedded PNG in this assembly.
            return BitmapImage.FromResource(System.Reflection.Assembly.GetExecutingAssembly(),
                                    "Loupedeck.TellaLia.Images.NextPDF.png");
        }
    }
}
