/*
 * A fixed command in the Control group. When pressed it sends setPublish through the plugin's
 * MakeRequest, and it shows an embedded Publish image.
 */
using System.Reflection;

namespace Loupedeck.TellaLia
{
    internal class PublishCommand : PluginDynamicCommand
    {
        public  PublishCommand() : base("Publish", "Publish changes made in preview mode.", "Control")
        {
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setPublish");
        }

        protected override BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize)
        {
            // The resource name must match the image's namespace-qualified embedded name in this
            // assembly.
            return BitmapImage.FromResource(Assembly.GetExecutingAssembly(), "Loupedeck.TellaLia.Images.Publish.png");
        }
    }
}
