/*
 * Runs a single LSPD First Response callout in which a burning meth lab hides armed suspects.
 * OnBeforeCalloutDisplayed keeps only stored lab locations between 200 and 2000 units from the
 * player, picks one at random and maps it to a location number. OnCalloutAccepted spawns the first
 * suspect with a route blip. Process then fires once at 80 units to start the explosions, spawn
 * three more peds and call fire, EMS and police, and once at 75 units to make the two armed
 * suspects hostile and start a foot pursuit. The call ends when that pursuit stops or both armed
 * suspects die, and End clears the shared SharedVars and dlSystem state.
 */
using System;
using System.Drawing;

using Rage;
using Rage.Native;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using CountyCalls.CommonVars;
using torsaNex;
using torsaNex.SystemLibrary;
using static torsaNex.SystemLibrary.SharedFuncs;

namespace CountyCalls.Callouts
{
    /// <summary>
    /// Registers the callout with LSPDFR under the shown name at high probability. Each instance
    /// keeps its own location, flags and pursuit handle, but stores its peds and blip in the static
    /// SharedVars so that the shared reset helpers can clear them.
    /// </summary>
    [CalloutInfo("CC Meth Lab Explosion", CalloutProbability.High)]
    public class MethLab : Callout
    {
        // Create spawning data
        private Tuple<Vector3, float> ChosenSpawnData;
        /// <summary>
        /// Filled only in OnBeforeCalloutDisplayed with the same tuple objects held in
        /// CommonVariables.MethLabLocations. They are not new tuples, which is what lets
        /// SetLabSettings match the pick by reference.
        /// </summary>
        private TupleList<Vector3, float> ValidMethLabLocations = new TupleList<Vector3, float>();
        /// <summary>
        /// Centre of the scene: the callout position, the anchor for suspect 1's spawn, the main
        /// explosion and fire, and the point every distance check in Process measures from.
        /// </summary>
        private Vector3 MLabSpawn;

        /// <summary>
        /// Set after the fires and extra suspects are created, so the 80-unit block in Process runs
        /// only once per call.
        /// </summary>
        private bool IsOnScene = false;

        // Misc spawns
        private Vector3 localSpawn2;
        /// <summary>
        /// These positions, and localSpawn2, are offsets from suspect 1 rather than from the lab,
        /// so they depend on where OnCalloutAccepted placed that ped.
        /// </summary>
        private Vector3 localSpawn3;
        private Vector3 localSpawn4;
        // Create lab location
        private int MLabLocation = -1;

        // Pursuit
        private bool IsInPursuit = false;
        /// <summary>
        /// Pursuit handle, assigned only in the 75-unit block of Process; the termination and death
        /// checks then query and end it.
        /// </summary>
        private LHandle Chase;
        /// <summary>
        /// Attribute objects fetched from LSPDFR for suspects 1 and 2 and adjusted before either
        /// ped joins the pursuit.
        /// </summary>
        private PedPursuitAttributes SuspectPursuitAttributes;
        private PedPursuitAttributes Suspect2PursuitAttributes;

        // Addtl fires
        private Vector3 XtraExplosion;
        /// <summary>
        /// Both extra explosion points must be assigned in InitiateMethLabExplosion before
        /// InitiateFires reads them.
        /// </summary>
        private Vector3 XtraExplosion2;

        // Player ending call
        private bool PlayerEndingCall = false;

