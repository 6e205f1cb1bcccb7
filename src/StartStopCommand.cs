/*
 * Drives a single Go Live button whose image follows the app's current button label. Pressing
 * reads the label with getButtonLabel and clicks the button unless the label reads Wait. After
 * 0.25 s it refreshes the plugin's info and then the image. Between presses, a timer started by
 * the first image request calls update every 3 s. That copies ButtonLabel from the shared info
 * into title and asks the host to redraw when it changes.
 */
using System;
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using System.Reflection;

namespace Loupedeck.TellaLia
{
    internal class StartStopCommand : PluginDynamicCommand
    {
        public string title = null;
        public Timer timer = null;

        public StartStopCommand() : base("Go Live", "Start and end a live video or recording.", "Control")
        {
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            JsonElement label = p.MakeRequest("getButtonLabel");

            // If the label reply is not a non-empty array, nothing is sent and no refresh is
            // scheduled.
            if (label.ValueKind == JsonValueKind.Array && label.GetArrayLength() > 0)
            {
                string text = label[0].GetString();

                if (!string.Equals(text, "Wait"))
                {
                    p.MakeRequest("setClickButton?channel=nothing");
                }

                Task.Delay(TimeSpan.FromSeconds(0.25)).ContinueWith(t =>
                {
                    forceUpdate(actionParameter);
                });
            }
        }

        public void forceUpdate(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);
            p.updateInfo();
            update(actionParameter);
        }

        protected override BitmapImage GetCommandImage(string actionParameter, PluginImageSize imageSize)
        {
            if (timer == null)
            {
                // The timer is created lazily on the first image request, so it captures that
                // call's actionParameter.
                timer = new Timer((_) =>
                {
                    update(actionParameter);
                }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));

                title = "GoLive";
            }

            // The title names the image resource; for example, the label Wait loads
            // Images.Wait.png.
            return BitmapImage.FromResource(Assembly.GetExecutingAssembly(), "Loupedeck.TellaLia.Images." + title + ".png");
        }

        protected override string GetCommandDisplayName(string actionParameter, PluginImageSize imageSize)
        {
            return " ";
        }

        public void update(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            if (p.info.ValueKind == JsonValueKind.Object && p.info.TryGetProperty("ButtonLabel", out JsonElement found))
            {
                string text = found.GetString();

                // Both labels map to the same GoLive image.
                if (string.Equals(text, "Go Live") || string.Equals(text, "New"))
                {
                    text = "GoLive";
                }

                if (!string.Equals(text, title))
                {
                    title = text;
                    base.ActionImageChanged(actionParameter);
                }
            }
        }
    }
}
