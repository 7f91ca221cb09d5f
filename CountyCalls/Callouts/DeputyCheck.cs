/*
 * Runs a welfare-check callout for LSPD First Response in which the player responds to a sheriff's
 * deputy who cannot be reached. OnBeforeCalloutDisplayed finds a location and picks a scenario
 * number. It then spawns the patrol car, the deputy held in SharedVars.dlBackup1 and, except in
 * scenario 3, a suspect in SharedVars.dlSuspect1, and sets the callout message and scanner audio.
 * OnCalloutAccepted adds a route blip to the deputy. Process runs every tick: it starts the chosen
 * scenario once the player is within 40 units, then watches distances, key presses and the pursuit
 * to decide when to call End. End dismisses the car, clears shared state and reports code 4, while
 * OnCalloutNotAccepted deletes what was spawned.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using Rage;
using Rage.Native;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using torsaNex;
using torsaNex.SystemLibrary;

namespace CountyCalls.Callouts
{
        /// <summary>
        /// Registers the class with the callout system under this display name at medium
        /// probability; the class derives from Callout and overrides its display, accept, decline,
        /// tick and end steps.
        /// </summary>
        [CalloutInfo("CC Deputy Check", CalloutProbability.Medium)]
    public class DeputyCheck : Callout
    {
        /// <summary>
        /// The deputy's patrol car, created in AssignSheriffModels; End dismisses it, and only a
        /// declined callout deletes it.
        /// </summary>
        private Vehicle localDepVeh;
        /// <summary>
        /// Where the deputy ped is placed; it is also used as the area blip centre, the callout
        /// position and the scanner audio location.
        /// </summary>
        private Vector3 localDepSpawn;
        /// <summary>
        /// Car position, taken first from the nearest vehicle spawn point and, in scenarios 3 and
        /// 4, replaced by a randomly chosen traffic-stop point.
        /// </summary>
        private Vector3 localDepVehSpawn;
        /// <summary>
        /// Random street position within the configured call distance range, used only to look up a
        /// nearby vehicle spawn point.
        /// </summary>
        private Vector3 localSpawn;

        /// <summary>
        /// Spawn point filled by GetClosestVehicleSpawnPoint; its Position and Heading are copied
        /// into localDepVehSpawn and localAngle.
        /// </summary>
        private SpawnPoint localDepVehSpawnSpecific;

        /// <summary>
        /// Suspect spawn, always derived from an offset in front of the placed car.
        /// </summary>
        private Vector3 localSusSpawn;
        /// <summary>
        /// True from acceptance until End; the wait loop in AIOfficerMakesArrest keeps polling only
        /// while it stays true.
        /// </summary>
        private bool CalloutRunning;
        /// <summary>
        /// Set in scenario 3 when the player arrives; together with IsOnScene it enables the
        /// window-knock block in Process.
        /// </summary>
        private bool IsDeputySleeping = false;
        /// <summary>
        /// Latched after the knock prompt is shown, so the prompt and its 2 second wait run once;
        /// it also arms the 50-unit drive-away check.
        /// </summary>
        private bool CanPlayerKnock = false;
        /// <summary>
        /// Latched after the talk prompt is shown, so the prompt, the one second wait and the
        /// facing task run only on the first tick in range.
        /// </summary>
        private bool CanPlayerTalk = false;
        /// <summary>
        /// Set in scenario 4 once the deputy has walked beside the car; it gates facing the player,
        /// talking and the 70-unit end check.
        /// </summary>
        private bool CanApproachDep = false;
        /// <summary>
        /// Point 2 units to the car's left (a negative right offset) that the scenario-4 deputy
        /// walks to on arrival.
        /// </summary>
        private Vector3 localDepWalkPoint;
        /// <summary>
        /// Scenario-1 target 10 units to the right of the car, to which the car itself is moved.
        /// </summary>
        private Vector3 localRelocateSpawn;
        /// <summary>
        /// Car heading, from the spawn point or from the chosen traffic-stop tuple.
        /// </summary>
        private float localAngle;
        /// <summary>
        /// Position and heading pair picked at random from the filtered traffic-stop list.
        /// </summary>
        private Tuple<Vector3, float> ChosenSpawnData;
        /// <summary>
        /// Traffic-stop points lying between 200 and 750 units from the player, filled during setup
        /// of scenarios 3 and 4.
        /// </summary>
        private TupleList<Vector3, float> ValidTrafficStopSpawnPointsWithHeadings = new TupleList<Vector3, float>();
        /// <summary>
        /// Pursuit handle created in scenarios 2 and 5 and checked every tick in Process.
        /// </summary>
        private LHandle Chase;
        /// <summary>
        /// Once true, the arrival block in Process stops firing, the manual end key is ignored and
        /// the two pursuit end checks become active.
        /// </summary>
        private bool IsInPursuit;
        /// <summary>
        /// Set on arrival so each scenario's arrival block runs only once; End clears it.
        /// </summary>
        private bool IsOnScene;
        /// <summary>
        /// Marks an intended end; End logs a force-close error when it is still false.
        /// </summary>
        private bool PlayerEndingCall;
        /// <summary>
        /// Scenario number chosen in OnBeforeCalloutDisplayed; -1 means none is selected, and End
        /// restores that value.
        /// </summary>
        private int scenario = -1;


        public Model[] GroundVehiclesToSelectFrom = new Model[] { "DUKES", "BALLER", "BALLER2", "BISON", "BISON2", "BJXL", "CAVALCADE", "CHEETAH", "COGCABRIO", "ASEA", "ADDER", "FELON", "FELON2", "ZENTORNO", "WARRENER", "RAPIDGT", "INTRUDER", "FELTZER2", "FQ2", "RANCHERXL", "REBEL", "SCHWARZER", "COQUETTE", "CARBONIZZARE", "EMPEROR", "SULTAN", "EXEMPLAR", "MASSACRO", "DOMINATOR", "ASTEROPE", "PRAIRIE", "NINEF", "WASHINGTON", "CHINO", "CASCO", "INFERNUS", "ZTYPE", "DILETTANTE", "VIRGO", "F620", "PRIMO", "SULTAN", "EXEMPLAR", "F620", "FELON2", "FELON", "SENTINEL", "WINDSOR", "DOMINATOR", "DUKES", "GAUNTLET", "VIRGO", "ADDER", "BUFFALO", "ZENTORNO", "MASSACRO", "BATI", "BATI2", "AKUMA", "BAGGER", "DOUBLE", "NEMESIS", "HEXER" };
        public Model[] CarsToSelectFrom = new Model[] { "DUKES", "BALLER", "BALLER2", "BISON", "BISON2", "BJXL", "CAVALCADE", "CHEETAH", "COGCABRIO", "ASEA", "ADDER", "FELON", "FELON2", "ZENTORNO", "WARRENER", "RAPIDGT", "INTRUDER", "FELTZER2", "FQ2", "RANCHERXL", "REBEL", "SCHWARZER", "COQUETTE", "CARBONIZZARE", "EMPEROR", "SULTAN", "EXEMPLAR", "MASSACRO", "DOMINATOR", "ASTEROPE", "PRAIRIE", "NINEF", "WASHINGTON", "CHINO", "CASCO", "INFERNUS", "ZTYPE", "DILETTANTE", "VIRGO", "F620", "PRIMO", "SULTAN", "EXEMPLAR", "F620", "FELON2", "FELON", "SENTINEL", "WINDSOR", "DOMINATOR", "DUKES", "GAUNTLET", "VIRGO", "ADDER", "BUFFALO", "ZENTORNO", "MASSACRO" };
        public Model[] MotorBikesToSelectFrom = new Model[] { "BATI", "BATI2", "AKUMA", "BAGGER", "DOUBLE", "NEMESIS", "HEXER" };

        /// <summary>
        /// Sets up the call before it is offered. It returns false to drop the callout when no
        /// location or entity can be set up; otherwise it sets the message and audio and returns
        /// the base result.
        /// </summary>
        public override bool OnBeforeCalloutDisplayed()
        {
            // Marks this callout as the current one in shared state before anything spawns.
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.DeputyCheck;
            dlSystem.PreppingCall = true;

            // Stays false unless one of the attempts below lands inside the distance range.
            bool foundSpawn = false;

            // Makes up to 11 attempts (i runs from 0 to 10 inclusive) to find a car spawn point
            // whose distance from the player falls strictly inside the configured range.
            for (int i = 0; i <= 10; i++)
            {
                // Around picks a point between the minimum and maximum distance from the player,
                // and GetNextPositionOnStreet moves it onto a road.
                localSpawn = World.GetNextPositionOnStreet(Game.LocalPlayer.Character.Position.Around(ConfigManager.MinCallDistance, ConfigManager.MaxCallDistance));

                // The nearest vehicle spawn point can fall outside the range even when localSpawn
                // is inside it, which is why the distance is tested again below.
                SpawnPointExtensions.GetClosestVehicleSpawnPoint(localSpawn, out localDepVehSpawnSpecific);

                localAngle = localDepVehSpawnSpecific.Heading;
                localDepVehSpawn = localDepVehSpawnSpecific.Position;

                // Both bounds are exclusive. With a minimum of 300 and a maximum of 1000, for
                // example, a point 250 away fails and the loop tries again, while a point 600 away
                // is accepted.
                if ((Vector3.Distance(Game.LocalPlayer.Character.Position, localDepVehSpawn) > ConfigManager.MinCallDistance && Vector3.Distance(Game.LocalPlayer.Character.Position, localDepVehSpawn) < ConfigManager.MaxCallDistance))

                {
                    foundSpawn = true;
                    break;
                }

                else
                {
                    // Yields to the game between failed attempts so the search does not stall the
                    // frame.
                    GameFiber.Yield();
                }
            }

            if (!foundSpawn)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Deputy Check", new StackFrame(0).GetFileLineNumber());
                // Setting PlayerEndingCall before returning false keeps a later End from logging a
                // force-close error.
                PlayerEndingCall = true;
                return false;
            }


            // A single generator serves the scenario pick, the traffic-stop pick and the unit
            // message.
            Random random = new Random();

            // Default value, replaced by both branches below.
            scenario = 1;

            // A Rare scenario type from the shared helpers leads to the two armed-suspect
            // scenarios; any other type leads to the calmer ones.
            if (SharedFuncs.GetScenarioType() == SharedFuncs.ScenarioType.Rare)
            {
                // Next(1, 3) excludes its upper bound, so randomnight is 1 or 2, which gives
                // scenario 2 or scenario 5.
                int randomnight = random.Next(1, 3);

                if (randomnight == 1)
                {
                    scenario = 2;
                }
                else if (randomnight == 2)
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
                // Next(1, 4) returns 1, 2 or 3, which maps to scenario 1 (deputy arresting a
                // suspect), 3 (deputy motionless in the car) or 4 (deputy on foot beside the car).
                int randomday = random.Next(1, 4);

                if (randomday == 1)
                {
                    scenario = 1;
                }
                else if (randomday == 2)
                {
                    scenario = 3;
                }

                else if (randomday == 3)
                {
                    scenario = 4;
                }

                else
                {
                    scenario = 0;
                }
            }

            // Creates the car and the deputy before the branches run, because each branch
            // positions them; every branch except 3 moves the deputy with SetPositionWithSnap, and
            // branch 3 warps it into the car.
            AssignSheriffModels();

            if (scenario == 1) //Deputy arresting Suspect
            {
                // The heading is set first because every offset below is measured relative to the
                // car's facing.
                localDepVeh.Heading = localAngle;

                // Moves the car 10 units to its right. The suspect is then placed 7 units and the
                // deputy 5 units ahead of the new position, so the deputy stands between the car
                // and the suspect.
                localRelocateSpawn = localDepVeh.GetOffsetPositionRight(10.0f);
                localDepVeh.SetPositionWithSnap(localRelocateSpawn);

                localSusSpawn = localDepVeh.GetOffsetPositionFront(7.0f);
                localDepSpawn = localDepVeh.GetOffsetPositionFront(5.0f);

                // Puts the deputy in the COP group and registers it with LSPDFR as a cop; making
                // it persistent and blocking events keeps the ped in the world and unresponsive to
                // ambient events during the scene.
                SharedVars.dlBackup1.RelationshipGroup = "COP";
                Functions.SetPedAsCop(SharedVars.dlBackup1);
                SharedVars.dlBackup1.IsPersistent = true;
                SharedVars.dlBackup1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlBackup1);
                SharedVars.dlBackup1.SetPositionWithSnap(localDepSpawn);
                // The suspect is spawned only after its position is known, with a heading argument
                // of 0.
                SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localSusSpawn, 0.0f);

                // If any of the three entities is missing, an error message is shown, the problem
                // is logged, and the callout is dropped before being offered.
                if (!SharedVars.dlBackup1.Exists() || !localDepVeh.Exists() || !SharedVars.dlSuspect1.Exists())
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                    SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                    return false;
                }

                // Lights on with the siren silenced, so the car shows emergency lights without
                // sound.
                localDepVeh.IsSirenOn = true;
                localDepVeh.IsSirenSilent = true;

            }

            else if (scenario == 2)
            {
                localDepVeh.Heading = localAngle;

                // In this scenario the car stays on the spawn point; the suspect is placed 10
                // units ahead of it and the deputy 2 units to its left.
                localSusSpawn = localDepVeh.GetOffsetPositionFront(10.0f);
                localDepSpawn = localDepVeh.GetOffsetPositionRight(-2.0f);

                SharedVars.dlBackup1.RelationshipGroup = "COP";
                Functions.SetPedAsCop(SharedVars.dlBackup1);
                SharedVars.dlBackup1.IsPersistent = true;
                SharedVars.dlBackup1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlBackup1);
                SharedVars.dlBackup1.SetPositionWithSnap(localDepSpawn);
                SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localSusSpawn, 0.0f);
                SharedVars.dlSuspect1.IsPersistent = true;
                SharedVars.dlSuspect1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlSuspect1);
                // DCRIMINAL is the group that Process later sets to hate COP and PLAYER. The
                // pistol is given with -1 ammo and equipped, so it can fire at once.
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";

                if (!SharedVars.dlBackup1.Exists() || !localDepVeh.Exists() || !SharedVars.dlSuspect1.Exists())
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                    SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                    return false;
                }

                localDepVeh.IsSirenOn = true;
                localDepVeh.IsSirenSilent = true;

            }

            else if (scenario == 3)
            {
                // Keeps only shared traffic-stop points between 200 and 750 units from the player;
                // a point 500 away is kept, while points 150 or 800 away are skipped.
                foreach (var trafficStopSpawnPointsWithHeading in SharedVars.TrafficStopSpawnPointsWithHeadings)
                {
                    if (Vector3.Distance(trafficStopSpawnPointsWithHeading.Item1, Game.LocalPlayer.Character.Position) < 750.0f && Vector3.Distance(trafficStopSpawnPointsWithHeading.Item1, Game.LocalPlayer.Character.Position) > 200.0f)
                    {
                        ValidTrafficStopSpawnPointsWithHeadings.Add(trafficStopSpawnPointsWithHeading);
                    }
                }

                // With no qualifying point, the callout is dropped before it is offered.
                if (ValidTrafficStopSpawnPointsWithHeadings.Count == 0)
                {
                    return false;

                }

                // Next(Count) returns a value from 0 to Count-1, which is always a valid index
                // into the filtered list.
                ChosenSpawnData = ValidTrafficStopSpawnPointsWithHeadings[random.Next(ValidTrafficStopSpawnPointsWithHeadings.Count)];

                localDepVehSpawn = ChosenSpawnData.Item1;
                localAngle = ChosenSpawnData.Item2;

                localDepVeh.SetPositionWithSnap(localDepVehSpawn);
                localDepVeh.Heading = localAngle;

                // The deputy goes straight into the driver seat (-1), so localDepSpawn only
                // records the car position for the blip and the callout position.
                localDepSpawn = localDepVehSpawn;
                SharedVars.dlBackup1.WarpIntoVehicle(localDepVeh, -1);
                SharedVars.dlBackup1.RelationshipGroup = "COP";
                Functions.SetPedAsCop(SharedVars.dlBackup1);
                SharedVars.dlBackup1.IsPersistent = true;
                SharedVars.dlBackup1.BlockPermanentEvents = true;

                ExtensionMethods.MakeMissionPed(SharedVars.dlBackup1);

                // Health 0 leaves the deputy motionless in the driver seat; the knock block in
                // Process resurrects it.
                SharedVars.dlBackup1.Health = 0;

                // Scenario 3 spawns no suspect, so only the deputy and the car are checked.
                if (!SharedVars.dlBackup1.Exists() || !localDepVeh.Exists())
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                    SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                    return false;
                }
            }

            else if (scenario == 4)
            {
                // Uses the same 200 to 750 unit filter and the same random pick as scenario 3.
                foreach (var trafficStopSpawnPointsWithHeading in SharedVars.TrafficStopSpawnPointsWithHeadings)
                {
                    if (Vector3.Distance(trafficStopSpawnPointsWithHeading.Item1, Game.LocalPlayer.Character.Position) < 750.0f && Vector3.Distance(trafficStopSpawnPointsWithHeading.Item1, Game.LocalPlayer.Character.Position) > 200.0f)
                    {
                        ValidTrafficStopSpawnPointsWithHeadings.Add(trafficStopSpawnPointsWithHeading);
                    }
                }

                if (ValidTrafficStopSpawnPointsWithHeadings.Count == 0)
                {
                    return false;

                }

                ChosenSpawnData = ValidTrafficStopSpawnPointsWithHeadings[random.Next(ValidTrafficStopSpawnPointsWithHeadings.Count)];

                localDepVehSpawn = ChosenSpawnData.Item1;
                localAngle = ChosenSpawnData.Item2;

                localDepVeh.SetPositionWithSnap(localDepVehSpawn);
                localDepVeh.Heading = localAngle;

                // The suspect is placed 10 units ahead and the deputy 8 units ahead of the car;
                // the walk point 2 units to the left is where the deputy goes on arrival.
                localSusSpawn = localDepVeh.GetOffsetPositionFront(10.0f);
                localDepSpawn = localDepVeh.GetOffsetPositionFront(8.0f);
                localDepWalkPoint = localDepVeh.GetOffsetPositionRight(-2.0f);

                SharedVars.dlBackup1.SetPositionWithSnap(localDepSpawn);

                SharedVars.dlBackup1.RelationshipGroup = "COP";
                Functions.SetPedAsCop(SharedVars.dlBackup1);
                SharedVars.dlBackup1.IsPersistent = true;
                SharedVars.dlBackup1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlBackup1);

                // This suspect gets no weapon and no hostile group; Process dismisses it on
                // arrival.
                SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localSusSpawn, 0.0f);
                SharedVars.dlSuspect1.IsPersistent = true;
                SharedVars.dlSuspect1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlSuspect1);

                if (!SharedVars.dlBackup1.Exists() || !localDepVeh.Exists() || !SharedVars.dlSuspect1.Exists())
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                    SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                    return false;
                }

                localDepVeh.IsSirenOn = true;
                localDepVeh.IsSirenSilent = true;


            }

            else if (scenario == 5) //Deputy taking fire at night
            {
                // Uses the spawn point from the search loop rather than a traffic-stop point, and
                // applies the heading after the snap.
                localDepVeh.SetPositionWithSnap(localDepVehSpawn);
                localDepVeh.Heading = localAngle;

                localSusSpawn = localDepVeh.GetOffsetPositionFront(10.0f);
                localDepSpawn = localDepVeh.GetOffsetPositionRight(-2.0f);

                SharedVars.dlBackup1.SetPositionWithSnap(localDepSpawn);

                SharedVars.dlBackup1.RelationshipGroup = "COP";
                Functions.SetPedAsCop(SharedVars.dlBackup1);
                SharedVars.dlBackup1.IsPersistent = true;
                SharedVars.dlBackup1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlBackup1);

                SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localSusSpawn, 0.0f);
                SharedVars.dlSuspect1.IsPersistent = true;
                SharedVars.dlSuspect1.BlockPermanentEvents = true;
                ExtensionMethods.MakeMissionPed(SharedVars.dlSuspect1);
                SharedVars.dlSuspect1.RelationshipGroup = "DCRIMINAL";
                SharedVars.dlSuspect1.Inventory.GiveNewWeapon("WEAPON_PISTOL", -1, true);
                SharedVars.dlSuspect1.Inventory.EquippedWeapon = "WEAPON_PISTOL";

                if (!SharedVars.dlBackup1.Exists() || !localDepVeh.Exists() || !SharedVars.dlSuspect1.Exists())
                {
                    dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                    SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new StackFrame(0).GetFileLineNumber());
                    return false;
                }

                localDepVeh.IsSirenOn = true;
                localDepVeh.IsSirenSilent = true;

            }

            else
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.General);
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not properly set 'scenario' var to acceptable value", new StackFrame(0).GetFileLineNumber());
                End();
            }

            // Shows a 30-unit area blip around the deputy position while the offer is pending; the
            // minimum distance check uses 15 units around the deputy's position at this moment.
            ShowCalloutAreaBlipBeforeAccepting(localDepSpawn, 30.0f);
            AddMinimumDistanceCheck(15.0f, SharedVars.dlBackup1.Position);

            int unitMessage = 0;
            // Next(1, 4) yields 1, 2 or 3; each value maps to one unit name below, so 2, for
            // example, selects Golf 11.
            int randomunit = random.Next(1, 4);

            if (randomunit == 1)
            {
                unitMessage = 1;
            }
            else if (randomunit == 2)
            {
                unitMessage = 2;
            }
            else if (randomunit == 3)
            {
                unitMessage = 3;
            }
            else
            {
                unitMessage = 0;
            }

            if (unitMessage == 1)
            {
                CalloutMessage = "Failed to contact Deputy Unit Bravo 33. Requesting welfare check.";
            }
            else if (unitMessage == 2)
            {
                CalloutMessage = "Failed to contact Deputy Unit Golf 11. Requesting welfare check.";
            }
            else if (unitMessage == 3)
            {
                CalloutMessage = "Failed to contact Deputy Unit Hotel 25. Requesting welfare check.";
            }
            else
            {
                CalloutMessage = "Failed to contact Deputy Unit Foxtrot 99. Requesting welfare check.";
            }

            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            // The callout position matches the centre of the area blip and the position passed to
            // the scanner audio.
            CalloutPosition = localDepSpawn;
            Functions.PlayScannerAudioUsingPosition("DISPATCH_INTRO_02 ALL_UNITS_ATTEMPT_TO_REAQUIRE_01 A_01 POLICE_CAR_01 IN_OR_ON_POSITION OUTRO_03", localDepSpawn);

            // The base result decides whether the callout is shown.
            return base.OnBeforeCalloutDisplayed();
        }

        /// <summary>
        /// Runs when the player accepts the call: it adds the deputy's blip and route, sets
        /// CalloutRunning and sends the response message.
        /// </summary>
        public override bool OnCalloutAccepted()
        {

            // Repeats the marker set before display, so shared state names this callout while it
            // runs.
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.DeputyCheck;

            // Friendly blue blip with a route to the deputy. Process deletes it on arrival in
            // scenarios 1, 2 and 5.
            SharedVars.dlBlip_LEO1 = SharedVars.dlBackup1.AttachBlip();
            SharedVars.dlBlip_LEO1.IsFriendly = true;
            SharedVars.dlBlip_LEO1.Color = Color.Blue;
            SharedVars.dlBlip_LEO1.EnableRoute(Color.Blue);

            // Lets the wait loop in AIOfficerMakesArrest run.
            CalloutRunning = true;
            dlSystem.SendDispatchMessage("Respond ~r~Code 3 ~w~to last known position and investigate.");
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Runs when the player declines: after the base call, each spawned entity and blip is
        /// deleted, and only if it exists.
        /// </summary>
        public override void OnCalloutNotAccepted()
        {
            base.OnCalloutNotAccepted();
            // Each Delete is guarded by Exists, so an entity or blip that is gone or was never
            // created is skipped.
            if (SharedVars.dlBackup1.Exists())
            {
                SharedVars.dlBackup1.Delete();
            }

            if (SharedVars.dlSuspect1.Exists())
            {
                SharedVars.dlSuspect1.Delete();
            }

            if (localDepVeh.Exists())
            {
                localDepVeh.Delete();
            }

            if (SharedVars.dlBlip_LEO1.Exists())
            {
                SharedVars.dlBlip_LEO1.Delete();
            }

            if (SharedVars.dlBlip_Sus1.Exists())
            {
                SharedVars.dlBlip_Sus1.Delete();
            }


        }

        /// <summary>
        /// Runs every tick after acceptance. The first block fires once on arrival; the blocks
        /// after it handle talking, knocking, the manual end, walking away and the pursuit outcome,
        /// and each can call End.
        /// </summary>
        public override void Process()
        {
            base.Process();

            // Arrival test: the player is within 40 units of the deputy, not yet on scene and not
            // in a pursuit. Every branch sets IsOnScene, so the block runs once.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) < 40.0f && !IsOnScene && !IsInPursuit)
            {
                if (scenario == 1) //Deputy arresting Suspect
                {
                    Functions.PlayScannerAudio("REMAIN_IN_THE_AREA_01 SUSPECT_IN_CUSTODY"); //Attention all units, remain in the area, suspect in custody

                    Game.DisplayHelp("~y~The Deputy is attempting to arrest a suspect. Stand by.");

                    // Stops the player from arresting the suspect; the suspect then stands frozen
                    // in a looping upper-body cuffed animation while the deputy handles the
                    // arrest.
                    Functions.SetPedCantBeArrestedByPlayer(SharedVars.dlSuspect1, true);

                    ExtensionMethods.MakeMissionPed(SharedVars.dlSuspect1);

                    SharedVars.dlSuspect1.Tasks.ClearImmediately();
                    SharedVars.dlSuspect1.Tasks.StandStill(-1);
                    SharedVars.dlSuspect1.Tasks.PlayAnimation(new AnimationDictionary("mp_arresting"), "idle", 8f, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
                    // Blocks this fiber until the deputy has loaded the suspect and entered the
                    // car, or the loop's limits cut it short, so the lines after it run only then.
                    AIOfficerMakesArrest();

                    SharedVars.dlBlip_LEO1.Delete();

                    IsOnScene = true;
                    localDepVeh.IsSirenOn = false;
                    localDepVeh.IsSirenSilent = false;
                    SharedVars.dlSuspect1.KeepTasks = true;
                    // Scenario 1 needs no player action, so the call ends as soon as the arrest
                    // sequence returns.
                    PlayerEndingCall = true;
                    SharedFuncs.ResetAllCallRelatedGlobalVars();
                    End();
                }

                else if (scenario == 2)
                {
                    Game.DisplayHelp("~y~The ~b~Deputy ~y~is taking fire from the ~r~suspect!");
                    Functions.PlayScannerAudio("UNITS_RESPOND_CODE_99_02 CRIME_SHOTS_FIRED_AT_AN_OFFICER_01"); // All units respond code 99 shots fired at an officer

                    SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
                    SharedVars.dlBlip_Sus1.IsFriendly = false;
                    SharedVars.dlBlip_Sus1.Color = Color.Red;

                    if (SharedVars.dlBlip_LEO1.Exists())
                    {
                        SharedVars.dlBlip_LEO1.Delete();
                    }

                    IsOnScene = true;

                    // Hatred is set in both directions between the suspect group and both COP and
                    // PLAYER, so the suspect fights the deputy and the player, and both fight
                    // back.
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);

                    // StaysInGroups keeps both peds in the relationship groups just configured.
                    SharedVars.dlSuspect1.StaysInGroups = true;
                    SharedVars.dlBackup1.StaysInGroups = true;


                    SharedVars.dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000.0f);
                    SharedVars.dlBackup1.Tasks.FightAgainstClosestHatedTarget(1000.0f);
                    // On top of the general combat task, the suspect fires single shots at the
                    // deputy for 6000 ms.
                    SharedVars.dlSuspect1.Tasks.FireWeaponAt(SharedVars.dlBackup1, 6000, FiringPattern.SingleShot);

                    
                    // Lets the shootout run for 2 seconds before LSPDFR takes over the suspect in
                    // a pursuit that also includes the deputy.
                    GameFiber.Wait(2000);

                    Chase = Functions.CreatePursuit();

                    Functions.AddPedToPursuit(Chase, SharedVars.dlSuspect1);
                    Functions.SetPursuitIsActiveForPlayer(Chase, true);
                    Functions.AddCopToPursuit(Chase, SharedVars.dlBackup1);
                    // From here on, the arrival block is skipped and the pursuit checks at the end
                    // of Process apply.
                    IsInPursuit = true;

                }

                else if (scenario == 3)
                {
                    // Only the hint is shown here; the knock block needs the player on foot within
                    // 2 units.
                    Game.DisplayHelp("~y~Walk up to the Deputy's window and investigate.");

                    IsOnScene = true;
                    IsDeputySleeping = true;
                }

                else if (scenario == 4)
                {
                    Game.DisplayHelp("~y~Walk up to the Deputy and investigate.");

                    IsOnScene = true;

                    // The scenario-4 suspect is handed back to the game rather than deleted.
                    SharedVars.dlSuspect1.Dismiss();

                    // The deputy walks to the point beside the car; waiting up to 2000 ms holds
                    // Process until it arrives or the wait times out.
                    SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(localDepWalkPoint, SharedVars.dlBackup1.Heading, 1.47f).WaitForCompletion(2000);
                    CanApproachDep = true;
                }

                else if (scenario == 5) //Deputy taking fire at night
                {
                    Game.DisplayHelp("~y~The ~b~Deputy ~y~is taking fire from the ~r~suspect!");
                    Functions.PlayScannerAudio("UNITS_RESPOND_CODE_99_02 CRIME_SHOTS_FIRED_AT_AN_OFFICER_01"); // All units respond code 99 shots fired at an officer

                    SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
                    SharedVars.dlBlip_Sus1.IsFriendly = false;
                    SharedVars.dlBlip_Sus1.Color = Color.Red;

                    if (SharedVars.dlBlip_LEO1.Exists())
                    {
                        SharedVars.dlBlip_LEO1.Delete();
                    }

                    IsOnScene = true;

                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "COP", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("COP", "DCRIMINAL", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("DCRIMINAL", "PLAYER", Relationship.Hate);
                    Game.SetRelationshipBetweenRelationshipGroups("PLAYER", "DCRIMINAL", Relationship.Hate);

                    SharedVars.dlSuspect1.StaysInGroups = true;
                    SharedVars.dlBackup1.StaysInGroups = true;


                    SharedVars.dlSuspect1.Tasks.FightAgainstClosestHatedTarget(1000.0f);
                    SharedVars.dlBackup1.Tasks.FightAgainstClosestHatedTarget(1000.0f);
                    SharedVars.dlSuspect1.Tasks.FireWeaponAt(SharedVars.dlBackup1, 6000, FiringPattern.SingleShot);

                    GameFiber.Wait(2000);

                    // After 2 seconds of fire the deputy's health is set to 0, so unlike scenario
                    // 2 this pursuit gets no cop added.
                    SharedVars.dlBackup1.Health = 0;

                    dlSystem.SendDispatchMessage("~r~ CODE 99 DEPUTY DOWN! DEPUTY DOWN!");

                    Chase = Functions.CreatePursuit();

                    Functions.AddPedToPursuit(Chase, SharedVars.dlSuspect1);
                    Functions.SetPursuitIsActiveForPlayer(Chase, true);

                    IsInPursuit = true;

                }

            }

            // In scenario 4, once the player is on foot within 20 units, face-player is turned on;
            // checking GetShouldFacePlayer first keeps it from being set again every tick.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) < 20.0f && IsOnScene && CanApproachDep && Game.LocalPlayer.Character.IsOnFoot && SharedVars.dlBackup1.GetShouldFacePlayer() == false) // Turn face player true
            {
                SharedVars.dlBackup1.SetShouldFacePlayer(true);
            }

            // The talk zone is 8 units. The prompt shows once, and every tick afterwards checks
            // the talk keys.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) < 8.0f && IsOnScene && CanApproachDep && Game.LocalPlayer.Character.IsOnFoot) // Talk to innocent Deputy
            {

                if (!CanPlayerTalk)
                {
                    if (Game.IsControllerConnected)
                    {
                        SharedFuncs.DisplayKeyAlert((int)SharedEnums.KeyAlerts.TALK);
                    }
                    else
                    {
                        SharedFuncs.DisplayKeyAlert((int)SharedEnums.KeyAlerts.TALK);
                    }

                    // Pauses for one second, then turns the deputy toward a heading computed from
                    // its position to the player's.
                    GameFiber.Wait(1000);

                    //Deputy faces the player
                    float headingToPlayer = ExtensionMethods.CalculateHeadingTowardsPosition(SharedVars.dlBackup1.Position, Game.LocalPlayer.Character.Position);
                    SharedVars.dlBackup1.Tasks.AchieveHeading(headingToPlayer);

                    CanPlayerTalk = true;
                }

                // The outer test passes while the keyboard talk key or the controller modifier is
                // down; the inner test needs the talk key or controller button pressed right now.
                // Both must pass for the dialogue to start.
                if (Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod))
                {
                    if (Game.IsKeyDownRightNow(ConfigManager.TalkKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey))
                    {
                        Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_HI");
                        Game.DisplaySubtitle("~y~[YOU]: ~w~Everything alright here?");
                        Game.LocalPlayer.Character.Tasks.PlayAnimation(new AnimationDictionary("anim@heists@ornate_bank@chat_manager"), "nice_clothes", 8f, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
                        // Three 3000 ms waits pace the exchange, so about 9 seconds pass between
                        // the key press and End.
                        GameFiber.Wait(3000);
                        Game.LocalPlayer.Character.Tasks.ClearImmediately();
                        Game.DisplaySubtitle("~b~[DEPUTY]: ~w~Oh yeah. Just finished up here. Thanks for checking in.");
                        SharedVars.dlBackup1.PlayAmbientSpeech("GENERIC_THANKS");
                        SharedVars.dlBackup1.Tasks.PlayAnimation(new AnimationDictionary("anim@heists@ornate_bank@chat_manager"), "nice_clothes", 8f, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
                        GameFiber.Wait(3000);
                        SharedVars.dlBackup1.Tasks.ClearImmediately();
                        // The call ends 3 seconds after the deputy is told to enter the car,
                        // whether or not it has finished; End then dismisses the car.
                        SharedVars.dlBackup1.Tasks.EnterVehicle(localDepVeh, -1);
                        GameFiber.Wait(3000);
                        CanPlayerTalk = false;
                        CanApproachDep = false;
                        localDepVeh.IsSirenOn = false;
                        localDepVeh.IsSirenSilent = false;
                        PlayerEndingCall = true;
                        SharedFuncs.ResetAllCallRelatedGlobalVars();
                        End();
                    }
                }
            }

            // The knock zone is 2 units, which the player can reach only by standing next to the
            // seated deputy.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) < 2.0f && IsOnScene && IsDeputySleeping && Game.LocalPlayer.Character.IsOnFoot) // Knock on Window
            {
                if (!CanPlayerKnock)
                {
                    Game.DisplayHelp("~y~The Deputy appears to be asleep...");

                    // The hint stays up for 2 seconds before the player's remark and the prompt;
                    // CanPlayerKnock keeps all of this from repeating.
                    GameFiber.Wait(2000);
                    Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_INSULT_MED");
                    if (Game.IsControllerConnected)
                    {
                        SharedFuncs.DisplayKeyAlert((int)SharedEnums.KeyAlerts.TALK);
                    }
                    else
                    {
                        SharedFuncs.DisplayKeyAlert((int)SharedEnums.KeyAlerts.TALK);
                    }

                    CanPlayerKnock = true;
                }

                if (Game.IsKeyDown(ConfigManager.TalkKey) || Game.IsControllerButtonDown(ConfigManager.ControllerTalkKeyMod))
                {
                    if (Game.IsKeyDownRightNow(ConfigManager.TalkKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerTalkKey))
                    {

                        // The player turns toward the deputy for up to 1500 ms before the knock
                        // text appears.
                        float headingToDeputy = ExtensionMethods.CalculateHeadingTowardsPosition(Game.LocalPlayer.Character.Position, SharedVars.dlBackup1.Position);
                        Game.LocalPlayer.Character.Tasks.AchieveHeading(headingToDeputy).WaitForCompletion(1500);

                        GameFiber.Wait(1500);

                        Game.DisplaySubtitle("*KNOCK... KNOCK... KNOCK*");

                        GameFiber.Wait(1500);

                        Game.LocalPlayer.Character.Tasks.ClearImmediately();
                        // Resurrect restores the deputy whose health was set to 0 during setup,
                        // and it is then warped into the driver seat (-1) again.
                        SharedVars.dlBackup1.Resurrect();
                        SharedVars.dlBackup1.WarpIntoVehicle(localDepVeh, -1);

                        Game.DisplaySubtitle("~b~[DEPUTY]: ~w~Wha... what? Oh... I'm good. Just day dreaming...");
                        SharedVars.dlBackup1.PlayAmbientSpeech("GENERIC_SHOCKED_MED");
                        GameFiber.Wait(4500);
                        Game.LocalPlayer.Character.PlayAmbientSpeech("GENERIC_CURSE_MED");
                        // The native call gives the car a forward speed of 1.5, so it rolls off as
                        // the call ends.
                        NativeFunction.Natives.SET_VEHICLE_FORWARD_SPEED(localDepVeh, 1.5f);

                        CanPlayerKnock = false;
                        IsDeputySleeping = false;
                        PlayerEndingCall = true;
                        SharedFuncs.ResetAllCallRelatedGlobalVars();
                        End();
                    }
                }
            }

            if (Game.IsKeyDown(ConfigManager.EndCallKey) && IsOnScene && !IsInPursuit  || Game.IsControllerButtonDown(ConfigManager.ControllerEndCallKeyMod))
            {
                // A key pressed this frame plays the shared end-call animation and ends the call
                // as an intended end.
                if (Game.IsKeyDownRightNow(ConfigManager.EndCallKey) || Game.IsControllerButtonDownRightNow(ConfigManager.ControllerEndCallKey))
                {
                    SharedFuncs.EndCallAnim();
                    PlayerEndingCall = true;
                    SharedFuncs.ResetAllCallRelatedGlobalVars();
                    End();
                }
            }

            // Scenario 4 only: moving more than 70 units away while the approach is still enabled
            // ends the call without the talk.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) > 70.0f && IsOnScene && CanApproachDep) // Deputy drives away after talking
            {
                CanPlayerTalk = false;
                CanApproachDep = false;
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();

            }

            // Scenario 3 only: moving more than 50 units away after the knock prompt has appeared
            // ends the call without knocking.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlBackup1.Position) > 50.0f && IsOnScene && CanPlayerKnock) // Deputy drives away after knocking on window
            {
                CanPlayerKnock = false;
                IsDeputySleeping = false;
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
            }


            // Once LSPDFR reports the pursuit over, the suspect blip is removed and the call ends.
            if (IsInPursuit == true && !Functions.IsPursuitStillRunning(Chase))
            {
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
            }

            // If the suspect dies during the pursuit, the pursuit is force-ended first so it does
            // not keep running after End.
            if (IsInPursuit == true && !SharedVars.dlSuspect1.IsAlive)
            {
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }
                Functions.ForceEndPursuit(Chase);
                PlayerEndingCall = true;
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                End();
            }

        }

        /// <summary>
        /// Shared teardown. The 2500 ms wait runs first, so every caller blocks for that long
        /// before any cleanup.
        /// </summary>
        public override void End()
        {
            GameFiber.Wait(2500);

            // Only paths that set PlayerEndingCall skip this log; an End reached any other way is
            // recorded as a forced close.
            if (!PlayerEndingCall)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.ForceClosed);
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Call force closed without being commanded during Deputy Check", new StackFrame(0).GetFileLineNumber());
            }

            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;

            // Resets the shared globals again; callers in Process have usually done this already.
            SharedFuncs.ResetAllCallRelatedGlobalVars();

            // Only the car is handled here, and it is dismissed rather than deleted; the deputy
            // and the suspect are left untouched.
            if (localDepVeh.Exists())
            {
                localDepVeh.Dismiss();
            }

            IsInPursuit = false;
            IsOnScene = false;
            // Restoring -1 and clearing the flags returns the instance to its pre-selection state.
            scenario = -1;


            CalloutRunning = false;
            // Sends code 4, then lets the base class finish ending the callout.
            dlSystem.SendCode4();
            base.End();

        }

        private static void MakeArrest(Ped _Officer, Ped _Suspect, bool Successful)
        {
            NativeFunction.Natives.TASK_AIM_GUN_AT_COORD(_Officer, _Suspect.Position.X, _Suspect.Position.Y, _Suspect.Position.Z, -1, false, false);
            _Suspect.Tasks.PlayAnimation(new AnimationDictionary("random@getawaydriver"), "idle_2_hands_up", 1f, AnimationFlags.StayInEndFrame | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
            _Suspect.Tasks.AchieveHeading(_Officer.Heading).WaitForCompletion(1500);
            _Suspect.Tasks.PlayAnimation(new AnimationDictionary("random@arrests"), "kneeling_arrest_idle", 1f, AnimationFlags.Loop);
            GameFiber.Wait(1000);
            _Officer.Tasks.FollowNavigationMeshToPosition(_Suspect.RearPosition, _Suspect.Heading, 1.2f, 0.8f).WaitForCompletion(7000);
            if (Successful)
            {
                GameFiber.Wait(600);
                NativeFunction.Natives.SET_PED_DROPS_WEAPON(_Suspect);
                _Officer.Tasks.PlayAnimation("mp_arresting", "a_arrest_on_floor", 1f, AnimationFlags.None).WaitForCompletion(7000);
                _Suspect.Tasks.PlayAnimation(new AnimationDictionary("mp_arresting"), "idle", 8f, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
            }
            else
            {
                _Suspect.Tasks.ClearImmediately();
            }
        }

        /// <summary>
        /// Creates an LSSD car at localDepVehSpawn and an LSSD deputy at the current localDepSpawn;
        /// each scenario branch then moves both as needed.
        /// </summary>
        private void AssignSheriffModels()
        {
            localDepVeh = SharedFuncs.CreatePoliceCar(localDepVehSpawn, SharedFuncs.LEOTypes.LSSD);
            SharedVars.dlBackup1 = SharedFuncs.CreateBackupPed(localDepSpawn, 0.0f, SharedFuncs.LEOTypes.LSSD);
        }

        /// <summary>
        /// Runs the scripted scenario-1 arrest on the calling fiber. The deputy works on the car
        /// door while the suspect follows behind. The suspect is then put into the car, and the
        /// deputy walks to the car's left and gets in.
        /// </summary>
        private void AIOfficerMakesArrest()
        {

            NativeFunction.Natives.TASK_OPEN_VEHICLE_DOOR(SharedVars.dlBackup1, localDepVeh, 18000.0f, 1, 1.47f);
            // The suspect walks to a point 1 unit behind the deputy, facing the deputy's heading.
            SharedVars.dlSuspect1.Tasks.FollowNavigationMeshToPosition(SharedVars.dlBackup1.GetOffsetPosition(Vector3.RelativeBack * 1.0f), SharedVars.dlBackup1.Heading, 1.33f);

            // Polls once a second. It leaves when door index 2 opens (after one more second),
            // after 18 polls (about 18 seconds), or when the suspect is gone or dead; otherwise it
            // issues both tasks again.
            int counter = 0;
            while (CalloutRunning)
            {
                GameFiber.Sleep(1000);
                counter++;
                if (localDepVeh.Doors[2].IsOpen)
                {
                    GameFiber.Sleep(1000);
                    break;
                }
                if (counter >= 18 || !SharedVars.dlSuspect1.Exists() || SharedVars.dlSuspect1.IsDead)
                {
                    break;
                }
                // Both tasks are issued again on each poll that does not exit.
                NativeFunction.Natives.TASK_OPEN_VEHICLE_DOOR(SharedVars.dlBackup1, localDepVeh, 18000.0f, 1, 1.47f);
                SharedVars.dlSuspect1.Tasks.FollowNavigationMeshToPosition(SharedVars.dlBackup1.GetOffsetPosition(Vector3.RelativeBack * 1.0f), SharedVars.dlBackup1.Heading, 1.33f);
            }
            // Holds the suspect in place while the deputy steps 2.4 units back, waiting at most
            // 2000 ms.
            SharedVars.dlSuspect1.Tasks.StandStill(-1);
            SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(SharedVars.dlBackup1.GetOffsetPosition(Vector3.RelativeBack * 2.4f), SharedVars.dlBackup1.Heading, 1.47f).WaitForCompletion(2000);
            // Clearing both the main and the secondary tasks stops the looping cuffed animation
            // that Process started, so the suspect can enter the car.
            SharedVars.dlSuspect1.Tasks.ClearImmediately();
            SharedVars.dlSuspect1.Tasks.ClearSecondary();
            // The suspect enters the car with a 6000 ms task timeout; the fiber waits up to 9500
            // ms, then closes door index 2.
            SharedVars.dlSuspect1.Tasks.EnterVehicle(localDepVeh, 6000, 1).WaitForCompletion(9500);
            localDepVeh.Doors[2].Close(false);
            // Pause and StandStill with -1 keep the suspect idle once seated.
            SharedVars.dlSuspect1.Tasks.Pause(-1);
            SharedVars.dlSuspect1.Tasks.StandStill(-1);
            // The deputy walks to a point 1.3 units left of the car, waiting up to 3000 ms, then
            // enters the driver seat (-1); that last wait has no time limit.
            SharedVars.dlBackup1.Tasks.FollowNavigationMeshToPosition(localDepVeh.GetOffsetPosition(Vector3.RelativeLeft * 1.3f), localDepVeh.Heading, 1.4f).WaitForCompletion(3000);
            SharedVars.dlBackup1.Tasks.EnterVehicle(localDepVeh, 7000, -1).WaitForCompletion();

        }

    }
}
