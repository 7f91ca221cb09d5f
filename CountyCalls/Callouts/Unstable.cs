/*
 * Runs an LSPD First Response callout in which one suspect is spawned at a random preset location
 * and handled in one of several scenarios. OnBeforeCalloutDisplayed filters the spawn points by
 * distance, picks a scenario, spawns the suspect into the shared dlSuspect1 and cancels the offer
 * if any step fails. Process runs every tick and escalates through distance stages of 80, 20, 10
 * and 3 units, with the flags making each stage run at most once. The call ends on the end-call
 * key, when a pursuit stops running, or when the suspect dies. End then resets the shared globals
 * and the local flags.
 */
namespace CountyCalls.Callouts
{
    using System;
    using System.Drawing;
    using Rage;
    using LSPD_First_Response.Mod.API;
    using LSPD_First_Response.Mod.Callouts;
    using LSPD_First_Response.Engine.Scripting.Entities;
    using torsaNex;
    using torsaNex.SystemLibrary;
    using static torsaNex.SystemLibrary.SharedFuncs;
    using static torsaNex.SystemLibrary.ExtensionMethods;
    using static torsaNex.SystemLibrary.ConfigManager;
    using static torsaNex.SystemLibrary.SharedVars;
    using static torsaNex.dlSystem;
    using static torsaNex.SystemLibrary.SharedVars.dlCallouts;
    using static CountyCalls.CommonVars.CommonVariables;

    
    /// <summary>
    /// Registers the class with LSPD First Response as a callout, offered at medium probability.
    /// </summary>
    [CalloutInfo("CC Unstable Individual Call", CalloutProbability.Medium)]
    public class Unstable : Callout
    {
        /// <summary>
        /// Candidate spawns are added here from UnstableSpawnsWithHeadings during
        /// OnBeforeCalloutDisplayed, and one is picked at random; each entry pairs a position with
        /// the heading the suspect will face.
        /// </summary>
        private TupleList<Vector3, float> ValidUnstableSpawns = new TupleList<Vector3, float>();
        
        private Tuple<Vector3, float> ChosenSpawnData;
        private Vector3 localSpawn;
        private float localAngle;
        private LHandle Chase;

        /// <summary>
        /// Stays -1 until SetUnstableScenario runs, before the suspect is spawned; every Process
        /// stage branches on this value.
        /// </summary>
        private int scenario = -1;
        /// <summary>
        /// Set at the 20-unit stage in scenario 5 and cleared once the 3-unit knife attack has
        /// fired, so the attack happens once.
        /// </summary>
        private bool WillStab = false;
        /// <summary>
        /// IsOnScene is set by the 20-unit stage and IsInRange by the 80-unit stage; together they
        /// keep those stages from repeating on later ticks.
        /// </summary>
        private bool IsOnScene = false;
        private bool IsInRange = false;
        private bool IsInPursuit = false;
        private bool InGunfight = false;
        /// <summary>
        /// Becomes true only when scenarios 1, 5 or 6 reach 10 units; it unlocks the end-call key
        /// and stops the 10-unit stage from running again.
        /// </summary>
        private bool CanEndCall = false;
        /// <summary>
        /// Marks an end the code asked for; End logs an error when it reaches this point with the
        /// flag still false.
        /// </summary>
        private bool PlayerEndingCall = false;