        /// <summary>
        /// Decides whether the callout can be offered. It marks the call as running and in
        /// preparation, filters and picks a location, and returns false when no lab qualifies, so
        /// LSPDFR does not show it. PlayerEndingCall is set on those early exits so that End logs
        /// no forced-close error.
        /// </summary>
        public override bool OnBeforeCalloutDisplayed()
        {
            // Set Stuff
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCMethLab;
            dlSystem.PreppingCall = true;
            Random rnd = new Random();

            // spawn data - select list
            foreach (Tuple<Vector3, float> lab in CommonVariables.MethLabLocations)
            {
                // Keeps labs strictly between 200 and 2000 units from the player. For example, a
                // lab 150 units away is too close and one 2500 away too far, while one 500 away is
                // added.
                if (Vector3.Distance(lab.Item1, Game.LocalPlayer.Character.Position) < 2000f && Vector3.Distance(lab.Item1, Game.LocalPlayer.Character.Position) > 200f)
                {
                    ValidMethLabLocations.Add(lab);
                }
            }

            // If we have no valid points to call this, exit stage left immediately
            if (ValidMethLabLocations.Count == 0)
            {
                // No lab lies in the distance band, so the player is told through the shared error
                // message and a warning is logged tagged (A).
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Meth Lab Explosion (A)", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;
            }

            // Pick a location for this meth lab
            ChosenSpawnData = ValidMethLabLocations[rnd.Next(ValidMethLabLocations.Count)];
            MLabSpawn = ChosenSpawnData.Item1;

            // Configure Lab location type
            SetLabSettings();

            // If we can not set the selected location, exit stage left
            if (MLabLocation < 1)
            {
                // SetLabSettings assigns 1 through 4 on every path, so this guard only catches a
                // value below 1. It logs a warning tagged (B).
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Meth Lab Explosion (B)", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                PlayerEndingCall = true;
                return false;
            }

            // Setup everything else
            this.ShowCalloutAreaBlipBeforeAccepting(MLabSpawn, 30f);
            // Also stores the lab position for LSPDFR's minimum-distance check with a 30-unit
            // radius, matching the size of the pre-accept area blip.
            this.AddMinimumDistanceCheck(30f, (MLabSpawn));
            this.CalloutMessage = "Reports of fire and possible explosions at known meth lab.";
            this.CalloutAdvisory = "~y~**County Callouts 1.0.0";
            this.CalloutPosition = MLabSpawn;

            // Play Scanner Audio
            Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 UNITS_RESPOND_CODE_99_01 CRIME_SHOTS_FIRED_AT_AN_OFFICER_03 OUTRO_03", MLabSpawn);

            // Only reached with a chosen lab, a location number and the message, position and
            // scanner audio all set.
            return base.OnBeforeCalloutDisplayed();
        }

