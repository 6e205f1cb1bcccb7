/*
 * Steps through the app's Sound Effects list with the dial and picks the current entry when the
 * adjustment is reset.
 */
namespace Loupedeck.TellaLia
{
    internal class SoundSelection : PluginDynamicAdjustment
    {
        public SoundSelection() : base("Select Sound", "Select a sound from the Sound Effects window.", "Item Selection", hasReset: true)
        {
        }

        protected override void ApplyAdjustment(string actionParameter, int ticks)
        {
            TellaLia p = (base.Plugin as TellaLia);

            // Only the sign matters: ticks of 1 or more send down, and 0 or less send up.
            p.MakeRequest("setSoundList?action=" + (ticks < 1 ? "up" : "down"));
        }

        protected override void RunCommand(string actionParameter)
        {
            TellaLia p = (base.Plugin as TellaLia);

            p.MakeRequest("setSoundList?action=pick");
        }
    }
}
