/*
 * An LSPD First Response callout for a street dispute between two spawned suspects. Before
 * display, it keeps the dispute spawns that lie between 190 and 1400 units from the player and
 * picks one at random. It then rolls a scenario and places the two suspects, who are held in
 * shared CommonVariables slots along with their blips. Each tick, Process moves the encounter
 * forward through distance checks against suspect 1 at 80, 45 and 20 units, each latched by a flag
 * so it runs once. The call ends through the end-call key once on scene, when a tracked pursuit
 * stops, or when both suspects are dead; every path goes through End, which clears the blips and
 * flags.
 */
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using System;
using torsaNex.SystemLibrary;
using System.Drawing;
using Rage;
using static torsaNex.SystemLibrary.PedExtensions;
using static torsaNex.SystemLibrary.SharedFuncs;
using static torsaNex.SystemLibrary.SharedVars;
using static torsaNex.SystemLibrary.ExtensionMethods;
using static torsaNex.dlSystem;
using static torsaNex.SystemLibrary.ConfigManager;
using static CountyCalls.CommonVars.CommonVariables;

namespace CountyCalls.Callouts
{
    [CalloutInfo("CC Public Dispute Call", CalloutProbability.Medium)]
    public class PublicDispute : Callout
    {
        /// <summary>
        /// Filled only by the distance filter in OnBeforeCalloutDisplayed, as position and heading
        /// pairs taken from DisputeSpawnsWithHeadings.
        /// </summary>
        TupleList<Vector3, float> ValidDisputeSpawns = new TupleList<Vector3, float>();
        /// <summary>
        /// Item1 becomes localSpawn1, where suspect 1 stands, and Item2 becomes localAngle, suspect
        /// 1's heading.
        /// </summary>
        Tuple<Vector3, float> ChosenSpawnData;
        Vector3 localSpawn1;
        Vector3 localSpawn2;
        float localAngle;

        /// <summary>
        /// Set at 20 units; it stops the 80, 45 and 20 unit blocks from running again.
        /// </summary>
        bool IsOnScene = false;
        /// <summary>
        /// Set at 80 units; both later stages require it, so they cannot start before suspect 2's
        /// blip exists.
        /// </summary>
        bool IsInRange = false;
        bool IsInPursuit = false;
        bool InGunfight = false;
        /// <summary>
        /// Turned on together with IsOnScene, which unlocks the end-call key.
        /// </summary>
        bool CanEndCall = false;
        bool InitiatedFights = false;
        /// <summary>
        /// Set by the end-key path and by End, so the staged blocks in Process stop once ending has
        /// begun.
        /// </summary>
        bool EndingCall = false;
        /// <summary>
        /// Tells End whether the ending came from this class; if it is false, End logs a forced
        /// close.
        /// </summary>
        bool PlayerEndingCall = false;
        //Scenario Types
        //-1: None, 0: N/A, 1: Brawl, 2: One on one, 3: Both warming up

        int scenario = -1;

