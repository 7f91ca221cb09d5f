/*
 * Declares the RAGE plugin named torsaNex, whose Main entry point only waits 2500 ms on its fiber,
 * and a handler whose Initialise is guarded by a flag so that dlSystem.Initialise runs at most
 * once.
 */
using Rage;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using torsaNex.SystemLibrary;

[assembly: Rage.Attributes.Plugin("torsaNex", Description = "Custom Callout Management", Author = "QualeTix")]

namespace torsaNex
{ 
    public class EntryPoint
    {
        public static void Main()
        {
            GameFiber.Wait(2500);
        }
    }

    //Not initialised yet
    internal static class dlSystemHandler
    {
        private static bool IsInitialised = false;

        internal static void Initialise()
        {
            if (IsInitialised) { return; }
            IsInitialised = true;

            GameFiber.StartNew(delegate
            {

            });

            dlSystem.Initialise();
        }
    }
}
