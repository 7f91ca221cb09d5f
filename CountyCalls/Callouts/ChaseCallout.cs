/*
 * Runs an LSPD First Response callout about a stolen sheriff car. It picks a street spawn point
 * within the configured distance band, creates a sheriff car with a suspect driving it, and offers
 * the call with a scanner message and an area blip. Once the call is accepted, a yellow route blip
 * leads the player to the car. Process makes the suspect drive off when the player is within 200
 * units, starts a pursuit at 70 units if the car is on screen, and ends the call when that pursuit
 * is no longer running. End uses PlayerEndingCall to tell an expected ending from an unexpected
 * one, which it logs as a forced close, then clears the shared state in SharedVars and dlSystem.
 */
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using System;
using System.Drawing;
using torsaNex;
using Rage;
using Rage.Native;
using torsaNex.SystemLibrary;

namespace CountyCalls.Callouts
{
    [CalloutInfo("CC Stolen Sheriff Unit", CalloutProbability.Medium)]
    public class ChaseCallout : Callout
    {
        private Vehicle localVeh;
        private Vector3 localSpawn;
        private Vector3 localNextSpawn;
        private SpawnPoint localSpecificSpawn;
        private Single localAngle;
        private LHandle Chase;
        private bool IsInPursuit;
        private bool IsOnScene;
        private bool PlayerEndingCall;
        private bool ProcessCheckA;
        public override bool OnBeforeCalloutDisplayed()
        {
            // Marks this callout as running in shared state; End later sets this back to NONE.
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCStolenSheriffUnit;
            dlSystem.PreppingCall = true;
            int loopIndexer = 0;
            // Tries at most 11 positions. A break leaves loopIndexer at 10 or less, but if every
            // try fails the counter ends at 11, which the check below detects.
            do
            {
                localSpawn = World.GetNextPositionOnStreet(Game.LocalPlayer.Character.Position.Around(ConfigManager.MinCallDistance, ConfigManager.MaxCallDistance));
                // Moves the random street position to the nearest vehicle spawn point, whose
                // heading becomes the car's heading.
                localSpawn.GetClosestVehicleSpawnPoint(out localSpecificSpawn);
                localAngle = localSpecificSpawn.Heading;
                localNextSpawn = localSpecificSpawn.Position;

                // The moved point is checked, not the raw one, because moving it can take it
                // outside the band. Both bounds are strict, so a point exactly at either limit is
                // rejected.
                if (Vector3.Distance(Game.LocalPlayer.Character.Position, localNextSpawn) > ConfigManager.MinCallDistance && Vector3.Distance(Game.LocalPlayer.Character.Position, localNextSpawn) < ConfigManager.MaxCallDistance)
                    break;
                // Lets the game run a tick between attempts, so the search does not block the
                // fiber.
                GameFiber.Yield();
                loopIndexer++;
            }
            while (loopIndexer <= 10);

            if (loopIndexer > 10)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                torsaNex.SystemLibrary.SharedFuncs.torsaNexLogWarn(torsaNex.SystemLibrary.SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Stolen Sheriff callout", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                // Records the ending as expected, so End does not report it as a forced close.
                PlayerEndingCall = true;
                return false;
            }

            localVeh = torsaNex.SystemLibrary.SharedFuncs.CreatePoliceCar(localNextSpawn, SharedFuncs.LEOTypes.LSSD);
            localVeh.Heading = localAngle;
            SharedVars.dlSuspect1 = torsaNex.SystemLibrary.SharedFuncs.CreateSuspectPed(localNextSpawn, 0f);
            // Seat index -1 is the driver's seat, so the suspect drives the car.
            SharedVars.dlSuspect1.WarpIntoVehicle(localVeh, -1);

            // Runs after both entities are created. This failure path returns without setting
            // PlayerEndingCall.
            if (!SharedVars.dlSuspect1.Exists() || !localVeh.Exists())
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                torsaNex.SystemLibrary.SharedFuncs.torsaNexLogError(torsaNex.SystemLibrary.SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                return false;
            }

            Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 ATTENTION_ALL_UNITS_01 CRIME_GRAND_THEFT_AUTO_02 CRIME_STOLEN_POLICE_VEHICLE IN_OR_ON_POSITION UNITS_RESPOND_CODE_03_01 OUTRO_03", localNextSpawn);
            // The area blip has a radius of 30. The callout is dropped if the player is within 15
            // units of the suspect.
            ShowCalloutAreaBlipBeforeAccepting(localNextSpawn, 30f);
            AddMinimumDistanceCheck(15f, SharedVars.dlSuspect1.Position);
            CalloutMessage = "Reports of a stolen Sheriff Unit on the run.";
            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            CalloutPosition = localNextSpawn;

            return base.OnBeforeCalloutDisplayed();
        }
        public override bool OnCalloutAccepted()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCStolenSheriffUnit;            
            SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
            SharedVars.dlBlip_Sus1.IsFriendly = true;
            // A large, half-transparent blip. It is flagged friendly until the pursuit starts.
            SharedVars.dlBlip_Sus1.Scale = 6.5f;
            SharedVars.dlBlip_Sus1.Alpha = 0.5f;
            SharedVars.dlBlip_Sus1.Color = Color.Yellow;
            SharedVars.dlBlip_Sus1.EnableRoute(System.Drawing.Color.Yellow);
            dlSystem.SendDispatchMessage("Respond ~r~Code 3 ~w~and stop the stolen unit!");
            