        /// <summary>
        /// Runs before the offer is shown; returning false cancels the offer, which happens when no
        /// spawn point fits or the suspect can't be created.
        /// </summary>
        public override bool OnBeforeCalloutDisplayed()
        {
            CurrentdlCalloutRunning = SharedVars.dlCallouts.CCUnstable;
            PreppingCall = true;
            Random rnd = new Random();
            
            foreach(var spawns in UnstableSpawnsWithHeadings)
            {
                // Only points strictly between 190 and 1400 units from the player are kept: a
                // point 150 away is skipped, one 500 away is added.
                if (Vector3.Distance(spawns.Item1, Game.LocalPlayer.Character.Position) < 1400f && Vector3.Distance(spawns.Item1, Game.LocalPlayer.Character.Position) > 190f)
                {
                    ValidUnstableSpawns.Add(spawns);
                }       
            }
                
            // With no candidate left, a location error is sent and a warning logged, and the offer
            // is cancelled.
            if (ValidUnstableSpawns.Count == 0)
            {
                SendErrorMsg((int)dlErrorTypes.Location);
                torsaNexLogWarn(SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Unstable Subject", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;    
            }
                
            // rnd.Next(Count) returns an index from 0 to Count-1, so each candidate is equally
            // likely; with 3 candidates the index is 0, 1 or 2.
            ChosenSpawnData = ValidUnstableSpawns[rnd.Next(ValidUnstableSpawns.Count)];
            localSpawn = ChosenSpawnData.Item1;
            localAngle = ChosenSpawnData.Item2;
            // The scenario is fixed before the ped exists, so Process can rely on it from the
            // first tick.
            SetUnstableScenario();
            SpawnUnstableSuspect();

            // A suspect that failed to spawn cancels the offer with an entity error instead of
            // letting Process run without a ped.
            if(!dlSuspect1.Exists())
            {
                SendErrorMsg((int)dlErrorTypes.Entities);
                torsaNexLogError(SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                return false;
            }
                
            // Shows a 30-unit area blip at the spawn while the offer is pending, and adds a
            // 30-unit minimum distance check around the same point.
            ShowCalloutAreaBlipBeforeAccepting(localSpawn, 30f);
            AddMinimumDistanceCheck(30f, localSpawn);
            CalloutMessage = "911 call on an unstable individual. Requesting law enforcement.";
            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            CalloutPosition = localSpawn;
            Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 CITIZENS_REPORT_02 CRIME_DISTURBING_THE_PEACE_02 SUSPECT_LAST_SEEN_01 IN_OR_ON_POSITION OUTRO_03", localSpawn);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            CurrentdlCalloutRunning = SharedVars.dlCallouts.CCUnstable;
            // The suspect's blip goes into the shared dlBlip_Sus1, which OnCalloutNotAccepted
            // deletes; the route leads the player to the suspect.
            dlBlip_Sus1 = dlSuspect1.AttachBlip();
            dlBlip_Sus1.IsFriendly = true;
            dlBlip_Sus1.Color = Color.Red;
            dlBlip_Sus1.EnableRoute(Color.Red);
            SendDispatchMessage("Respond ~r~Code 3 ~w~and engage with the unstable individual.");
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Clears the flags and removes the blip and the suspect; the Exists checks keep these
        /// removals from running on entities that were never made.
        /// </summary>
        public override void OnCalloutNotAccepted()
        {
            scenario = -1;
            WillStab = false;
            IsOnScene = false;
            IsInRange = false;
            IsInPursuit = false;
            InGunfight = false;
            CanEndCall = false;
            if (dlBlip_Sus1.Exists())
            {
                dlBlip_Sus1.Delete();
            }
            if (dlSuspect1.Exists())
            {
                dlSuspect1.Dismiss();
            }
            base.OnCalloutNotAccepted();
        }

        /// <summary>
        /// Runs every tick while the call is active; the distance stages below run in order, so one
        /// tick can pass through several of them.
        /// </summary>
        public override void Process()
        {
            //Keyboard Controls
            if (Game.IsKeyDown(EndCallKey) && IsOnScene && CanEndCall && !IsInPursuit || Game.IsControllerButtonDown(ControllerEndCallKeyMod) && IsOnScene && CanEndCall && !IsInPursuit)
            {
                // The outer check accepts either the end-call key or the controller modifier;
                // because && binds tighter than ||, each side carries its own copy of the
                // on-scene, can-end and no-pursuit conditions. This inner check then needs the key
                // or controller end button held at that moment.
                if (Game.IsKeyDownRightNow(EndCallKey) || Game.IsControllerButtonDownRightNow(ControllerEndCallKey))
                {
                    EndCallAnim();
                    PlayerEndingCall = true;
                    ResetAllCallRelatedGlobalVars();
                    End();
                }
            }
            
            //Proximity Checks
            if (Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 80f && !IsOnScene && !IsInRange)
            {
                // The 80-unit stage runs once, then sets IsInRange; it prepares the suspect for
                // the chosen scenario before the player arrives.
                var rnd = new Random();

                //No threat unstable, standing, looking around
                if (scenario == 1)
                {
                    // Scenario 1 sets the suspect to face the player, sober, and typed as a
                    // callout suspect.
                    dlSuspect1.SetShouldFacePlayer(true);
                    dlSuspect1.SetMentalState(PedExtensions.Mental.Sober);
                    dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    rnd.Next(1, 3);
                }//No threat unstable, has narcs in their pocket
                else if (scenario == 2)
                {
                    dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    // In scenario 2 the suspect carries narcotics that LSPD First Response reports
                    // when the player searches the ped.
                    Functions.AddPedContraband(dlSuspect1, ContrabandType.Narcotics, "White powder in a baggie");
                }//Angry unstable, has a shotgun
                else if (scenario == 3)
                {
                    // Scenarios 3 and 4 arm the suspect with 299 rounds and put them in DCRIMINAL.
                    // That group is set to hate COP and PLAYER in both directions, and
                    // StaysInGroups keeps the suspect in it.
                    dlSuspect1.Inventory.GiveNewWeapon(WeaponHash.PumpShotgun, 299, true);
                    dlSuspect1.RelationshipGroup = "DCRIMINAL";
                    dlSuspect1.Inventory.EquippedWeapon = WeaponHash.PumpShotgun;
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                    dlSuspect1.StaysInGroups = true;
                }//Angry unstable, has a gun
                else if (scenario == 4)
                {
                    dlSuspect1.Inventory.GiveNewWeapon(WeaponHash.Pistol, 299, true);
                    dlSuspect1.RelationshipGroup = "DCRIMINAL";
                    dlSuspect1.Inventory.EquippedWeapon = WeaponHash.Pistol;
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                    dlSuspect1.StaysInGroups = true;
                }//Angry/Annoyed unstable, maybe ill intent, just standing and yelling
                else if (scenario == 5)
                {
                    dlSuspect1.SetShouldFacePlayer(true);
                    
                    dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    // rnd.Next(1,3) returns 1 or 2: 1 plays the twitchy idle, 2 falls to the
                    // default depressed stance, so each is shown about half the time.
                    switch (rnd.Next(1,3))
                    {
                        case 1:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@twitchy@idle_a", "idle_a", 8f, (AnimationFlags)129);
                            break;
                        default:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@depressed@base", "base", 8f, (AnimationFlags)129);
                            break;
                    }
                }//No threat unstable, speaking to themselves stimming.
                else if (scenario == 6)
                {
                    dlSuspect1.SetShouldFacePlayer(true);
                    
                    dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    switch (rnd.Next(1,3))
                    {
                        case 1:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@twitchy@idle_a", "idle_a", 8f, (AnimationFlags)129);
                            break;
                        default:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@depressed@base", "base", 8f, (AnimationFlags)129);
                            break;
                    }
                }
                else//No threat unstable, speaking to themselves stimming.
                {
                    dlSuspect1.SetShouldFacePlayer(true);
                    
                    dlSuspect1.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                    switch (rnd.Next(1,3))
                    {
                        case 1:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@twitchy@idle_a", "idle_a", 8f, (AnimationFlags)129);
                            break;
                        default:
                            dlSuspect1.Tasks.PlayAnimation("amb@world_human_bum_standing@depressed@base", "base", 8f, (AnimationFlags)129);
                            break;
                    }
                }
                IsInRange = true;
            }
            // The 20-unit stage needs IsInRange from the 80-unit stage and sets IsOnScene, so it
            // runs once after that stage.
            if (Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 20f && !IsOnScene && IsInRange)
            {
                if (scenario == 1)
                {
                    Game.DisplayHelp("~y~Approach the ~r~unstable individual ~y~and handle the situation.");
                    dlSuspect1.FacePlayer();
                    // The wait pauses the fiber running Process for 1.5 seconds, leaving the
                    // suspect facing the player before its tasks are cleared.
                    GameFiber.Wait(1500);
                    dlSuspect1.Tasks.Clear();
                }
                else if (scenario == 2)
                {
                    Game.DisplayHelp("~y~Approach the ~r~unstable individual ~y~and handle the situation.");
                    dlSuspect1.FacePlayer();
                }
                else if (scenario == 3)
                {
                    // The hate relations are applied again before the attack. InGunfight then
                    // blocks the 10-unit stage, so an armed suspect never unlocks the end-call
                    // key.
                    dlSuspect1.RelationshipGroup = "DCRIMINAL";
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                    Game.DisplayHelp("~r~Suspect ~y~is armed and on the attack!");
                    dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000f);
                    dlSuspect1.Tasks.FireWeaponAt(Game.LocalPlayer.Character, -1, FiringPattern.FullAutomatic);
                    InGunfight = true;
                    Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
                }
                else if (scenario == 4)
                {
                    dlSuspect1.RelationshipGroup = "DCRIMINAL";
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                    Game.DisplayHelp("~r~Suspect ~y~is armed and on the attack!");
                    dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000f);
                    dlSuspect1.Tasks.FireWeaponAt(Game.LocalPlayer.Character, -1, FiringPattern.FullAutomatic);
                    InGunfight = true;
                    Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
                }
                else if (scenario == 5)
                {
                    Game.DisplayHelp("~y~Approach the ~r~unstable individual ~y~and handle the situation.");
                    dlSuspect1.FacePlayer();
                    // Arms the 3-unit check below: a scenario 5 suspect turns on the player at
                    // close range.
                    WillStab = true;
                }
                else if (scenario == 6)
                {
                    Game.DisplayHelp("~y~Approach the ~r~unstable individual ~y~and handle the situation.");
                    dlSuspect1.FacePlayer();
                }
                IsOnScene = true;
            }
            // The 10-unit stage stops repeating once CanEndCall is set, a pursuit starts, or a
            // gunfight is running.
            if (Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 10f && IsOnScene && CanEndCall == false && !IsInPursuit && !InGunfight)
            {
                // The calm scenarios show the end-call prompt. Scenario 5 also keeps WillStab set,
                // so moving within 3 units still starts the knife attack.
                if (scenario == 1 || scenario == 6 || scenario == 5)
                {
                    DisplayKeyAlert(2);
                    CanEndCall = true;
                    dlSuspect1.FacePlayer();
                    dlSuspect1.PlayAmbientSpeech("GENERIC_SHOCKED_MED");
                }
                else if (scenario == 2)
                {
                    Game.DisplayHelp("~y~The ~r~suspect ~y~is taking off!");
                    // Scenario 2 flees at 10 units; the new pursuit sets IsInPursuit, which also
                    // disables the end-call key.
                    Chase = Functions.CreatePursuit();
                    Functions.AddPedToPursuit(Chase, dlSuspect1);
                    Functions.SetPursuitIsActiveForPlayer(Chase, true);
                    IsInPursuit = true;
                    Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
                }
            }
            // The knife stage gives the suspect a knife with -1 ammo, applies the same hate
            // relations and sets the suspect on the player. After 1.5 seconds it turns the fight
            // into a pursuit; clearing WillStab keeps it from firing again.
            if (Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 3f && IsOnScene && WillStab && !IsInPursuit)
            {
                dlSuspect1.Tasks.ClearImmediately();
                dlSuspect1.Inventory.GiveNewWeapon(WeaponHash.Knife, -1, true);
                dlSuspect1.RelationshipGroup = "DCRIMINAL";
                Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                dlSuspect1.StaysInGroups = true;
                dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000f);
                dlSuspect1.Tasks.FightAgainst(Game.LocalPlayer.Character);
                GameFiber.Wait(1500);
                Chase = Functions.CreatePursuit();
                Functions.AddPedToPursuit(Chase, dlSuspect1);
                Functions.SetPursuitIsActiveForPlayer(Chase, true);
                WillStab = false;
                IsInPursuit = true;
                Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
            }
            // Any active pursuit sets IsInPursuit, not only the ones made here. The suspect stops
            // facing the player once it is in that pursuit, so its flight isn't held back.
            LHandle pursuit = Functions.GetActivePursuit();
            if (pursuit != null)
            {
                if (Functions.IsPedInPursuit(dlSuspect1))
                {
                    dlSuspect1.SetShouldFacePlayer(false);
                }
                if (!IsInPursuit)
                {
                    IsInPursuit = true;
                }
            }
            // Once a pursuit has started, its end ends the call; the return skips the death check
            // and base.Process for this tick.
            if(IsInPursuit == true && !Functions.IsPursuitStillRunning(pursuit))
            {
                PlayerEndingCall = true;
                ResetAllCallRelatedGlobalVars();
                End();
                return;
            }
            // The suspect's death ends the call in any scenario, with the end flagged as commanded
            // so End logs no error.
            if(!dlSuspect1.IsAlive)
            {
                PlayerEndingCall = true;
                ResetAllCallRelatedGlobalVars();
                End();
            }
            base.Process();
        }

