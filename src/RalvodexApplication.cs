namespace Loupedeck.TellaLia
{
    using System;

    public class RalvodexApplication : ClientApplication
    {
        public RalvodexApplication()
        {
        }

        /// <summary>
        /// Matches any process whose name contains "Ralvodex", ignoring case.
        /// </summary>
        protected override Boolean IsProcessNameSupported(String processName) => processName.ContainsNoCase("Ralvodex");
    }
}
