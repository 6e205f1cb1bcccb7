/*
 * An adjustment that moves the app's scene-list highlight and picks the highlighted entry, each
 * through one MakeRequest call.
 */
namespace Loupedeck.TellaLia
{
    internal class SceneSelection : PluginDynamicAdjustment
    {
        public SceneSelection() : base("Select Scene", "Select a scene from the Scenes window.", "Item Selection", hasReset: true)
        {
        }

        protected override void ApplyAdjustment(string actionParameter, int ticks)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // Any tick count below 1 means up and the rest mean down, one request per call: ticks
            // of -3 or 0 send up, and 2 sends down.
            p.MakeRequest("setSceneList?action=" + (ticks < 1 ? "up" : "down"));
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setSceneList?action=pick");
        }
    }
}