        public override bool OnBeforeCalloutDisplayed()
        {
            CurrentdlCalloutRunning = dlCallouts.CCDispute;
            PreppingCall = true;
            Random Rnd = new Random();
            // The distance band is exclusive at both ends: a spawn 1400 units away is rejected,
            // and so is one exactly 190 units away.
            foreach (var spawn in DisputeSpawnsWithHeadings)
            {
                if ((Vector3.Distance(spawn.Item1, Game.LocalPlayer.Character.Position) < 1400f) && (Vector3.Distance(spawn.Item1, Game.LocalPlayer.Character.Position) > 190f))
                {
                    ValidDisputeSpawns.Add(spawn);
                }
            }
            // When no spawn lies in the band, returning false keeps the callout from being offered
            // to the player.
            if (ValidDisputeSpawns.Count == 0)
            {
                SendErrorMsg((int)dlErrorTypes.Location);
                torsaNexLogWarn(SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Public Dispute", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;
            }
            // Rnd.Next(Count) returns 0 to Count-1, so every valid spawn has the same chance.
            ChosenSpawnData = ValidDisputeSpawns[Rnd.Next(ValidDisputeSpawns.Count)];
            localSpawn1 = ChosenSpawnData.Item1;
            localAngle = ChosenSpawnData.Item2;
            // The scenario is rolled here because the callout message below depends on it.
            SetPublicDisputeScenario();
            // Needs localSpawn1 and localAngle, which are set just above.
            SpawnDisputeSuspects();
            // Only suspect 1 is checked, because it anchors every distance check and blip route
            // later on.
            if (!dlSuspect1.Exists())
            {
                SendErrorMsg((int)dlErrorTypes.Entities);
                torsaNexLogError(SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                return false;
            }
            ShowCalloutAreaBlipBeforeAccepting(localSpawn1, 30f);
            AddMinimumDistanceCheck(30f, localSpawn1);
            if (scenario == 1)
            {
                CalloutMessage = "911 reports indicating a brawl on public property.";
            }
            else if (scenario == 2)
            {
                CalloutMessage = "Multiple reports of assault on a public property.";
            }
            else
            {
                CalloutMessage = "911 reports of intense shouting taking place on public streets.";
            }
            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            CalloutPosition = localSpawn1;
            Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 CITIZENS_REPORT_02 CRIME_DISTURBING_THE_PEACE_02 SUSPECT_LAST_SEEN_01 IN_OR_ON_POSITION OUTRO_03", localSpawn1);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            CurrentdlCalloutRunning = dlCallouts.CCDispute;
            // The route blip starts out friendly and turns hostile when the player comes within 45
            // units.
            dlBlip_Sus1 = dlSuspect1.AttachBlip();
            dlBlip_Sus1.IsFriendly = true;
            dlBlip_Sus1.Color = System.Drawing.Color.Red;
            dlBlip_Sus1.EnableRoute(Color.Red);
            SendDispatchMessage("Respond ~r~Code 3 ~w~and handle the situation.");
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Runs when the player declines: it clears the stage flags, removes any blips and
        /// dismisses both suspects.
        /// </summary>
        public override void OnCalloutNotAccepted()
        {
            scenario = -1;
            IsOnScene = false;
            IsInRange = false;
            IsInPursuit = false;
            CanEndCall = false;
            InitiatedFights = false;
            if (dlBlip_Sus1.Exists())
            {
                dlBlip_Sus1.Delete();
            }
            if (dlBlip_Sus2.Exists())
            {
                dlBlip_Sus2.Delete();
            }
            if (dlSuspect1.Exists())
            {
                dlSuspect1.Dismiss();
            }
            if (dlSuspect2.Exists())
            {
                dlSuspect2.Dismiss();
            }
            base.OnCalloutNotAccepted();
        }

        public override void Process()
		{
			//Allows player to end call via keys
			if (((Game.IsKeyDown(EndCallKey)) && IsOnScene && (CanEndCall) && (!IsInPursuit)) || Game.IsControllerButtonDown(ControllerEndCallKeyMod) && (IsOnScene && CanEndCall && !IsInPursuit))
			{
				if (Game.IsKeyDownRightNow(EndCallKey) || Game.IsControllerButtonDownRightNow(ControllerEndCallKey))
				{
					EndingCall = true;
					EndCallAnim();
					if (dlBlip_Sus1.Exists())
					{
						dlBlip_Sus1.Delete();
					}
					if (dlBlip_Sus2.Exists())
					{
						dlBlip_Sus2.Delete();
					}
					PlayerEndingCall = true;
					ResetAllCallRelatedGlobalVars();
					End();
				}
			}
			//Adds a blip to suspect 2 on close distance to the player before being found.
			if ((Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 80f) && (!IsOnScene) && (!IsInRange) && (!EndingCall))
			{
				// Suspect 2's blip is created only here, so before this point dlBlip_Sus2 is
				// whatever the shared slot held before.
				dlBlip_Sus2 = dlSuspect2.AttachBlip();
				dlBlip_Sus2.Color = System.Drawing.Color.Red;
				Random Rnd = new Random();
				if (scenario == 1)
				{
					dlSuspect1.ApplyRandomDisputeAnimation();
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect2.PlayAmbientSpeech("SHOUT_THREATEN_PED");
				}
				else if (scenario == 2)
				{
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
				}
				else if (scenario == 3)
				{
					dlSuspect1.ApplyRandomDisputeAnimation();
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect2.PlayAmbientSpeech("SHOUT_THREATEN_PED");
				}
				IsInRange = true;
			}
			//Initiates fights between both suspects upon player getting close.
			if ((Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 45f) && (!IsOnScene) && (IsInRange) && (!InitiatedFights) && (!EndingCall))
			{
				dlBlip_Sus1.IsFriendly = false;
				if (scenario == 1)
				{
					dlSuspect1.Tasks.FightAgainst(dlSuspect2);
					dlSuspect2.Tasks.FightAgainst(dlSuspect1);
				}
				else if (scenario == 2)
				{
					dlSuspect1.Tasks.FightAgainst(dlSuspect2);
					dlSuspect2.ApplyRandomDisputeAnimation();
				}
				else if (scenario == 3)
				{
					dlSuspect1.ApplyRandomDisputeAnimation();
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect2.PlayAmbientSpeech("SHOUT_THREATEN_PED");
				}
				InitiatedFights = true;
			}
			//Marks player ready to end call on close distance to the suspects, sets pedtypes as gang affiliated and sets injury type according to scenario.
			if ((Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 20f) && (!IsOnScene) && (IsInRange) && (!EndingCall))
			{
				CanEndCall = true;
				Random Rnd = new Random();
				int rndInjury1 = Rnd.Next(1, 4);
				int sInjury;
				if (rndInjury1 == 1)
				{
					sInjury = (int)SharedEnums.VisualInjury.EYE;
				}
				else if (rndInjury1 == 2)
				{
					sInjury = (int)SharedEnums.VisualInjury.SCRATCH;
				}
				else if (rndInjury1 == 3)
				{
					sInjury = (int)SharedEnums.VisualInjury.NOSE;
				}
				else
				{
					sInjury = 0;
				}
				int rndInjury2 = Rnd.Next(1, 4);
				int dInjury;
				if (rndInjury2 == 1)
				{
					dInjury = (int)SharedEnums.VisualInjury.EYE;
				}
				else if (rndInjury2 == 2)
				{
					dInjury = (int)SharedEnums.VisualInjury.SCRATCH;
				}
				else if (rndInjury2 == 3)
				{
					dInjury = (int)SharedEnums.VisualInjury.NOSE;
				}
				else
				{
					dInjury = 0;
				}
				if (scenario == 1)
				{
					Game.DisplayHelp("~y~Approach the ~r~suspects ~y~and break up the fight.");
					dlSuspect1.SetPedTypeByType(PedType.Gang);
					dlSuspect2.SetPedTypeByType(PedType.Gang);
					dlSuspect1.SetVisualInjuryType(sInjury);
					dlSuspect2.SetVisualInjuryType(dInjury);
				}
				else if (scenario == 2)
				{
					Game.DisplayHelp("~y~Approach the ~r~suspect ~y~and save the ~r~victim.");
					dlSuspect1.SetPedTypeByType(PedType.Gang);
					dlSuspect2.SetPedTypeByType(PedType.Gang);
					dlSuspect2.SetVisualInjuryType(dInjury);
					dlSuspect1.SetVisualInjuryType(0);
				}
				else if (scenario == 3)
				{
					Game.DisplayHelp("~y~Approach the ~r~individuals ~y~and handle the situation.");
					dlSuspect1.SetPedTypeByType(PedType.Gang);
					dlSuspect2.SetPedTypeByType(PedType.Gang);
					dlSuspect1.SetVisualInjuryType(0);
					dlSuspect2.SetVisualInjuryType(0);
					dlSuspect1.ApplyRandomDisputeAnimation();
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect2.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					// Rnd.Next(1, 3) returns 1 or 2, so each suspect is rolled on its own with
					// even odds of SUSPICIOUS or HONEST.
					int rnd = Rnd.Next(1, 3);
					int sAtt;
					if (rnd == 1)
					{
						sAtt = (int)SharedEnums.Attitude.SUSPICIOUS;
					}
					else
					{
						sAtt = (int)SharedEnums.Attitude.HONEST;
					}
					dlSuspect1.SetAttitude(sAtt);
					rnd = Rnd.Next(1, 3);
					if (rnd == 1)
					{
						sAtt = (int)SharedEnums.Attitude.SUSPICIOUS;
					}
					else
					{
						sAtt = (int)SharedEnums.Attitude.HONEST;
					}
					dlSuspect2.SetAttitude(sAtt);
				}
				IsOnScene = true;
			}
			//Initiates speech sequences when player gets close with an available option
			if (((Game.LocalPlayer.Character.DistanceTo(dlSuspect1.Position) < 10f) && (IsOnScene) && (!CanEndCall) && (!IsInPursuit) && (!InGunfight) && (!EndingCall)))
			{
				if (scenario == 3)
				{
					dlSuspect1.ApplyRandomDisputeAnimation();
					dlSuspect2.ApplyRandomDisputeAnimation();
					dlSuspect1.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect2.PlayAmbientSpeech("SHOUT_THREATEN_PED");
					dlSuspect1.SetShouldFacePlayer(true);
					dlSuspect2.SetShouldFacePlayer(true);
				}
				else if (scenario == 2)
				{
					dlSuspect2.SetShouldFacePlayer(false);
					dlSuspect2.Tasks.Cower(-1);
				}
			}
			//Tracks an active pursuit involving the suspects
			var pursuit = Functions.GetActivePursuit();
			if (pursuit != null)
			{
				if (Functions.IsPedInPursuit(dlSuspect1))
				{
					dlSuspect1.SetShouldFacePlayer(false);
				}
				if (Functions.IsPedInPursuit(dlSuspect2))
				{
					dlSuspect2.SetShouldFacePlayer(false);
				}
				if (!IsInPursuit)
				{
					IsInPursuit = true;
				}
			}
			if (IsInPursuit)
			{
				// The pursuit is read again each tick, and once LSPDFR reports it finished, the
				// call ends as a commanded close.
				if (!Functions.IsPursuitStillRunning(pursuit))
				{
					PlayerEndingCall = true;
					if (dlBlip_Sus1.Exists())
					{
						dlBlip_Sus1.Delete();
					}
					if (dlBlip_Sus2.Exists())
					{
						dlBlip_Sus2.Delete();
					}
					ResetAllCallRelatedGlobalVars();
					End();
				}
			}
			//Ends scenario on all suspects died
			if ((!dlSuspect1.IsAlive) && (!dlSuspect2.IsAlive))
			{
				PlayerEndingCall = true;
				ResetAllCallRelatedGlobalVars();
				End();
			}
			base.Process();
		}

		public override void End()
		{
			// Set first, so any Process tick during the wait below skips the staged blocks.
			EndingCall = true;
			ResetAllCallRelatedGlobalVars();
			if (dlBlip_Sus1.Exists())
			{
				dlBlip_Sus1.Delete();
			}
			if (dlBlip_Sus2.Exists())
			{
				dlBlip_Sus2.Delete();
			}
			// Pauses the calling GameFiber for 2.5 seconds before the state reset and the Code 4
			// report.
			GameFiber.Wait(2500);
			if (!PlayerEndingCall)
			{
				torsaNexLogError(SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Public Dispute", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
			}
			CurrentdlCalloutRunning = dlCallouts.NONE;
			IsRunningCallout = false;
			scenario = -1;
			IsOnScene = false;
			IsInRange = false;
			IsInPursuit = false;
			InGunfight = false;
			CanEndCall = false;
			SendCode4();
			base.End();
		}
		/// <summary>
		/// Suspect 2 spawns 3 units in front of suspect 1 and is turned toward suspect 1. Because
		/// suspect 2 sits on suspect 1's heading, the two end up facing each other.
		/// </summary>
		public void SpawnDisputeSuspects()
		{
			dlSuspect1 = CreateSuspectPed(localSpawn1, 0f);
			dlSuspect1.Heading = localAngle;
			dlSuspect1.MakeMissionPed();
			localSpawn2 = dlSuspect1.GetOffsetPositionFront(3.0f);
			dlSuspect2 = CreateSuspectPed(localSpawn2, 0f);
			dlSuspect2.Heading = dlSuspect2.CalculateHeadingTowardsEntity(dlSuspect1);
			dlSuspect2.MakeMissionPed();
        }

        /// <summary>
        /// Rnd.Next(1, 7) returns 1 to 6. On the rare branch, 1-2, 3-4 and 5-6 give scenarios 1, 2
        /// and 3, a third each. On the normal branch, 1-2 gives scenario 1 (a third), 3 gives
        /// scenario 2 (a sixth) and 4-6 gives scenario 3 (half).
        /// </summary>
        public void SetPublicDisputeScenario()
        {
            Random Rnd = new Random();
            //Drunk
            if (GetScenarioType() == ScenarioType.Rare)
            {
                int cRnd1 = Rnd.Next(1, 7);
                if ((cRnd1 > 0) && (cRnd1 <= 2))
                {
                    scenario = 1;
                }
                else if ((cRnd1 > 2) && (cRnd1 <= 4))
                {
                    scenario = 2;
                }
                else if ((cRnd1 > 4) && (cRnd1 <= 6))
                {
                    scenario = 3;
                }
                else
                {
                    scenario = 0;
                }
            }
            //Normal
            else
            {
                int cRnd2 = Rnd.Next(1, 7);
                if ((cRnd2 > 0) && (cRnd2 <= 2))
                {
                    scenario = 1;
                }
                else if ((cRnd2 > 2) && (cRnd2 <= 3))
                {
                    scenario = 2;
                }
                else if ((cRnd2 > 3) && (cRnd2 <= 6))
                {
                    scenario = 3;
                }
                else
                {
                    scenario = 0;
                }
            }
        }
	}
}
