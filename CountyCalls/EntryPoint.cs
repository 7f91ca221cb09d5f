/*
 * Prepares the callout pack for a shift. Initialise runs the config, customization and
 * download-handler setup first. It then fills the shared spawn and location lists in
 * CommonVariables from the XML loaders. Last, it registers the callout types with LSPDFR. Because
 * the lists are assigned before registration, they are already filled when LSPDFR can first offer
 * these callouts.
 */
using System;
using CountyCallouts;
using CountyCalls;
using CountyCalls.CommonVars;

using torsaNex.SystemLibrary;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using Rage.Native;

namespace CountyCallouts
{
    public class EntryPoint
    {
        public static void Main()
        {
            // Only pauses the calling fiber for five seconds; callout setup runs through
            // CountyCalloutsHandler.Initialise instead.
            GameFiber.Wait(5000);
        }
    }


    internal static class CountyCalloutsHandler
    {
        /// <summary>
        /// Shared generator whose seed is itself drawn from MathHelper between 100 and 100000, so
        /// each session starts from a different sequence.
        /// </summary>
        public static Random rnd = new Random(MathHelper.GetRandomInteger(100, 100000));

        public enum EnglishTypes { BritishEnglish, AmericanEnglish }

        // Callout chances below.
        public static int AnimalHitChance = 3;
        public static int StolenSheriffChance = 2;
        public static int DeputyCheckChance = 3;
        public static int DomesticChance = 3;
        public static int MethLabChance = 2;
        public static int OffroadingChance = 2;
        public static int PublicDisputeChance = 2;
        public static int UnstableChance = 2;

        internal static void Initialise()
        {
            #region Intialisation functions
            GameFiber.StartNew(delegate
            {
            });

            ConfigManager.Initialise();

            CustomizationManager.Initialise();

            torsaNex.dlSystemHandler.Initialise();

            CommonVariables.DomesticSpawn = XMLdata.LoadDomesticSpawnsFromXMLFile();
            CommonVariables.DisputeSpawnsWithHeadings = XMLdata.LoadDisputeSpawnsFromXMLFile();
            CommonVariables.UnstableSpawnsWithHeadings = XMLdata.LoadUnstableSpawnsFromXMLFile();
            CommonVariables.MethLabLocations = XMLdata.LoadLabSpawnsFromXMLFile();
            #endregion

            #region Register Callouts
            RegisterCallouts();

            #endregion

        }

        private static void RegisterCallouts()
        {
            int num = 0;
            // Each type in this array is passed to Functions.RegisterCallout and counted, so the
            // notification below reports the array length, eight here.
            foreach (Type t in new Type[] {
                #region Types
                typeof(CountyCalls.Callouts.ChaseCallout),
                typeof(CountyCalls.Callouts.AnimalHit),
                typeof(CountyCalls.Callouts.DeputyCheck),
                typeof(CountyCalls.Callouts.Offroading),
                typeof(CountyCalls.Callouts.MethLab),
                typeof(CountyCalls.Callouts.Unstable),
                typeof(CountyCalls.Callouts.Domestic),
                typeof(CountyCalls.Callouts.PublicDispute),
                #endregion Types
            })
            {
                Functions.RegisterCallout(t);
                num++;
            }
            Game.DisplayNotification(string.Format("~y~[County Callouts]: Successfully registered {0} callouts with LSPDFR.", num));
            GameFiber.Wait(3500);
            // Starts a background fiber that waits three seconds and then yields every tick
            // indefinitely.
            GameFiber.StartNew(delegate ()
            {
                GameFiber.Wait(3000);
                while (true)
                {
                    GameFiber.Yield();
                }
            });
        }
    }
}