        /// <summary>
        /// Blocks the calling fiber for 2.5 seconds, resets the globals, and waits another 2.5
        /// seconds. It then clears the running-callout markers and the local flags before sending
        /// code 4, so a caller waits about 5 seconds in all.
        /// </summary>
        public override void End()
        {
            GameFiber.Wait(2500);
            if (PlayerEndingCall == false)
            {
                torsaNexLogError(SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Unstable Subject", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
            }
            ResetAllCallRelatedGlobalVars();
            Game.LogTrivial("DONE Resetting all the global vars. Delay 2.5 secs...");
            GameFiber.Wait(2500);
            CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;
            scenario = -1;
            WillStab = false;
            IsOnScene = false;
            IsInRange = false;
            IsInPursuit = false;
            InGunfight = false;
            CanEndCall = false;
            SendCode4();
            base.End();
        }

        /***************************************************************************************
        *                                    SPAWN SUSPECT                                     *
        ***************************************************************************************/
        public void SpawnUnstableSuspect()
        {
            // The ped is created with heading 0 and then turned to the heading stored with the
            // chosen spawn point; MakeMissionPed keeps it for the call.
            dlSuspect1 = CreateSuspectPed(localSpawn, 0f);
            dlSuspect1.Heading = localAngle;

            dlSuspect1.MakeMissionPed();
        }

        /***************************************************************************************
        *                                    Set Scenario                                      *
        ***************************************************************************************/
        public void SetUnstableScenario()
        {
            // rnd.Next(1,7) returns 1 to 6, split into pairs with equal odds of one in three each.
            // For the common type, 1–2 gives scenario 1, 3–4 gives 3 and 5–6 gives 5; for example,
            // i = 4 gives 3. For any other type the pairs give 1, 2 and 6.
            var rnd = new Random();
            if(GetScenarioType() == ScenarioType.Common)
            {
                int i = rnd.Next(1, 7);
                if (i > 0 && i <= 2)
                {
                    scenario = 1;
                }
                else if (i > 2 && i <= 4)
                {
                    scenario = 3;
                }
                else if (i > 4 && i <= 6)
                {
                    scenario = 5;
                }
                else
                {
                    scenario = 0;
                }
            }
            else
            {
                int i = rnd.Next(1, 7);
                if (i > 0 && i <= 2)
                {
                    scenario = 1;
                }
                else if (i > 2 && i <= 4)
                {
                    scenario = 2;
                }
                else if (i > 4 && i <= 6)
                {
                    scenario = 6;
                }
                else
                {
                    scenario = 0;
                }
            }
        }
    }
}
