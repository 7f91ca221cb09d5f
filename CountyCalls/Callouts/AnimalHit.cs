/*
 * Sets up and runs an LSPDFR callout in which a damaged civilian car, with its driver inside, and
 * a dead animal are spawned on a road within the configured call distance of the player.
 * OnBeforeCalloutDisplayed looks for a street spawn point and creates the three entities; the
 * driver is held in the shared SharedVars.dlSuspect1 slot rather than in a field. If no spawn
 * point is found or any entity is missing, it rejects the callout. OnCalloutAccepted adds a route
 * blip to the driver. Process makes the driver step out and face the player once they are near,
 * and only then lets the end-call input finish the call. End and OnCalloutNotAccepted remove or
 * release the entities and clear the shared state.
 */
using CountyCalls.CommonVars;
using torsaNex;
using torsaNex.SystemLibrary;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace CountyCalls.Callouts
{
    /// <summary>
    /// Registers the callout with LSPDFR under this display name, with medium probability of being
    /// chosen.
    /// </summary>
    [CalloutInfo("CC Animal Hit Call", CalloutProbability.Medium)]
    public class AnimalHit : Callout
    {
        private Vehicle localVeh;

        private Ped localRoadkill;

        private Vector3 localSpawn;

        /// <summary>
        /// Point 2.5 units ahead of the car's front, computed from the car, where the animal is
        /// spawned.
        /// </summary>
        private Vector3 localNextSpawn;

        /// <summary>
        /// Raw street position from one search attempt, before it is snapped to a vehicle spawn
        /// point.
        /// </summary>
        private Vector3 localtmpSpawn;

        /// <summary>
        /// Snapped spawn point that supplies both the position and the heading used for the car.
        /// </summary>
        private SpawnPoint localSpecificSpawn;

        private Model localRoadkillModel;

        /// <summary>
        /// Latches true the first time the player comes within 20 units, so the arrival block in
        /// Process runs once and the end-call input only works after arrival.
        /// </summary>
        private bool IsOnScene;

        private float localAngle;

        /// <summary>
        /// Set when the player ends the call or the spawn search gives up; End logs an error if it
        /// is still false.
        /// </summary>
        private bool PlayerEndingCall;

        public override bool OnBeforeCalloutDisplayed()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCAnimalHit;
            dlSystem.PreppingCall = true;
            // Counts failed spawn attempts.
            int i = 0;

            //Find Valid Spawn
            while (true)
            {
                // Picks a random point in the ring between MinCallDistance and MaxCallDistance
                // around the player, then moves it onto the nearest street.
                localtmpSpawn = World.GetNextPositionOnStreet(Game.LocalPlayer.Character.Position.Around(ConfigManager.MinCallDistance, ConfigManager.MaxCallDistance));
                localtmpSpawn.GetClosestVehicleSpawnPoint(out localSpecificSpawn);

                localAngle = localSpecificSpawn.Heading;
                localSpawn = localSpecificSpawn.Position;

                // Snapping can push the point out of the ring, so the distance is checked again
                // with strict bounds; with a 200–800 ring, a point that lands 150 away is retried.
                if (Vector3.Distance(Game.LocalPlayer.Character.Position, localSpawn) > ConfigManager.MinCallDistance
                    && Vector3.Distance(Game.LocalPlayer.Character.Position, localSpawn) < ConfigManager.MaxCallDistance)
                {
                    break;
                }
                else
                {
                    // Yields a frame between attempts so the search does not stall the game.
                    GameFiber.Yield();
                    i++;
                }

                // The counter is only raised on failure and checked after the increment, so the
                // search gives up after the 11th failed try (i becomes 11).
                if (i > 10)
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                    SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Animal Hit callout", new StackFrame(0).GetFileLineNumber());
                    PlayerEndingCall = true;
                    return false;
                }
            }

            SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localSpawn, 0f, 3);

            localVeh = SharedFuncs.CreateVehicle(localSpawn, localAngle, SharedVars.CarTypes.Normal);
            localVeh.EngineHealth = 380f;

            // Depends on localVeh already existing; AssignlocalRoadkill reads localNextSpawn, so
            // this order must be kept.
            localNextSpawn = localVeh.GetOffsetPositionFront(2.5f);
            AssignlocalRoadkill();

            // All three entities are required; returning false keeps the callout from being
            // offered.
            if (!SharedVars.dlSuspect1.Exists() || !localVeh.Exists() || !localRoadkill.Exists())
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                return false;
            }
            else
            {
                // Seat index -1 is the driver's seat in RAGE.
                SharedVars.dlSuspect1.WarpIntoVehicle(localVeh, -1);
                localVeh.Deform(new Vector3(0f, 0.5f, 0f), 300f, 300f);

                ShowCalloutAreaBlipBeforeAccepting(localSpawn, 30f);
                // Stops the callout from being offered while the player is already within 15 units
                // of the driver.
                AddMinimumDistanceCheck(15f, SharedVars.dlSuspect1.Position);

                CalloutMessage = "Reports of a vehicle colliding with an animal.";
                CalloutAdvisory = "~y~**County Callouts 1.0.0";
                CalloutPosition = localSpawn;

                Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 WE_HAVE CRIME_CIVILIAN_NEEDING_ASSISTANCE_02 IN_OR_ON_POSITION OUTRO_03", localSpawn);

                SharedFuncs.torsaNexLog(SharedFuncs.SoldeToPlugins.CountyCallouts, "Stage Log - Called OnBeforeCalloutDisplayed - Success");
                return base.OnBeforeCalloutDisplayed();
            }
        }

        public override bool OnCalloutAccepted()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCAnimalHit;

            SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
            SharedVars.dlBlip_Sus1.IsFriendly = true;
            SharedVars.dlBlip_Sus1.Color = System.Drawing.Color.Yellow;
            SharedVars.dlBlip_Sus1.EnableRoute(System.Drawing.Color.Yellow);
            SharedFuncs.SetPedAsSuspect(SharedVars.dlSuspect1);
            dlSystem.SendDispatchMessage("Respond Code 2 and locate the incident.");

            SharedFuncs.torsaNexLog(SharedFuncs.SoldeToPlugins.CountyCallouts, "Stage Log - Called OnCalloutAccepted - Success");
            return base.OnCalloutAccepted();
        }

        public override void OnCalloutNotAccepted()
        {
            base.OnCalloutNotAccepted();

            if (SharedVars.dlSuspect1.Exists())
            {
                SharedVars.dlSuspect1.Delete();
            }

            if (localRoadkill.Exists())
            {
                localRoadkill.Delete();
            }

            if (localVeh.Exists())
            {
                localVeh.Delete();
            }

            if (SharedVars.dlBlip_Sus1.Exists())
            {
                SharedVars.dlBlip_Sus1.Delete();
            }

            SharedFuncs.torsaNexLog(SharedFuncs.SoldeToPlugins.CountyCallouts, "Stage Log - Called OnCalloutNotAccepted - Success");
        }

        public override void Process()
        {
            base.Process();

            // Process runs every tick, and the IsOnScene check makes this arrival block run only
            // once.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlSuspect1.Position) < 20f && !IsOnScene)
            {
                SharedFuncs.DisplayKeyAlert(2);
                SharedVars.dlSuspect1.Tasks.LeaveVehicle(LeaveVehicleFlags.None);
                SharedVars.dlSuspect1.SetShouldFacePlayer(true);
                IsOnScene = true;
            }

            // The keyboard path needs EndCallKey both pressed this tick and still held. The
            // controller path needs the modifier button pressed and ControllerEndCallKey held
            // right now.
            if ((Game.IsKeyDown(ConfigManager.EndCallKey) && IsOnScene) || (Game.IsControllerButtonDown(ConfigManager.ControllerEndCallKeyMod) && IsOnScene))
            {
                if (Game.IsKeyDownRightNow(ConfigManager.EndCallKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerEndCallKey))
                {
                    SharedFuncs.EndCallAnim();
                    PlayerEndingCall = true;
                    SharedFuncs.torsaNexLog(SharedFuncs.SoldeToPlugins.CountyCallouts, "Stage Log - Player called for end of call");
                    SharedFuncs.ResetAllCallRelatedGlobalVars();
                    End();
                }
            }
        }

        public void AssignlocalRoadkill()
        {
            Random randomGenerator = new Random();
            // The upper bound is exclusive, so the result is 1, 2 or 3, and each value maps to one
            // animal model.
            int randomInteger = randomGenerator.Next(1, 4);

            if (randomInteger == 1)
            {
                localRoadkillModel = "a_c_deer";
            }
            else if (randomInteger == 2)
            {
                localRoadkillModel = "a_c_cow";
            }
            else if (randomInteger == 3)
            {
                localRoadkillModel = "a_c_boar";
            }
            else
            {
                localRoadkillModel = "a_c_deer";
            }

            localRoadkill = new Ped(localRoadkillModel, localNextSpawn, 0f);
            // Zero health plus ragdoll makes the animal lie dead on the road at the spot in front
            // of the car.
            localRoadkill.Health = 0;
            localRoadkill.IsRagdoll = true;
        }

        public override void End()
        {
            // Blocks the calling fiber for 2.5 seconds before any cleanup runs.
            GameFiber.Wait(2500);
            if (PlayerEndingCall == false)
            {
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Animal Hit", new StackFrame(0).GetFileLineNumber());
            }

            // Clears the running-callout markers so another callout can start.
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;
            SharedFuncs.ResetAllCallRelatedGlobalVars();

            // Dismiss hands the animal and car back to the game for normal cleanup instead of
            // removing them at once.
            if (localRoadkill.Exists())
            {
                localRoadkill.Dismiss();
            }

            if (localVeh.Exists())
            {
                localVeh.Dismiss();
            }

            dlSystem.SendCode4();
            
            base.End();
        }
    }
}