        /// <summary>
        /// Creates the visible blaze. It sets off three explosions, at the centre and the two extra
        /// points, then starts ten script fires at the centre and at random horizontal offsets
        /// around it. The offsets are three at distance 1, then pairs between 2 and 5, 3 and 7, and
        /// 5 and 10 units, so the fire spreads outward as the radius grows.
        /// </summary>
        public void InitiateFires()
        {
            // Fire and explosions
            World.SpawnExplosion(MLabSpawn, 9, 10f, true, false, 2f);
            World.SpawnExplosion(XtraExplosion, 9, 10f, true, false, 2f);
            World.SpawnExplosion(XtraExplosion2, 9, 10f, true, false, 2f);

            // Each Around2D call draws its own random direction, so the three 1-unit points
            // usually differ even with the same distance.
            Vector3 FireLocation2 = MLabSpawn.Around2D(1f);
            Vector3 FireLocation3 = MLabSpawn.Around2D(1f);
            Vector3 FireLocation4 = MLabSpawn.Around2D(1f);
            Vector3 FireLocation5 = MLabSpawn.Around2D(2f, 5f);
            Vector3 FireLocation6 = MLabSpawn.Around2D(2f, 5f);
            Vector3 FireLocation7 = MLabSpawn.Around2D(3f, 7f);
            Vector3 FireLocation8 = MLabSpawn.Around2D(3f, 7f);
            Vector3 FireLocation9 = MLabSpawn.Around2D(5f, 10f);
            Vector3 FireLocation10 = MLabSpawn.Around2D(5f, 10f);

            NativeFunction.Natives.START_SCRIPT_FIRE(MLabSpawn.X, MLabSpawn.Y, MLabSpawn.Z, 10, false);
            // Surrounding fires are started 1.2 units below the sampled point's Z, while the
            // centre fire at MLabSpawn keeps its original height.
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation2.X, FireLocation2.Y, (FireLocation2.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation3.X, FireLocation3.Y, (FireLocation3.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation4.X, FireLocation4.Y, (FireLocation4.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation5.X, FireLocation5.Y, (FireLocation5.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation6.X, FireLocation6.Y, (FireLocation6.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation7.X, FireLocation7.Y, (FireLocation7.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation8.X, FireLocation8.Y, (FireLocation8.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation9.X, FireLocation9.Y, (FireLocation9.Z - 1.2f), 10, false);
            NativeFunction.Natives.START_SCRIPT_FIRE(FireLocation10.X, FireLocation10.Y, (FireLocation10.Z - 1.2f), 10, false);
        }

        /// <summary>
        /// Builds the scene when the player arrives, branching on MLabLocation from SetLabSettings.
        /// As shown, all four branches run the same steps: they pick two extra explosion points,
        /// start the fires, and spawn suspects 2 to 4 around suspect 1. Suspect 1 must already
        /// exist from OnCalloutAccepted, or the offset calls have no ped to measure from.
        /// </summary>
        public void InitiateMethLabExplosion()
        {
            if (MLabLocation == 1)
            {
                // Fire and explosions
                XtraExplosion = MLabSpawn.Around2D(10f);
                // The extra points are set before InitiateFires because that method reads both
                // fields. Without this they would keep whatever value they last held.
                XtraExplosion2 = MLabSpawn.Around2D(7.5f);

                // Call Fires
                InitiateFires();

                // Spawn in suspects
                localSpawn2 = SharedVars.dlSuspect1.GetOffsetPositionRight(-5f);
                // Offsets are taken from suspect 1's own heading. Right −5 and Right −10 fall on
                // its left side, and Front −5 falls behind it.
                localSpawn3 = SharedVars.dlSuspect1.GetOffsetPositionFront(-5f);
                localSpawn4 = SharedVars.dlSuspect1.GetOffsetPositionRight(-10f);
                SharedVars.dlSuspect2 = CreateSuspectPed(localSpawn2, 0f, 8);
                SharedVars.dlSuspect3 = CreateSuspectPed(localSpawn3, 0f, 8);
                SharedVars.dlSuspect4 = CreateSuspectPed(localSpawn4, 0f, 8);
                // All four peds are made mission peds and put in the DCRIMINAL group. Process
                // later sets that group to hate COP and PLAYER, which turns every member hostile
                // at once.
                SharedVars.dlSuspect1.MakeMissionPed();
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect2.MakeMissionPed();
                SharedVars.dlSuspect2.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.MakeMissionPed();
                SharedVars.dlSuspect3.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect4.MakeMissionPed();
                SharedVars.dlSuspect4.RelationshipGroup = "DCRIMINAL";
                // Suspects 3 and 4 are given zero health as soon as they spawn, while suspects 1
                // and 2 stay invincible until the pursuit block in Process clears the flag.
                SharedVars.dlSuspect3.Health = 0;
                SharedVars.dlSuspect4.Health = 0;
                SharedVars.dlSuspect1.IsInvincible = true;
                SharedVars.dlSuspect2.IsInvincible = true;

                // Arm the two valid Suspects
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                // Ammo is then set to 199 in reserve with 20 loaded, overriding the −1 passed to
                // GiveNewWeapon.
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.LoadedAmmo = 20;

                SharedVars.dlSuspect2.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect2.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.LoadedAmmo = 20;
            }
            else if (MLabLocation == 2)
            {
                // Fire and explosions
                XtraExplosion = MLabSpawn.Around2D(10f);
                // This branch repeats the location 1 steps unchanged: the same explosion radii,
                // spawn offsets, health values and weapons.
                XtraExplosion2 = MLabSpawn.Around2D(7.5f);

                // Call Fires
                InitiateFires();

                // Spawn in suspects
                localSpawn2 = SharedVars.dlSuspect1.GetOffsetPositionRight(-5f);
                localSpawn3 = SharedVars.dlSuspect1.GetOffsetPositionFront(-5f);
                localSpawn4 = SharedVars.dlSuspect1.GetOffsetPositionRight(-10f);
                SharedVars.dlSuspect2 = CreateSuspectPed(localSpawn2, 0f, 8);
                SharedVars.dlSuspect3 = CreateSuspectPed(localSpawn3, 0f, 8);
                SharedVars.dlSuspect4 = CreateSuspectPed(localSpawn4, 0f, 8);
                SharedVars.dlSuspect1.MakeMissionPed();
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect2.MakeMissionPed();
                SharedVars.dlSuspect2.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.MakeMissionPed();
                SharedVars.dlSuspect3.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect4.MakeMissionPed();
                SharedVars.dlSuspect4.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.Health = 0;
                SharedVars.dlSuspect4.Health = 0;
                SharedVars.dlSuspect1.IsInvincible = true;
                SharedVars.dlSuspect2.IsInvincible = true;

                // Arm the two valid Suspects
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.LoadedAmmo = 20;

                SharedVars.dlSuspect2.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect2.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.LoadedAmmo = 20;
            }
            else if (MLabLocation == 3)
            {
                // Fire and explosions
                XtraExplosion = MLabSpawn.Around2D(10f);
                // This branch repeats the location 1 steps unchanged as well.
                XtraExplosion2 = MLabSpawn.Around2D(7.5f);

                // Call Fires
                InitiateFires();

                // Spawn in suspects
                localSpawn2 = SharedVars.dlSuspect1.GetOffsetPositionRight(-5f);
                localSpawn3 = SharedVars.dlSuspect1.GetOffsetPositionFront(-5f);
                localSpawn4 = SharedVars.dlSuspect1.GetOffsetPositionRight(-10f);
                SharedVars.dlSuspect2 = CreateSuspectPed(localSpawn2, 0f, 8);
                SharedVars.dlSuspect3 = CreateSuspectPed(localSpawn3, 0f, 8);
                SharedVars.dlSuspect4 = CreateSuspectPed(localSpawn4, 0f, 8);
                SharedVars.dlSuspect1.MakeMissionPed();
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect2.MakeMissionPed();
                SharedVars.dlSuspect2.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.MakeMissionPed();
                SharedVars.dlSuspect3.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect4.MakeMissionPed();
                SharedVars.dlSuspect4.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.Health = 0;
                SharedVars.dlSuspect4.Health = 0;
                SharedVars.dlSuspect1.IsInvincible = true;
                SharedVars.dlSuspect2.IsInvincible = true;

                // Arm the two valid Suspects
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.LoadedAmmo = 20;

                SharedVars.dlSuspect2.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect2.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.LoadedAmmo = 20;
            }
            else
            {
                // MLabLocation == 4
                // Fire and explosions
                XtraExplosion = MLabSpawn.Around2D(10f);
                // The final branch handles every MLabLocation that is not 1, 2 or 3, and runs the
                // same steps again.
                XtraExplosion2 = MLabSpawn.Around2D(7.5f);

                // Call Fires
                InitiateFires();

                // Spawn in suspects
                localSpawn2 = SharedVars.dlSuspect1.GetOffsetPositionRight(-5f);
                localSpawn3 = SharedVars.dlSuspect1.GetOffsetPositionFront(-5f);
                localSpawn4 = SharedVars.dlSuspect1.GetOffsetPositionRight(-10f);
                SharedVars.dlSuspect2 = CreateSuspectPed(localSpawn2, 0f, 8);
                SharedVars.dlSuspect3 = CreateSuspectPed(localSpawn3, 0f, 8);
                SharedVars.dlSuspect4 = CreateSuspectPed(localSpawn4, 0f, 8);
                SharedVars.dlSuspect1.MakeMissionPed();
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect2.MakeMissionPed();
                SharedVars.dlSuspect2.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.MakeMissionPed();
                SharedVars.dlSuspect3.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect4.MakeMissionPed();
                SharedVars.dlSuspect4.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect3.Health = 0;
                SharedVars.dlSuspect4.Health = 0;
                SharedVars.dlSuspect1.IsInvincible = true;
                SharedVars.dlSuspect2.IsInvincible = true;

                // Arm the two valid Suspects
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect1.Inventory.EquippedWeapon.LoadedAmmo = 20;

                SharedVars.dlSuspect2.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect2.Inventory.EquippedWeapon = "WEAPON_PISTOL";
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.Ammo = 199;
                SharedVars.dlSuspect2.Inventory.EquippedWeapon.LoadedAmmo = 20;
            }
        }

        /// <summary>
        /// Turns the chosen tuple into a location number by comparing it with the first three
        /// entries of CommonVariables.MethLabLocations. Tuple does not overload ==, so this is
        /// reference equality, which works because ChosenSpawnData came from that same list. Any
        /// lab past index 2 gets 4.
        /// </summary>
        public void SetLabSettings()
        {
            if (ChosenSpawnData == CommonVariables.MethLabLocations[0])
            {
                MLabLocation = 1;
            }
            else if (ChosenSpawnData == CommonVariables.MethLabLocations[1])
            {
                MLabLocation = 2;
            }
            else if (ChosenSpawnData == CommonVariables.MethLabLocations[2])
            {
                MLabLocation = 3;
            }
            else
            {
                MLabLocation = 4;
            }
        }

        /// <summary>
        /// Runs once the player accepts. It creates suspect 1 at a random point 10 units from the
        /// lab and gives it a red blip with a GPS route. Every offset used later in
        /// InitiateMethLabExplosion depends on this ped.
        /// </summary>
        public override bool OnCalloutAccepted()
        {
            // Set Stuff
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.CCMethLab;

            // Create Suspect
            SharedVars.dlSuspect1 = CreateSuspectPed(MLabSpawn.Around2D(10f), 0f, 8);
            // This blip is the player's only route marker to the scene. Process deletes it within
            // 75 units, once the suspects turn hostile.
            SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
            SharedVars.dlBlip_Sus1.IsFriendly = true;
            SharedVars.dlBlip_Sus1.Color = Color.Red;
            SharedVars.dlBlip_Sus1.EnableRoute(Color.Red);

            // Dispatch over radio to AI
            Functions.PlayScannerAudio("OFFICER_INTRO_01 UNIT_RESPONDING_DISPATCH_04 OUTRO_01");

            // Play dispatch message to Humans
            dlSystem.SendDispatchMessage("Respond ~r~Code 3 ~w~and be advised reports fire is growing.");
            // MLabSpawn was set in OnBeforeCalloutDisplayed, which must have returned true for
            // this method to run.
            return base.OnCalloutAccepted();
        }

        public override void OnCalloutNotAccepted()
        {
            // Setting PlayerEndingCall before End marks a declined call as an expected close, so
            // no error is logged.
            base.OnCalloutNotAccepted();

            PlayerEndingCall = true;
            End();
        }

        /// <summary>
        /// Called repeatedly while the callout runs, and works as a set of one-shot stages.
        /// IsOnScene gates the scene setup and IsInPursuit gates the pursuit start. Later checks
        /// end the call when the pursuit stops or both armed suspects are dead.
        /// </summary>
        public override void Process()
        {
            base.Process();
            // On Scene && !IsInPersuit
            if (Game.LocalPlayer.Character.DistanceTo(MLabSpawn) < 80f && !IsOnScene & !IsInPursuit)
            {
                // spawn fires and spawn Suspects
                InitiateMethLabExplosion();
                // Set right after the scene is built, so later calls skip this block even while
                // the player stays within 80 units.
                IsOnScene = true;

                // Call Additional Units
                dlSystem.SendDispatchMessage("Additional units including EMS are inbound.");
                // Sends three separate Code 3 responses to the lab: a local unit, a fire truck and
                // an ambulance.
                Functions.RequestBackup(MLabSpawn, LSPD_First_Response.EBackupResponseType.Code3, LSPD_First_Response.EBackupUnitType.LocalUnit);
                Functions.RequestBackup(MLabSpawn, LSPD_First_Response.EBackupResponseType.Code3, LSPD_First_Response.EBackupUnitType.Firetruck);
                Functions.RequestBackup(MLabSpawn, LSPD_First_Response.EBackupResponseType.Code3, LSPD_First_Response.EBackupUnitType.Ambulance);
            }

            // Ready to Chase && !IsInPersuit
            if (Game.LocalPlayer.Character.DistanceTo(MLabSpawn) < 75f & !IsInPursuit)
            {
                // Runs on the first call in which the player is within 75 units. Because 75 is
                // less than 80, the scene block above always runs first, even on that same call.
                SharedVars.dlBlip_Sus1.IsFriendly = false;
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }
                // Hostility is set in both directions between DCRIMINAL and each of COP and
                // PLAYER, so officers and suspects will engage one another.
                Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);
                SharedVars.dlSuspect1.StaysInGroups = true;
                SharedVars.dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000f);
                SharedVars.dlSuspect1.Tasks.FireWeaponAt(Game.LocalPlayer.Character.Position, -1, FiringPattern.SingleShot);
                SharedVars.dlSuspect2.StaysInGroups = true;
                SharedVars.dlSuspect2.Tasks.FightAgainstClosestHatedTarget(1000f);
                SharedVars.dlSuspect2.Tasks.FireWeaponAt(Game.LocalPlayer.Character.Position, -1, FiringPattern.SingleShot);
                SuspectPursuitAttributes = Functions.GetPedPursuitAttributes(SharedVars.dlSuspect1);
                Suspect2PursuitAttributes = Functions.GetPedPursuitAttributes(SharedVars.dlSuspect2);
                SuspectPursuitAttributes.CanUseCars = false;
                // With cars disabled, both suspects must flee on foot. The fight and surrender
                // times of 0 and 30 are applied to both.
                SuspectPursuitAttributes.AverageFightTime = 0;
                SuspectPursuitAttributes.AverageSurrenderTime = 30;
                Suspect2PursuitAttributes.CanUseCars = false;
                Suspect2PursuitAttributes.AverageFightTime = 0;
                Suspect2PursuitAttributes.AverageSurrenderTime = 30;
                // Blocks the current fiber for 2.5 seconds while the suspects are still
                // invincible. Only then does it clear the flag and start the pursuit.
                GameFiber.Wait(2500);
                SharedVars.dlSuspect1.IsInvincible = false;
                SharedVars.dlSuspect2.IsInvincible = false;

                // Pursuit
                Chase = Functions.CreatePursuit();
                // Only suspects 1 and 2 join the pursuit, since suspects 3 and 4 were spawned with
                // no health.
                Functions.AddPedToPursuit(Chase, SharedVars.dlSuspect1);
                Functions.AddPedToPursuit(Chase, SharedVars.dlSuspect2);
                Functions.SetPursuitIsActiveForPlayer(Chase, true);
                // Setting this stops the 75-unit block from running again and turns on the two end
                // checks below.
                IsInPursuit = true;
                Game.DisplayHelp("~y~Handle the ~r~suspects ~y~escaping the scene.");

                // Call backup near the scene
                Functions.RequestBackup(MLabSpawn, LSPD_First_Response.EBackupResponseType.Pursuit, LSPD_First_Response.EBackupUnitType.LocalUnit);
                // A second identical request, so two local pursuit units are sent to the lab.
                Functions.RequestBackup(MLabSpawn, LSPD_First_Response.EBackupResponseType.Pursuit, LSPD_First_Response.EBackupUnitType.LocalUnit);
            }

            // Process Pursuit Termination
            if (IsInPursuit & !Functions.IsPursuitStillRunning(Chase))
            {
                // The pursuit has ended by LSPDFR's own rules. Any leftover blip is removed,
                // global call state is reset, and the call closes as player-ended.
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
                return;
            }

            // Process Deaths
            if (IsInPursuit && !SharedVars.dlSuspect1.IsAlive && !SharedVars.dlSuspect2.IsAlive)
            {
                // Both armed suspects are dead while the pursuit may still be running, so the
                // pursuit is ended explicitly before the call closes.
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }
                Functions.ForceEndPursuit(Chase);
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
                // Returning keeps the rest of this call from touching peds or the pursuit after
                // End has already reset the shared state.
                return;
            }
        }

        /// <summary>
        /// Shared shutdown, reached from the decline handler and both end checks in Process. It
        /// waits 2.5 seconds and logs an error only when PlayerEndingCall was never set. It then
        /// clears the running-callout flags, global call variables and local stage flags, sends
        /// Code 4 and hands off to the base callout's End.
        /// </summary>
        public override void End()
        {
            // Wait before exiting
            GameFiber.Wait(2500);

            // did the player send a Code 4?
            if (!PlayerEndingCall)
            {
                torsaNexLogError(SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Meth Lab Explosion", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
            }

            // Clean up
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            // These are reset even if the call was closed without the player ending it, so the
            // next callout starts with cleared SharedVars and dlSystem state.
            dlSystem.IsRunningCallout = false;
            SharedFuncs.ResetAllCallRelatedGlobalVars();
            IsInPursuit = false;
            // Both stage flags are reset, so reuse of this instance would rerun the scene and
            // pursuit stages.
            IsOnScene = false;
            dlSystem.SendCode4();
            base.End();
        }
    }
}