            return base.OnCalloutAccepted();
        }

        public override void OnCalloutNotAccepted()
        {
            base.OnCalloutNotAccepted();
            // Each entity is checked with Exists first, because the displayed step may have failed
            // before creating it.
            if (SharedVars.dlSuspect1.Exists()) { SharedVars.dlSuspect1.Delete(); }
            if (localVeh.Exists()) { localVeh.Delete(); }
            if (SharedVars.dlBlip_Sus1.Exists()) { SharedVars.dlBlip_Sus1.Delete(); }
        }

        public override void Process()
        {
            base.Process();
            // ProcessCheckA makes sure the cruise task at speed 20 is given only once, before the
            // player comes close.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlSuspect1.Position) < 200f && !IsOnScene && !IsInPursuit && !ProcessCheckA)
            {
                SharedVars.dlSuspect1.Tasks.CruiseWithVehicle(20f, (VehicleDrivingFlags)262710);
                ProcessCheckA = true;
            }

            // Both flags are set inside this block, so the pursuit is created only once, and only
            // while the car is on screen.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlSuspect1.Position) < 70f && !IsOnScene && !IsInPursuit && localVeh.IsOnScreen)
            {
                IsOnScene = true;
                IsInPursuit = true;
                SharedVars.dlBlip_Sus1.IsFriendly = false;
                // The route blip is removed once the chase begins.
                SharedVars.dlBlip_Sus1.Delete();
                Chase = Functions.CreatePursuit();
                // Sets the driver's ability and aggressiveness to 1.0 through natives.
                NativeFunction.CallByName<uint>("SET_DRIVER_ABILITY", SharedVars.dlSuspect1, 1.0f);
                NativeFunction.CallByName<uint>("SET_DRIVER_AGGRESSIVENESS", SharedVars.dlSuspect1, 1.0f);
                Functions.AddPedToPursuit(Chase, SharedVars.dlSuspect1);
                Functions.SetPursuitIsActiveForPlayer(Chase, true);
                Game.DisplaySubtitle("Pursue and stop the ~r~STOLEN SHERIFF UNIT!");
                Functions.SetPursuitAsCalledIn(Chase);
                Functions.SetPursuitCopsCanJoin(Chase, true);
            }

            // Ends the call as soon as the pursuit stops running, whatever the outcome.
            if (IsInPursuit && !Functions.IsPursuitStillRunning(Chase))
            {
                if (SharedVars.dlBlip_Sus1.Exists()) { SharedVars.dlBlip_Sus1.Delete(); }
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
            }


        }

        public override void End()
        {
            // Blocks the calling fiber for 2.5 seconds before cleanup.
            GameFiber.Wait(2500);

            // Any ending reached without PlayerEndingCall set is logged as a forced close.
            if (!PlayerEndingCall)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.ForceClosed);
                torsaNex.SystemLibrary.SharedFuncs.torsaNexLogError(torsaNex.SystemLibrary.SharedFuncs.SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Stolen Sheriff", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
            }

            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;
            SharedFuncs.ResetAllCallRelatedGlobalVars();

            // The car is dismissed rather than deleted, so the game releases it instead of
            // removing it.
            if (localVeh.Exists()) { localVeh.Dismiss(); }
            dlSystem.SendCode4();
            base.End();
        }
    }
}
