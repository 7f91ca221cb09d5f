/*
 * Serves as the LSPDFR plugin entry point. Initialize subscribes to the on-duty event, writes
 * startup log lines and a notification, then compares the running LSPDFR version with the 0.4.9
 * constant and reports compatibility. Callout setup is deferred until the on-duty event fires with
 * true.
 */
using System;
using CountyCallouts;

using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using Rage.Native;

namespace CountyCalls
{
	public class Main : Plugin
	{
        // Important
        internal static Version LSPDFRVersion = new Version("0.4.9");
        internal static string PluginName = "CountyCallouts";
        /// <summary>
        /// Relative paths for the plugin DLL, its INI file and the customization XML, all under
        /// Plugins/LSPDFR.
        /// </summary>
        internal static string Path = @"Plugins/LSPDFR/CountyCalls.dll", ini = @"Plugins/LSPDFR/CountyCalls.ini", xmlPath = @"Plugins/LSPDFR/DModding/DLCustomization.xml";

        public Main()
		{
		}
		public override void Finally()
		{
		}
		public override void Initialize()
		{
			Functions.OnOnDutyStateChanged += new Functions.OnDutyStateChangedEventHandler(Functions_OnOnDutyStateChanged);
            Game.LogTrivial("County Callouts Beta - Plugin loaded!");
            Game.LogTrivial("Modification by: Sam Porter");
            Game.DisplayNotification("~y~[County Callouts]: v.1.0.0 started.");
            var ver = Functions.GetVersion();
            // Equal versions only log a line; an older one such as 0.4.8 or any newer one shows
            // two notifications and logs a stability warning. The last else runs only if none of
            // ==, < or > holds.
            if (ver == LSPDFRVersion)
            {
                Game.LogTrivial("County Callouts loaded with LSPDFR 0.4.9.");
            }
            else if (ver < LSPDFRVersion)
            {
                Game.DisplayNotification("~y~[County Callouts]: ~g~Detected a previous LSPD:FR version.");
                Game.DisplayNotification("~y~[County Callouts]: ~y~[Status]: ~r~NOT COMPATIBLE");
                Game.LogTrivial("County Callouts loaded with previous LSPDFR version. STABILITY ISSUE");
            }
            else if (ver > LSPDFRVersion)
            {
                Game.DisplayNotification("~y~[County Callouts]: ~g~Detected a newer LSPD:FR version.");
                Game.DisplayNotification("~y~[County Callouts]: ~y~[Status]: ~r~UNKNOWN");
                Game.LogTrivial("County Callouts loaded with a newer LSPDFR version. STABILITY ISSUE");
            }
            else
            {
                Game.DisplayNotification("~y~[County Callouts]: ~g~Detected an unknown LSPD:FR version.");
                Game.DisplayNotification("~y~[County Callouts]: ~y~[Status]: ~r~UNKNOWN");
                Game.LogTrivial("County Callouts loaded with an unknown LSPDFR version. STABILITY ISSUE");
            }
        }
		private static void Functions_OnOnDutyStateChanged(bool onDuty)
		{
			if (onDuty)
			{
				// Runs on every switch to on duty, so going on duty a second time repeats the full
				// initialisation and callout registration.
				CountyCalloutsHandler.Initialise();
            }
		}
    }
}
