/*
 * Runs a domestic-disturbance callout under LSPD First Response. OnBeforeCalloutDisplayed picks a
 * spawn between 190 and 1400 units from the player and readies the interior that spawn names.
 * SetupCallout then rolls a scenario and a start layout and creates the suspects in the shared
 * SharedVars slots. Once the callout is accepted, Process runs every tick and moves through
 * one-shot stages latched by bool fields: at 200 units a deputy may spawn, at 50 units the peds
 * are placed, at 25 units the scene starts, and within 10 units the first suspect may attack. It
 * also handles entering and leaving the interior through a door prompt and lets the player end the
 * call with a key. End must run last, because it resets the globals and deactivates the interior.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using torsaNex;
using torsaNex.SystemLibrary;
using CountyCalls.CommonVars;
using static LSPD_First_Response.Mod.API.Functions;
using System.Diagnostics;
using Rage.Native;
using System.Media;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace CountyCalls.Callouts
{
    /// <summary>
    /// The attribute makes the class a callout that LSPD First Response can offer under this name,
    /// with medium probability.
    /// </summary>
    [CalloutInfo("CC Domestic Call", CalloutProbability.Medium)]
    public class Domestic : Callout
    {
        /// <summary>
        /// Holds the chosen DomesticSpawn entry: Item1 is the doorstep position, Item2 is the
        /// heading used when the player returns outside, and Item3 selects the interior.
        /// </summary>
        private Tuple<Vector3, float, int> ChosenSpawnData;
        private Vector3 CallPosition;
        private float CallHeading;
        private int SelectedInterior;
        /// <summary>
        /// Chooses the dispatch text and some behaviour: 3 may arm the first suspect, 4 spawns a
        /// deputy and car, and 5 makes the pair fight outside.
        /// </summary>
        private int SetupScenario;
        /// <summary>
        /// Sets the layout: 1 puts both suspects outside, 2 puts both inside, and 3 puts the first
        /// suspect outside and the second inside.
        /// </summary>
        private int StartLocation;
        /// <summary>
        /// True between the door teleport and the exit teleport. While it is set, the end-call key
        /// is refused, the exit prompt is active and fall recovery is armed.
        /// </summary>
        private bool IsPlayerInside;
        /// <summary>
        /// Declared but never read or written in the code shown here.
        /// </summary>
        private bool HasKnocked;
        /// <summary>
        /// One-shot latch, so the 10-unit proximity block runs only once per call.
        /// </summary>
        private bool Suspect1CheckA;
        /// <summary>
        /// Becomes true at the 25-unit stage. Until then the keyboard path of the end-call check
        /// cannot fire.
        /// </summary>
        private bool CanEndCall;
        /// <summary>
        /// Set in SetupCallout from StartLocation. CleanResetPeds reads it to decide whether an
        /// uncuffed suspect sitting in a vehicle is deleted.
        /// </summary>
        private bool Suspect1IsInside;
        /// <summary>
        /// Also gates the second suspect's greeting on the first entry.
        /// </summary>
        private bool Suspect2IsInside;
        /// <summary>
        /// Set when the player leaves while the second suspect is dead, so re-entering does not
        /// create a fresh second suspect. End clears it.
        /// </summary>
        private bool DoNotRespawnSuspect2;
        /// <summary>
        /// Set at the 25-unit stage in scenario 3. It drives the attack at 10 units and hides the
        /// door prompt for StartLocation 3.
        /// </summary>
        private bool IsSuspect1Armed;
        /// <summary>
        /// Latch for the 25-unit stage. The end-call keyboard path also needs it.
        /// </summary>
        private bool IsOnScene;
        /// <summary>
        /// Latch for the 50-unit stage, so ped placement happens once.
        /// </summary>
        private bool IsInRange;
        /// <summary>
        /// Set by the player's end path and by End. Nearly every Process block checks it, so
        /// nothing restarts during teardown.
        /// </summary>
        private bool EndingCall;
        /// <summary>
        /// Latch for the 200-unit stage. It is set even when no deputy is spawned, so the check
        /// runs once.
        /// </summary>
        private bool DeputiesOnSceneSpawn;
        /// <summary>
        /// Indoor spot for the first suspect, filled at the 50-unit stage.
        /// </summary>
        private Vector3 InteriorPos1;
        /// <summary>
        /// Indoor spot used when the second suspect is created on entry.
        /// </summary>
        private Vector3 InteriorPos2;
        /// <summary>
        /// Where the player lands on entry. It also serves as the exit trigger point and the
        /// fall-recovery target.
        /// </summary>
        private Vector3 InteriorPosPlayer;
        private float InteriorPlayerHeading;
        /// <summary>
        /// Latch so the StartLocation 3 subtitle is shown once.
        /// </summary>
        private bool InformMessage;
        private Blip LocationBlip;
        private Vector3 localSus1Spawn;
        private Vector3 localSus2Spawn;
        private SpawnPoint localSpecificSpawn;
        private Vector3 localTmpSpawn;
        private float localAngle;
        /// <summary>
        /// The deputy car's position after its 6-unit shift. It is kept so the car can be recreated
        /// here when the player exits.
        /// </summary>
        private Vector3 localSpawnPoint;
        private Vector3 localDepSpawnPoint;
        /// <summary>
        /// The deputy's car. The end path walks the deputy back to it, and the exit path recreates
        /// it.
        /// </summary>
        private Vehicle localDepVeh;
        /// <summary>
        /// Marks that this callout set dlSystem.BlockHelpMessages, so only this callout's prompt
        /// clears the block again.
        /// </summary>
        private bool ShownDisplay;
        /// <summary>
        /// True when the end or abort was deliberate. End logs a crash when it is false.
        /// </summary>
        private bool PlayerEndingCall;
        /// <summary>
        /// Limits fall recovery to once per accepted call.
        /// </summary>
        private bool FallProtectUsed;
        /// <summary>
        /// Greeting speech plays only on the first entry. OnCalloutAccepted resets this to true.
        /// </summary>
        private bool IsFirstEntrance = true;
        /// <summary>
        /// Interior id found at load time. End passes it to SET_INTERIOR_ACTIVE.
        /// </summary>
        private uint ChosenInt;
        /// <summary>
        /// Refilled from CommonVariables.DomesticSpawn each time a callout instance is displayed.
        /// </summary>
        private TupleList<Vector3, float, int> ValidDomesticSpawns = new TupleList<Vector3, float, int>();

        /// <summary>
        /// Picks the location, loads the interior and spawns the suspects before the offer appears.
        /// Returning false turns the offer down, and PlayerEndingCall is set first so End, if it
        /// runs, does not flag the call as crashed.
        /// </summary>
        public override bool OnBeforeCalloutDisplayed()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCDomestic;
            dlSystem.PreppingCall = true;
            dlSystem.DidCallCrash = false;
            PlayerEndingCall = false;

            // Spawn validation
            foreach (var item in CountyCalls.CommonVars.CommonVariables.DomesticSpawn)
            {
                // Keeps spawns strictly between 190 and 1400 units from the player. A spawn 800
                // away qualifies, while one 150 or 1500 away is skipped.
                if (Vector3.Distance(item.Item1, Game.LocalPlayer.Character.Position) < 1400 && Vector3.Distance(item.Item1, Game.LocalPlayer.Character.Position) > 190)
                {
                    ValidDomesticSpawns.Add(item);
                }
            }

            // With no spawn in range, an error is sent and the offer is dropped before anything is
            // created.
            if (ValidDomesticSpawns.Count == 0)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Domestic Dispute", new StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;
            }
            // Next(Count) returns 0 to Count-1, so each valid spawn is equally likely.
            ChosenSpawnData = ValidDomesticSpawns[SharedVars.rnd.Next(ValidDomesticSpawns.Count)];

            CallPosition = ChosenSpawnData.Item1;
            CallHeading = ChosenSpawnData.Item2;
            SelectedInterior = ChosenSpawnData.Item3;

            // Clears ambient peds within 75 units of the doorstep and of both interiors' fixed
            // coordinates before any suspect is created.
            SharedFuncs.ClearAreaOfPeds(CallPosition, 75f);
            SharedFuncs.ClearAreaOfPeds(new Vector3(260.637f, -999.912f, -99.0086f), 75f);
            SharedFuncs.ClearAreaOfPeds(new Vector3(347.832f, -1008.25f, -99.1963f), 75f);

            SharedFuncs.torsaNexLog(SharedFuncs.SoldeToPlugins.CountyCallouts, "Attempting to find and load selected interior ID");
            // For interior 1, the interior id is looked up at the fixed coordinates and the listed
            // natives are called on it in order. The interior is uncapped if it reports being
            // capped.
            if (SelectedInterior == 1)
            {
                // Domestic - Nice Apartment
                ChosenInt = NativeFunction.Natives.GET_INTERIOR_AT_COORDS<uint>(260.637f, -999.912f, -99.0086f);
                Game.LogTrivial("Debug: Interior ID found: " + ChosenInt.ToString());
                NativeFunction.Natives.x2CA429C029CCF247(ChosenInt);
                NativeFunction.Natives.xE37B76C387BE28ED(ChosenInt, true);
                NativeFunction.Natives.x6170941419D7D8EC(ChosenInt, 0);
                if (NativeFunction.Natives.IS_INTERIOR_CAPPED<bool>(ChosenInt))
                {
                    NativeFunction.Natives.CAP_INTERIOR(ChosenInt, 0);
                }
            }
            else if (SelectedInterior == 2)
            {
                // Domestic - Deperate Apartment
                ChosenInt = NativeFunction.Natives.GET_INTERIOR_AT_COORDS<uint>(347.832f, -1008.25f, -99.1963f);
                Game.LogTrivial("Debug: Interior ID found: " + ChosenInt.ToString());
                NativeFunction.Natives.x2CA429C029CCF247(ChosenInt);
                NativeFunction.Natives.xE37B76C387BE28ED(ChosenInt, true);
                NativeFunction.Natives.x6170941419D7D8EC(ChosenInt, 0);
                if (NativeFunction.Natives.IS_INTERIOR_CAPPED<bool>(ChosenInt))
                {
                    NativeFunction.Natives.CAP_INTERIOR(ChosenInt, 0);
                }
            }
            // Must run after CallPosition and CallHeading are set, because the suspects spawn at
            // them. The check after it aborts if the first suspect was not created.
            SetupCallout();
            if (!SharedVars.dlSuspect1.Exists())
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;
            }
            // Shows a 30-unit area before acceptance. The distance check keeps the offer from
            // starting while the player is within 30 units.
            ShowCalloutAreaBlipBeforeAccepting(CallPosition, 30f);
            AddMinimumDistanceCheck(30f, CallPosition);
            // Scenario 0 and any other value fall through to the first message.
            if (SetupScenario == 1)
            {
                CalloutMessage = "Neighbors reporting lots of shouting inside of a residence.";
            }
            else if (SetupScenario == 2)
            {
                CalloutMessage = "911 call of shouting and loud crashing from residence.";
            }
            else if (SetupScenario == 3)
            {
                CalloutMessage = "All units, 911 report of possible gunshot and shouting at residence.";
            }
            else if (SetupScenario == 4)
            {
                CalloutMessage = "Deputies are requesting assistance with a domestic dispute.";
            }
            else if (SetupScenario == 5)
            {
                CalloutMessage = "Neighbor called 911, reporting residents fighting in front yard.";
            }
            else
            {
                CalloutMessage = "Neighbors reporting lots of shouting inside of a residence.";
            }
            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            CalloutPosition = CallPosition;
            // Plays the dispatcher line from the listed scanner tokens, ending with the call's
            // position.
            PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 CITIZENS_REPORT_02 CRIME_DISTURBING_THE_PEACE_02 SUSPECT_LAST_SEEN_01 IN_OR_ON_POSITION OUTRO_03", CallPosition);
            return base.OnBeforeCalloutDisplayed();
        }

        /// <summary>
        /// Marks this callout as running and as the last one run. It routes a red blip to the
        /// doorstep and resets the per-run entry and fall flags.
        /// </summary>
        public override bool OnCalloutAccepted()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCDomestic;
            SharedVars.LastCalloutRunning = SharedVars.dlCallouts.CCDomestic;
            LocationBlip = new Blip(CallPosition);
            LocationBlip.Color = Color.Red;
            LocationBlip.EnableRoute(Color.Red);
            dlSystem.SendDispatchMessage("Respond to the call and deal with the ongoing situation.");
            IsFirstEntrance = true;
            FallProtectUsed = false;
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Only blips and suspects need cleanup here, because the deputy and car are not spawned
        /// until Process runs at 200 units.
        /// </summary>
        public override void OnCalloutNotAccepted()
        {
            if (LocationBlip.Exists()) { LocationBlip.Delete(); }
            if (SharedVars.dlBlip_Sus1.Exists()) { SharedVars.dlBlip_Sus1.Delete(); }
            if (SharedVars.dlBlip_LEO1.Exists()) { SharedVars.dlBlip_LEO1.Delete(); }
            if (SharedVars.dlSuspect1.Exists())
            {
                SharedVars.dlSuspect1.Dismiss();
            }
            if (SharedVars.dlSuspect2.Exists())
            {
                SharedVars.dlSuspect2.Dismiss();
            }
            PlayerEndingCall = true;
            base.OnCalloutNotAccepted();
        }

        /// <summary>
        /// Called every tick while the call runs. The blocks are independent ifs checked top to
        /// bottom, so on a fast arrival several distance stages can fire in the same tick in the
        /// order written.
        /// </summary>
        public override void Process()
        {
            // This is when the player ends the callout while being at the scene.
            if (((Game.IsKeyDown(ConfigManager.EndCallKey) || (Game.IsKeyDown(ConfigManager.EndCallKey) && ConfigManager.EndCallKey != Keys.End)) && IsOnScene && CanEndCall) || (Game.IsControllerButtonDown(ConfigManager.ControllerEndCallKeyMod)))
            {
                if ((Game.IsKeyDownRightNow(ConfigManager.EndCallKey) || Game.IsKeyDownRightNow(ConfigManager.EndCallKey)) || (Game.IsControllerButtonDownRightNow(ConfigManager.ControllerEndCallKey)))
                {
                    // Ending from inside is refused, because the player would stay in the interior
                    // after cleanup.
                    if (!IsPlayerInside)
                    {
                        PlayerEndingCall = true;
                        torsaNex.SystemLibrary.SharedFuncs.EndCallAnim();
                        if (LocationBlip.Exists()) { LocationBlip.Delete(); }
                        if (SharedVars.dlBlip_Sus1.Exists()) { SharedVars.dlBlip_Sus1.Delete(); }
                        if (SharedVars.dlBlip_Sus2.Exists()) { SharedVars.dlBlip_Sus2.Delete(); }
                        if (SharedVars.dlBlip_LEO1.Exists()) { SharedVars.dlBlip_LEO1.Delete(); }
                        // Before cleanup, the live deputy gives up facing the player, waits 1
                        // second, walks to within 4 units of the car for up to 3 seconds and gets
                        // in the driver seat. These waits block the callout fiber.
                        if (SharedVars.dlBackup1.Exists() && (SharedVars.dlBackup1.IsAlive) && localDepVeh.Exists())
                        {
                            SharedFuncs.IsPedCalloutBackup(SharedVars.dlBackup1);
                            SharedVars.dlBackup1.SetShouldFacePlayer(false);
                            SharedVars.dlBackup1.Tasks.Clear();
                            GameFiber.Wait(1000);
                            SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(localDepVeh.Position.Around2D(4f), 0f, 1.7f).WaitForCompletion(3000);
                            SharedVars.dlBackup1.Tasks.EnterVehicle(localDepVeh, -1);
                            SharedVars.dlBackup1.KeepTasks = true;
                        }
                        // Peds are cleaned before End because End clears the shared call globals.
                        CleanResetPeds();
                        EndingCall = true;
                        End();
                    }
                    else
                    {
                        Game.DisplayHelp("~r~[Alert!]: ~y~You must be outside to end the current callout.");
                    }
                }
            }
            // This will run before the player gets to the selected point.
            if (Game.LocalPlayer.Character.Position.DistanceTo(CallPosition) < 200f && !IsOnScene && !IsInRange && !EndingCall && !DeputiesOnSceneSpawn)
            {
                if (SetupScenario == 4)
                {
                    // The car is placed at the closest vehicle spawn point to the nearest street
                    // position, shifted 6 units right. The deputy is created a further 6 units
                    // right and then warped into the driver seat.
                    localTmpSpawn = World.GetNextPositionOnStreet(CallPosition);
                    localTmpSpawn.GetClosestVehicleSpawnPoint(out localSpecificSpawn);
                    localAngle = localSpecificSpawn.Heading;
                    Vector3 localTmpSpawn2 = localSpecificSpawn.Position;
                    localDepVeh = SharedFuncs.CreatePoliceCar(localTmpSpawn2, SharedFuncs.LEOTypes.LSSD);
                    localDepVeh.Heading = localAngle;
                    localSpawnPoint = localDepVeh.GetOffsetPositionRight(6f);
                    localDepVeh.SetPositionWithSnap(localSpawnPoint);
                    localDepSpawnPoint = localDepVeh.GetOffsetPositionRight(6f);
                    SharedVars.dlBackup1 = SharedFuncs.CreateBackupPed(localDepSpawnPoint, 0.0f, SharedFuncs.LEOTypes.LSSD);
                    SharedVars.dlBackup1.WarpIntoVehicle(localDepVeh, -1);
                    // Turns the emergency lights on with the siren silent and the engine running.
                    localDepVeh.IsSirenOn = true;
                    localDepVeh.IsSirenSilent = true;
                    localDepVeh.IsEngineOn = true;
                    SharedVars.dlBlip_LEO1 = SharedVars.dlBackup1.AttachBlip();
                    SharedVars.dlBlip_LEO1.Color = Color.Blue;
                }
                DeputiesOnSceneSpawn = true;
            }
            // This will run at the selected point to setup the place and positioning of the peds that will be processed later on.
            if (Game.LocalPlayer.Character.Position.DistanceTo(CallPosition) < 50f && !IsOnScene && !IsInRange && !EndingCall)
            {
                IsInRange = true;
                SharedFuncs.ClearAreaOfPeds(CallPosition, 30f);
                // Both suspects are outside and get red blips, and the location blip is removed.
                if (StartLocation == 1)
                {
                    SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
                    SharedVars.dlBlip_Sus1.Color = Color.Red;
                    SharedVars.dlBlip_Sus2 = SharedVars.dlSuspect2.AttachBlip();
                    SharedVars.dlBlip_Sus2.Color = Color.Red;
                    if (LocationBlip.Exists()) { LocationBlip.Delete(); }
                    if (SetupScenario == 4)
                    {
                        // The deputy leaves the car (waiting up to 3.5 seconds), walks toward a
                        // point within 20 units of the first suspect, turns to face them and loops
                        // an idle animation.
                        SharedVars.dlBackup1.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(3500);
                        SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(SharedVars.dlSuspect1.Position.Around2D(20f), SharedVars.dlBackup1.CalculateHeadingTowardsEntity(SharedVars.dlSuspect1), 20f);
                        SharedVars.dlBackup1.Tasks.AchieveHeading(SharedVars.dlBackup1.CalculateHeadingTowardsEntity(SharedVars.dlSuspect1), 1000);
                        SharedVars.dlBackup1.Tasks.PlayAnimation("amb@world_human_cop_idles@male@base", "base", 3.0f, AnimationFlags.Loop | AnimationFlags.CancelableWithMovement);
                    }
                }
                else if (StartLocation == 2)
                {
                    // Interior 1
                    if (SelectedInterior == 1)
                    {
                        InteriorPos1 = new Vector3(260.637f, -999.912f, -99.0086f);
                        InteriorPos2 = new Vector3(264.831f, -997.529f, -99.0086f);
                    }
                    // Interior 2
                    else if (SelectedInterior == 2)
                    {
                        // Next(1, 5) returns 1 to 4, so each suspect independently gets one of
                        // four fixed spots. For example, rolls of 2 and 4 put them at the second
                        // listed spot and the last one.
                        int intPos1 = SharedVars.rnd.Next(1, 5);
                        int intPos2 = SharedVars.rnd.Next(1, 5);
                        if (intPos1 == 1)
                        {
                            InteriorPos1 = new Vector3(346.4773f, -1010.415f, -99.19617f);
                        }
                        else if (intPos1 == 2)
                        {
                            InteriorPos1 = new Vector3(348.2166f, -1008.16f, -99.19617f);
                        }
                        else if (intPos1 == 3)
                        {
                            InteriorPos1 = new Vector3(347.6255f, -1004.227f, -99.19617f);
                        }
                        else
                        {
                            InteriorPos1 = new Vector3(347.7001f, -1000.739f, -99.19617f);
                        }
                        if (intPos2 == 1)
                        {
                            InteriorPos2 = new Vector3(346.0171f, -1005.907f, -99.19617f);
                        }
                        else if (intPos2 == 2)
                        {
                            InteriorPos2 = new Vector3(343.0875f, -1002.505f, -99.19617f);
                        }
                        else if (intPos2 == 3)
                        {
                            InteriorPos2 = new Vector3(351.8825f, -996.4363f, -99.19621f);
                        }
                        else
                        {
                            InteriorPos2 = new Vector3(344.6213f, -996.2421f, -99.19621f);
                        }
                    }
                    // Interior 3
                    else if (SelectedInterior == 3)
                    {
                        InteriorPos1 = new Vector3(1, 2, 3);
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 4
                    else if (SelectedInterior == 4)
                    {
                        InteriorPos1 = new Vector3(1, 2, 3);
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 5
                    else if (SelectedInterior == 5)
                    {
                        InteriorPos1 = new Vector3(1, 2, 3);
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 6
                    else if (SelectedInterior == 6)
                    {
                        InteriorPos1 = new Vector3(1, 2, 3);
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // The first suspect is moved indoors. The second is created only when the
                    // player enters, if that slot is empty.
                    SharedVars.dlSuspect1.SetPositionWithSnap(InteriorPos1);
                    if (SetupScenario == 4)
                    {
                        SharedVars.dlBackup1.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(3500);
                        // With both suspects inside, the deputy waits near the doorstep and faces
                        // the player.
                        SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(CallPosition.Around(20f), 0f, 1f);
                        SharedVars.dlBackup1.Tasks.PlayAnimation("amb@world_human_cop_idles@male@base", "base", 3.0f, AnimationFlags.Loop | AnimationFlags.CancelableWithMovement);
                        SharedVars.dlBackup1.SetShouldFacePlayer(true);
                    }
                }
                else if (StartLocation == 3)
                {
                    // Only the second suspect's indoor spot is needed, because the first suspect
                    // stays outside and gets a blip.
                    if (SelectedInterior == 1)
                    {
                        InteriorPos2 = new Vector3(260.129f, -996.683f, -99.0086f);
                    }
                    // Interior 2
                    else if (SelectedInterior == 2)
                    {
                        int intPos2 = SharedVars.rnd.Next(1, 5);
                        if (intPos2 == 1)
                        {
                            InteriorPos2 = new Vector3(346.0171f, -1005.907f, -99.19617f);
                        }
                        else if (intPos2 == 2)
                        {
                            InteriorPos2 = new Vector3(343.0875f, -1002.505f, -99.19617f);
                        }
                        else if (intPos2 == 3)
                        {
                            InteriorPos2 = new Vector3(351.8825f, -996.4363f, -99.19621f);
                        }
                        else
                        {
                            InteriorPos2 = new Vector3(344.6213f, -996.2421f, -99.19621f);
                        }
                    }
                    // Interior 3
                    else if (SelectedInterior == 3)
                    {
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 4
                    else if (SelectedInterior == 4)
                    {
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 5
                    else if (SelectedInterior == 5)
                    {
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    // Interior 6
                    else if (SelectedInterior == 6)
                    {
                        InteriorPos2 = new Vector3(1, 2, 3);
                    }
                    SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
                    SharedVars.dlBlip_Sus1.Color = Color.Red;
                    if (SetupScenario == 4)
                    {
                        SharedVars.dlBackup1.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(3500);
                        SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(SharedVars.dlSuspect1.Position.Around(20f), SharedVars.dlBackup1.CalculateHeadingTowardsEntity(SharedVars.dlSuspect1), 1f);
                        SharedVars.dlBackup1.Tasks.AchieveHeading(SharedVars.dlBackup1.CalculateHeadingTowardsEntity(SharedVars.dlSuspect1), 1000);
                        SharedVars.dlBackup1.Tasks.PlayAnimation("amb@world_human_cop_idles@male@base", "base", 3.0f, AnimationFlags.Loop | AnimationFlags.CancelableWithMovement);
                    }
                }
                // The first suspect gets a random visible injury once here. The second rolls its
                // own when it is created on entry.
                GenerateInjuryDetails(SharedVars.dlSuspect1);
            }
            // This runs when the player has got to the point
            if (Game.LocalPlayer.Character.Position.DistanceTo(CallPosition) < 25f && !IsOnScene && !EndingCall)
            {
                // Prep final details
                IsOnScene = true;
                CanEndCall = true;
                if (SetupScenario == 3)
                {
                    // Half will be armed
                    if (SharedVars.rnd.Next(1, 5) <= 2)
                    {
                        IsSuspect1Armed = false;
                    }
                    else {
                        SharedVars.dlSuspect1.Inventory.GiveNewWeapon(WeaponHash.Pistol, 29, true);
                        IsSuspect1Armed = true;
                        SharedVars.dlSuspect1.Inventory.EquippedWeapon = WeaponHash.Pistol;
                    }
                }

                // In scenario 5 the outdoor pair fight each other. Otherwise they shout and react
                // and keep facing the player with no cooldown.
                if (StartLocation == 1)
                {
                    if (SetupScenario == 5)
                    {
                        SharedVars.dlSuspect1.Tasks.FightAgainst(SharedVars.dlSuspect2);
                        SharedVars.dlSuspect2.Tasks.FightAgainst(SharedVars.dlSuspect1);
                        Game.DisplayHelp("~y~Approach the ~r~individuals ~y~and handle the situation.");
                    }
                    else
                    {
                        SharedVars.dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
                        SharedVars.dlSuspect2.PlayAmbientSpeech("GENERIC_SHOCKED_HIGH");
                        Game.DisplayHelp("~y~Approach the ~r~individuals ~y~and handle the situation.");
                        SharedFuncs.FacePlayer(SharedVars.dlSuspect1);
                        SharedFuncs.FacePlayer(SharedVars.dlSuspect2);
                        SharedVars.dlSuspect1.SetShouldFacePlayer(true);
                        SharedVars.dlSuspect2.SetShouldFacePlayer(true);
                        SharedVars.dlSuspect1.SetFaceCooldown(0);
                        SharedVars.dlSuspect2.SetFaceCooldown(0);
                    }
                }
                else if (StartLocation == 2)
                {
                    Game.DisplayHelp("~y~Approach the ~r~front door ~y~of the residence to proceed.");
                }
                else if (StartLocation == 3)
                {
                    Game.DisplayHelp("~y~Approach the ~r~individual ~y~or the ~r~front door ~y~to proceed.");
                    SharedVars.dlSuspect1.PlayAmbientSpeech("GENERIC_SHOCKED_HIGH");
                    SharedFuncs.FacePlayer(SharedVars.dlSuspect1);
                    SharedVars.dlSuspect1.SetShouldFacePlayer(true);
                    SharedVars.dlSuspect1.SetFaceCooldown(0);
                }
            }
            // If the suspect is close enough and is armed, they'll attack.
            if (SharedVars.dlSuspect1.Exists() && (Game.LocalPlayer.Character.Position.DistanceTo(SharedVars.dlSuspect1.Position) < 10f) && Game.LocalPlayer.Character.IsOnFoot && (Suspect1CheckA == false) && !EndingCall)
            {
                if (StartLocation == 3 && (InformMessage == false))
                {
                    Game.DisplaySubtitle("~y~[PERSON]: ~w~The other one is inside. Feel free to go talk to them.");
                    InformMessage = true;
                    SharedFuncs.FacePlayer(SharedVars.dlSuspect1);
                }
                if (IsSuspect1Armed)
                {
                    // The suspect is moved into a group that cops and the player hate, then told
                    // to attack. A live second suspect within 50 units of the player flees from
                    // the first.
                    SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                    SharedVars.dlSuspect1.Tasks.FightAgainstClosestHatedTarget(20f);
                    SharedVars.dlSuspect1.Tasks.FightAgainst(Game.LocalPlayer.Character);
                    if (LocationBlip.Exists()) { LocationBlip.Delete(); }
                    if (SharedVars.dlSuspect2.Exists() && (SharedVars.dlSuspect2.IsAlive) && (Game.LocalPlayer.Character.Position.DistanceTo(SharedVars.dlSuspect2.Position) < 50f))
                    {
                        SharedVars.dlSuspect2.Tasks.ReactAndFlee(SharedVars.dlSuspect1);
                    }
                }
                Suspect1CheckA = true;
            }
            // This is an extension of the falling part.
            if (IsPlayerInside && Game.LocalPlayer.Character.IsFalling && !FallProtectUsed)
            {
                GameFiber.Wait(6500);
                Game.FadeScreenOut(200, true);
                Game.LocalPlayer.Character.SetPositionWithSnap(InteriorPosPlayer);
                Game.LocalPlayer.Character.Heading = InteriorPlayerHeading;
                GameFiber.Wait(750);
                Game.FadeScreenIn(200, true);
                FallProtectUsed = true;
            }
            // The enter point, where the player will interact to "knock" and enter the place.
            if ((Game.LocalPlayer.Character.Position.DistanceTo(CallPosition) > 2f) && Game.LocalPlayer.Character.IsOnFoot && (StartLocation != 1) && !IsPlayerInside && !EndingCall && (dlSystem.BlockHelpMessages) && ShownDisplay)
            {
                dlSystem.BlockHelpMessages = false;
                ShownDisplay = false;
            }
            // The door prompt appears within 2 units of the doorstep on foot for layouts 2 and 3.
            // An armed first suspect in layout 3 gets no prompt, so the door stays shut.
            if (((Game.LocalPlayer.Character.Position.DistanceTo(CallPosition) < 2f) && Game.LocalPlayer.Character.IsOnFoot && (StartLocation != 1) && !IsPlayerInside && !EndingCall))
            {
                if ((IsSuspect1Armed && (StartLocation == 1)) || (IsSuspect1Armed && (StartLocation == 3)))
                {
                }
                else
                {
                    SharedFuncs.DisplayKeyAlert((int)SharedEnums.KeyAlerts.ENTER);
                    dlSystem.BlockHelpMessages = true;
                    ShownDisplay = true;
                    // Same two-step key check as the end key: a press of a talk key other than
                    // End, or the controller modifier, then the key held at that moment.
                    if (((Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsKeyDown(ConfigManager.TalkKey)) && (ConfigManager.TalkKey != Keys.End)) || (Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod)))
                    {
                        if ((Game.IsKeyDownRightNow(ConfigManager.TalkKey) || (Game.IsKeyDownRightNow(ConfigManager.TalkKey))) || (Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey)))
                        {
                            // Records the doorstep and the inside state for dlSystem before the
                            // teleport.
                            dlSystem.LastEntryLocation = CallPosition;
                            dlSystem.WasInside = true;

                            // The screen stays faded and IsLoadingInterior stays true for the
                            // whole teleport and ped setup below, which takes about 2.5 seconds of
                            // waits.
                            Game.FadeScreenOut(500, true);
                            GameFiber.Wait(500);
                            dlSystem.IsLoadingInterior = true;
                            // Interior 1
                            if (SelectedInterior == 1)
                            {
                                InteriorPosPlayer = new Vector3(265.1768f, -1001.121f, -99.00861f);
                                InteriorPlayerHeading = 0;
                            }
                            // Interior 2
                            else if (SelectedInterior == 2)
                            {
                                InteriorPosPlayer = new Vector3(346.632f, -1012.78f, -99.1963f);
                                InteriorPlayerHeading = 0;
                            }
                            // Interior 3
                            else if (SelectedInterior == 3)
                            {
                                InteriorPosPlayer = new Vector3(1, 2, 3);
                                InteriorPlayerHeading = 0;
                            }
                            // Interior 4
                            else if (SelectedInterior == 4)
                            {
                                InteriorPosPlayer = new Vector3(1, 2, 3);
                                InteriorPlayerHeading = 0;
                            }
                            // Interior 5
                            else if (SelectedInterior == 5)
                            {
                                InteriorPosPlayer = new Vector3(1, 2, 3);
                                InteriorPlayerHeading = 0;
                            }
                            // Interior 6
                            else if (SelectedInterior == 6)
                            {
                                InteriorPosPlayer = new Vector3(1, 2, 3);
                                InteriorPlayerHeading = 0;
                            }
                            GameFiber.Wait(1500);

                            // Teleport player
                            Game.LocalPlayer.Character.SetPositionWithSnap(InteriorPosPlayer);
                            Game.LocalPlayer.Character.Heading = InteriorPlayerHeading;
                            IsPlayerInside = true;
                            // The second suspect is created inside if the slot is empty and not
                            // blocked. The 1-in-3 death roll (Next(1, 4) == 1) runs on every entry
                            // in layout 2, not only the first.
                            if (StartLocation == 2)
                            {
                                if (!SharedVars.dlSuspect2.Exists() && (DoNotRespawnSuspect2 == false))
                                {
                                    SharedVars.dlSuspect2 = SharedFuncs.CreateSuspectPed(CallPosition, 0f);
                                    SharedVars.dlSuspect2.SetPositionWithSnap(InteriorPos2);
                                    SharedVars.dlSuspect2.MakeMissionPed();
                                    SharedVars.dlSuspect2.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                                    GenerateInjuryDetails(SharedVars.dlSuspect2);
                                }
                                // 33% chance the ped will be dead:
                                if (SharedVars.rnd.Next(1, 4) == 1)
                                {
                                    SharedVars.dlSuspect2.Health = 0;
                                }
                            }
                            // Layout 3 creates the second suspect the same way, with no death
                            // roll.
                            if (StartLocation == 3)
                            {
                                if (!SharedVars.dlSuspect2.Exists() && (DoNotRespawnSuspect2 == false))
                                {
                                    SharedVars.dlSuspect2 = SharedFuncs.CreateSuspectPed(CallPosition, 0f);
                                    SharedVars.dlSuspect2.SetPositionWithSnap(InteriorPos2);
                                    SharedVars.dlSuspect2.MakeMissionPed();
                                    SharedVars.dlSuspect2.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                                    GenerateInjuryDetails(SharedVars.dlSuspect2);
                                }
                            }
                            // On the first entry a live first suspect threatens the player and
                            // keeps facing them.
                            if ((StartLocation == 2) && SharedVars.dlSuspect1.Exists() && SharedVars.dlSuspect1.IsAlive && IsFirstEntrance)
                            {
                                SharedFuncs.FacePlayer(SharedVars.dlSuspect1);
                                SharedVars.dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
                                SharedVars.dlSuspect1.SetShouldFacePlayer(true);
                                if (!SharedVars.dlSuspect2.IsAlive)
                                {
                                    SharedVars.rnd.Next(1, 5);
                                }
                            }
                            // Suspect2IsInside is true in layouts 2 and 3, so a live second
                            // suspect reacts on the first entry.
                            if (SharedVars.dlSuspect2.Exists() && SharedVars.dlSuspect2.IsAlive && Suspect2IsInside && IsFirstEntrance)
                            {
                                SharedFuncs.FacePlayer(SharedVars.dlSuspect2);
                                SharedVars.dlSuspect2.PlayAmbientSpeech("GENERIC_SHOCKED_HIGH");
                                SharedVars.dlSuspect2.SetShouldFacePlayer(true);
                            }
                            // Later entries skip both greetings.
                            IsFirstEntrance = false;

                            dlSystem.IsLoadingInterior = false;
                            GameFiber.Wait(500);
                            Game.FadeScreenIn(500, true);
                        }
                    }
                }
            }
            // The ext entrance point, where the player will interact to leave the location.
            if (((Game.LocalPlayer.Character.Position.DistanceTo(InteriorPosPlayer) > 2f) && Game.LocalPlayer.Character.IsOnFoot && IsPlayerInside && (!EndingCall)) && dlSystem.BlockHelpMessages && ShownDisplay)
            {
                dlSystem.BlockHelpMessages = false;
                ShownDisplay = false;
            }
            // Standing within 2 units of the interior entry point shows the key alert, and the
            // talk key leaves.
            if (((Game.LocalPlayer.Character.Position.DistanceTo(InteriorPosPlayer) < 2f) && Game.LocalPlayer.Character.IsOnFoot && IsPlayerInside && (!EndingCall)))
            {
                SharedFuncs.DisplayKeyAlert(4);
                dlSystem.BlockHelpMessages = true;
                ShownDisplay = true;
                if (((Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsKeyDown(ConfigManager.TalkKey)) && (ConfigManager.TalkKey != Keys.End)) || (Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod)))
                {
                    if ((Game.IsKeyDownRightNow(ConfigManager.TalkKey) || (Game.IsKeyDownRightNow(ConfigManager.TalkKey))) || (Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey)))
                    {
                        // A dead second suspect at exit blocks re-creation on later entries.
                        if (SharedVars.dlSuspect2.Exists() && !SharedVars.dlSuspect2.IsAlive)
                        {
                            DoNotRespawnSuspect2 = true;
                        }

                        Game.FadeScreenOut(500, true);
                        GameFiber.Wait(500);

                        IsPlayerInside = false;
                        dlSystem.WasInside = false;
                        // Returns the player to the doorstep facing the spawn heading and clears
                        // peds within 30 units.
                        Game.LocalPlayer.Character.SetPositionWithSnap(CallPosition);
                        Game.LocalPlayer.Character.Heading = CallHeading;
                        GameFiber.Wait(250);
                        Game.FadeScreenIn(500, true);
                        SharedFuncs.ClearAreaOfPeds(CallPosition, 30f);
                        // In scenario 4 the deputy car is deleted and a new SHERIFF vehicle is
                        // created at the stored point and angle, with lights on, siren silent and
                        // engine running.
                        if (SetupScenario == 4)
                        {
                            if (localDepVeh.Exists())
                            {
                                localDepVeh.Delete();
                            }
                            localDepVeh = new Vehicle("SHERIFF", localSpawnPoint, localAngle);
                            localDepVeh.IsSirenOn = true;
                            localDepVeh.IsSirenSilent = true;
                            localDepVeh.IsEngineOn = true;
                        }
                    }
                }
            }
            base.Process();
        }

        /// <summary>
        /// Next(1, 8) returns 1 to 7. Rolls 1 to 3 give an eye, scratch or nose injury, and rolls 4
        /// to 7 clear it, so 3 in 7 peds are visibly injured.
        /// </summary>
        public void GenerateInjuryDetails(Ped person)
        {
            int setInjury = SharedVars.rnd.Next(1, 8);
            if (setInjury == 1)
            {
                person.SetIsVisiblyInjured(true);
                person.SetVisualInjuryType((int)SharedEnums.VisualInjury.EYE);
            }
            else if (setInjury == 2)
            {
                person.SetIsVisiblyInjured(true);
                person.SetVisualInjuryType((int)SharedEnums.VisualInjury.SCRATCH);
            }
            else if (setInjury == 3)
            {
                person.SetIsVisiblyInjured(true);
                person.SetVisualInjuryType((int)SharedEnums.VisualInjury.NOSE);
            }
            else
            {
                person.SetIsVisiblyInjured(false);
                person.SetVisualInjuryType(0); // No Injuries
            }
        }

        /// <summary>
        /// Rolls the scenario and layout first, then spawns the first suspect at the doorstep.
        /// Layouts 1 and 3 move it outside, and layout 1 also adds the second suspect.
        /// </summary>
        public void SetupCallout()
        {
            GenerateScenarioSetup();
            SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(CallPosition, 0f);
            SharedVars.dlSuspect1.Heading = CallHeading;
            SharedVars.dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
            // Scenario 0 would skip placement entirely and leave both inside flags unchanged.
            if (SetupScenario == 1 || SetupScenario == 2 || SetupScenario == 3 || SetupScenario == 4 || SetupScenario == 5)
            {
                if (StartLocation == 1)
                {
                    // The first suspect is moved 3 units forward, then 3 units left, with Z pinned
                    // to the doorstep height. The second suspect spawns 5 units right of that
                    // point, and they turn to face each other.
                    Vector3 OffsetOne = SharedVars.dlSuspect1.GetOffsetPositionFront(3);
                    SharedVars.dlSuspect1.SetPositionWithSnap(OffsetOne);
                    SharedVars.dlSuspect1.Heading = CallHeading;
                    localSus1Spawn = SharedVars.dlSuspect1.GetOffsetPositionRight(-3);
                    SharedVars.dlSuspect1.SetPositionWithSnap(localSus1Spawn);
                    SharedVars.dlSuspect1.SetPositionZ(CallPosition.Z);
                    localSus2Spawn = SharedVars.dlSuspect1.GetOffsetPositionRight(5);
                    // An existing second suspect in the shared slot is reused instead of being
                    // created.
                    if (!SharedVars.dlSuspect2.Exists())
                    {
                        SharedVars.dlSuspect2 = SharedFuncs.CreateSuspectPed(localSus2Spawn, 0f);
                    }
                    SharedVars.dlSuspect2.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    SharedVars.dlSuspect2.SetPositionZ(CallPosition.Z);
                    SharedVars.dlSuspect1.Heading = SharedVars.dlSuspect1.CalculateHeadingTowardsEntity(SharedVars.dlSuspect2);
                    SharedVars.dlSuspect2.Heading = SharedVars.dlSuspect2.CalculateHeadingTowardsEntity(SharedVars.dlSuspect1);
                    Suspect1IsInside = false;
                    Suspect2IsInside = false;
                }
                else if (StartLocation == 2)
                {
                    // In layout 2 the first suspect stays at the doorstep until the 50-unit stage
                    // moves it indoors.
                    Suspect1IsInside = true;
                    Suspect2IsInside = true;
                }
                else if (StartLocation == 3)
                {
                    Vector3 OffsetOne = SharedVars.dlSuspect1.GetOffsetPositionFront(3);
                    SharedVars.dlSuspect1.SetPositionWithSnap(OffsetOne);
                    SharedVars.dlSuspect1.Heading = CallHeading;
                    localSus1Spawn = SharedVars.dlSuspect1.GetOffsetPositionRight(-3);
                    SharedVars.dlSuspect1.SetPositionWithSnap(localSus1Spawn);
                    SharedVars.dlSuspect1.SetPositionZ(CallPosition.Z);
                    Suspect1IsInside = false;
                    Suspect2IsInside = true;
                }
            }
        }

        /// <summary>
        /// Next(1, 6) returns 1 to 5 and Next(1, 4) returns 1 to 3, each mapped to the same number
        /// with equal odds.
        /// </summary>
        public void GenerateScenarioSetup()
        {
            int rndTask = SharedVars.rnd.Next(1, 6);
            if (rndTask == 1) { SetupScenario = 1; }
            if (rndTask == 2) { SetupScenario = 2; }
            if (rndTask == 3) { SetupScenario = 3; }
            if (rndTask == 4) { SetupScenario = 4; }
            if (rndTask == 5) { SetupScenario = 5; }
            if (rndTask == 6) { SetupScenario = 0; }
            int rndTask2 = SharedVars.rnd.Next(1, 4);
            if (rndTask2 == 1) { StartLocation = 1; }
            if (rndTask2 == 2) { StartLocation = 2; }
            if (rndTask2 == 3) { StartLocation = 3; }
            if (rndTask2 == 4) { StartLocation = 0; }
        }

        /// <summary>
        /// For each suspect that exists: a live one is released if stopped, the ped is reset, an
        /// uncuffed one flagged inside and sitting in a vehicle is deleted, and a live one is
        /// dismissed. Dead peds are left in place, and a live deputy is dismissed.
        /// </summary>
        public void CleanResetPeds()
        {
            if (SharedVars.dlSuspect1.Exists())
            {
                if (SharedVars.dlSuspect1.IsAlive)
                {
                    if (IsPedStoppedByPlayer(SharedVars.dlSuspect1))
                    {
                        SetPedAsStopped(SharedVars.dlSuspect1, false);
                    }
                }
                SharedFuncs.ResetPed(SharedVars.dlSuspect1);
                if (Suspect1IsInside && !SharedVars.dlSuspect1.IsCuffed && SharedVars.dlSuspect1.IsInAnyVehicle(false))
                {
                    SharedVars.dlSuspect1.Delete();
                }
                if (SharedVars.dlSuspect1.Exists() && SharedVars.dlSuspect1.IsAlive)
                {
                    SharedVars.dlSuspect1.Dismiss();
                }
            }
            if (SharedVars.dlSuspect2.Exists())
            {
                if (SharedVars.dlSuspect2.IsAlive)
                {
                    if (IsPedStoppedByPlayer(SharedVars.dlSuspect2))
                    {
                        SetPedAsStopped(SharedVars.dlSuspect2, false);
                    }
                }
                SharedFuncs.ResetPed(SharedVars.dlSuspect2);
                if (Suspect2IsInside && !SharedVars.dlSuspect2.IsCuffed && SharedVars.dlSuspect2.IsInAnyVehicle(false))
                {
                    SharedVars.dlSuspect2.Delete();
                }
                if (SharedVars.dlSuspect2.Exists() && SharedVars.dlSuspect2.IsAlive)
                {
                    SharedVars.dlSuspect2.Dismiss();
                }
            }
            if (SharedVars.dlBackup1.Exists() && (SharedVars.dlBackup1.IsAlive))
            {
                SharedVars.dlBackup1.Dismiss();
            }
        }

        /// <summary>
        /// EndingCall is set first so Process stops starting new stages during the waits below.
        /// PlayerEndingCall false means no deliberate end or abort path ran, so the end is logged
        /// as a crash.
        /// </summary>
        public override void End()
        {
            EndingCall = true;
            GameFiber.Wait(1000);
            if (PlayerEndingCall != true)
            {
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Domestic Dispute", new StackFrame(0).GetFileLineNumber());
                dlSystem.DidCallCrash = true;
            }
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;
            // Shared globals are reset before the local flags. Any ped cleanup that needs them
            // must happen earlier, as the player end path does.
            SharedFuncs.ResetAllCallRelatedGlobalVars();
            IsOnScene = false;
            IsInRange = false;
            CanEndCall = false;
            DoNotRespawnSuspect2 = false;
            // Deactivates the interior that was loaded at display time.
            NativeFunction.Natives.SET_INTERIOR_ACTIVE(ChosenInt, false);
            if (LocationBlip.Exists())
            {
                LocationBlip.Delete();
            }
            GameFiber.Wait(500);
            Suspect1IsInside = false;
            Suspect2IsInside = false;
            // Sends the code 4 notice before LSPD First Response finishes ending the callout.
            dlSystem.SendCode4();
            base.End();
        }
    }
}
