/*
 * Runs a callout in which a damaged, dirty off-road vehicle with a suspect at the wheel spawns on
 * a street within the configured call distance of the player. Before the call is shown it searches
 * for a spawn point, creates the vehicle and driver and applies one of four damage patterns;
 * accepting it then adds a routed blip. Each Process tick checks the player's distance: within 125
 * units, with the vehicle on screen, it sets up either a traffic stop (four chances in five) or a
 * pursuit. The call ends when the stop finishes, when the player moves beyond 300 units before
 * starting the stop, or when the pursuit stops running. The suspect and its blip are held in
 * shared global variables, which End and the reset helper clear.
 */
namespace CountyCalls.Callouts
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using torsaNex;
    using torsaNex.SystemLibrary;

    using LSPD_First_Response.Mod.API;
    using LSPD_First_Response.Mod.Callouts;

    using Rage;
    using Rage.Native;

    [CalloutInfo("CC Illegal Offroading", CalloutProbability.Medium)]
    public class Offroading : Callout
    {
        private static List<Model> _CarsToSelectFromOffRoad = new List<Model>()
                                                                  {
                                                                      new Model("MESA3"),
                                                                      new Model("SANDKING"),
                                                                      new Model("BISON"),
                                                                      new Model("BISON2"),
                                                                      new Model("DLOADER"),
                                                                      new Model("RANCHERXL"),
                                                                      new Model("REBEL")
                                                                  };

        /// <summary>
        /// The suspect's vehicle; End dismisses it rather than deleting it, while a declined call
        /// deletes it.
        /// </summary>
        private Rage.Vehicle localVeh;

        private Vector3 localSpawn;

        /// <summary>
        /// Final spawn position taken from the vehicle spawn point; it is used for the vehicle, the
        /// suspect, the callout position and the scanner audio.
        /// </summary>
        private Vector3 localNextSpawn;

        private SpawnPoint localSpecificSpawn;

        private float localAngle;

        private LHandle Chase;

        /// <summary>
        /// Set only on the pursuit branch; together with IsOnScene it keeps the arrival branch in
        /// Process from running a second time.
        /// </summary>
        private bool IsInPursuit;

        private bool IsOnScene;

        private int scenario = -1;

        /// <summary>
        /// True from arrival until the player starts a pullover; while it is set, moving beyond 300
        /// units ends the call.
        /// </summary>
        private bool AttemptingPullover;

        /// <summary>
        /// Set once a pullover has begun, so the call can end when the pullover is over.
        /// </summary>
        private bool PulloverProcess;

        private ModelWithName SelectedModelInfo;

        private List<ModelWithName> ModelsWithDisplayNames = new List<ModelWithName>();

        public Offroading()
        {
        }

        /// <summary>
        /// The list is rebuilt on every call, so each entry draws its concrete model again; both
        /// Bison models share one display name, which is the name dispatch reads out.
        /// </summary>
        private void InitialiseModelsWithDisplayNames()
        {
            this.ModelsWithDisplayNames = new List<ModelWithName>
                                              {
                                                  new ModelWithName(new[] { new Model("MESA3") }, "lifted Mesa 4x4"),
                                                  new ModelWithName(new[] { new Model("SANDKING") }, "oversized Sandking"),
                                                  new ModelWithName(new[] { new Model("BISON"), new Model("BISON2") }, "Bison"),
                                                  new ModelWithName(new[] { new Model("DLOADER") }, "classic Dune Loader"),
                                                  new ModelWithName(new[] { new Model("RANCHERXL") }, "Rancher XL"),
                                                  new ModelWithName(new[] { new Model("REBEL") }, "Rebel 4x4"),
                                              };
        }



        public override bool OnBeforeCalloutDisplayed()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.IllegalOffRoad;
            dlSystem.PreppingCall = true;

            var i = 0;
            var foundSpawn = false;
            do
            {
                // Picks a random point between the minimum and maximum call distance around the
                // player, snaps it to a street and then to the nearest vehicle spawn point, whose
                // heading orients the vehicle.
                localSpawn = Rage.World.GetNextPositionOnStreet(Game.LocalPlayer.Character.Position.Around(ConfigManager.MinCallDistance, ConfigManager.MaxCallDistance));
                localSpawn.GetClosestVehicleSpawnPoint(out localSpecificSpawn);
                localAngle = localSpecificSpawn.Heading;
                localNextSpawn = localSpecificSpawn.Position;

                // Snapping can move the point outside the allowed band, so the spawn point itself
                // is checked again; both bounds are strict.
                if (Rage.Vector3.Distance(Game.LocalPlayer.Character.Position, localNextSpawn) > ConfigManager.MinCallDistance && Rage.Vector3.Distance(Game.LocalPlayer.Character.Position, localNextSpawn) < ConfigManager.MaxCallDistance)
                {
                    foundSpawn = true;
                    break;
                }

                // Yields between attempts so the game keeps running; the loop makes at most 11
                // attempts, for i from 0 through 10.
                GameFiber.Yield();
                i++;
            }
            while (i <= 10);

            // If no attempt fits, nothing has been spawned yet, so the call can be refused without
            // cleanup.
            if (!foundSpawn)
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Location);
                SharedFuncs.torsaNexLogWarn(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not find a valid spawn point for Illegal Offroading", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                return false;
            }

            var rand = new Random();

            InitialiseModelsWithDisplayNames();
            // The entry's model was already chosen in its constructor; for the Bison entry this is
            // BISON or BISON2.
            this.SelectedModelInfo = this.ModelsWithDisplayNames[rand.Next(this.ModelsWithDisplayNames.Count)];
            this.localVeh = new Rage.Vehicle(
                this.SelectedModelInfo.ChosenModel, 
                this.localNextSpawn, 
                this.localAngle);

            SharedVars.dlSuspect1 = SharedFuncs.CreateSuspectPed(localNextSpawn, 0);
            // Seat -1 is the driver's seat, so the suspect drives the vehicle.
            SharedVars.dlSuspect1.WarpIntoVehicle(localVeh, -1);

            // Refusing here returns without deleting whichever entity did get created.
            if (!SharedVars.dlSuspect1.Exists() || !localVeh.Exists())
            {
                dlSystem.SendErrorMsg((int)dlSystem.dlErrorTypes.Entities);
                SharedFuncs.torsaNexLogError(SharedFuncs.SoldeToPlugins.CountyCallouts, "Could not verify existence of a common entity", new System.Diagnostics.StackFrame(0).GetFileLineNumber());
                return false;
            }

            var randomNumber = 0;

            // The upper bound is exclusive, so the draw is 1 to 4 and sets the scenario to the
            // same number.
            randomNumber = rand.Next(1, 5); // 4 scenarios for damage
            if (randomNumber == 1)
            {
                this.scenario = 1;
            }

            else if (randomNumber == 2)
            {
                this.scenario = 2;
            }

            else if (randomNumber == 3)
            {
                this.scenario = 3;
            }

            else if (randomNumber == 4)
            {
                this.scenario = 4;
            }

            else
            {
                this.scenario = 0;
            }

            // Each Deform call applies damage at an offset from the vehicle; scenario 1, for
            // example, damages at +0.5 and -0.65 on the Y axis, while scenarios 3 and 4 use a
            // single mirrored X offset with different final arguments.
            if (this.scenario == 1)
            {
                localVeh.Deform(new Vector3(0f, 0.5f, 0f), 300f, 300f);
                localVeh.Deform(new Vector3(0f, -0.65f, 0f), 300f, 300f);
            }
            else if (this.scenario == 2)
            {
                localVeh.Deform(new Vector3(-0.3f, 0f, 0f), 300f, 300f);
                localVeh.Deform(new Vector3(0f, -0.65f, 0f), 300f, 300f);
            }
            else if (this.scenario == 3)
            {
                localVeh.Deform(new Vector3(-0.15f, 0.5f, 0f), 300f, 200f);
            }

            else if (this.scenario == 4)
            {
                localVeh.Deform(new Vector3(0.15f, 0.5f, 0f), 300f, 600f);
            }
            else
            {
                localVeh.Deform(new Vector3(0.15f, 0.5f, 0f), 300f, 100f);
            }

            localVeh.DirtLevel = 15f;

            // A 30-unit area blip marks the spawn before acceptance, and the minimum distance
            // check uses the suspect's position, which is the spawn point.
            ShowCalloutAreaBlipBeforeAccepting(localNextSpawn, 30f);
            AddMinimumDistanceCheck(15f, SharedVars.dlSuspect1.Position);
            CalloutMessage = "Reports of some illegal Off-Roading in the area.";
            CalloutAdvisory = "~y~**County Callouts 1.0.0";
            CalloutPosition = localNextSpawn;
            Functions.PlayScannerAudioUsingPosition(
                "DISPATCH_INTRO_02 CITIZENS_REPORT_04 CRIME_DISTURBING_THE_PEACE_02 DRIVING_A_01 VEHICLE_CATEGORY_OFF_ROAD_VEHICLE_01 IN_OR_ON_POSITION OUTRO_03",
                localNextSpawn);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.IllegalOffRoad;

            // A large, half-transparent yellow blip with a route marks the search area; Process
            // shrinks it and turns it red on arrival for a traffic stop.
            SharedVars.dlBlip_Sus1 = SharedVars.dlSuspect1.AttachBlip();
            SharedVars.dlBlip_Sus1.Scale = 6.5f;
            SharedVars.dlBlip_Sus1.Alpha = 0.5f;
            SharedVars.dlBlip_Sus1.Color = Color.Yellow;
            SharedVars.dlBlip_Sus1.EnableRoute(Color.Yellow);
            dlSystem.SendDispatchMessage("Respond Code 2 ~w~and look for reported vehicle.");
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Deletes the suspect, the vehicle and the blip that were created before display, so a
        /// declined call leaves nothing behind.
        /// </summary>
        public override void OnCalloutNotAccepted()
        {
            base.OnCalloutNotAccepted();
            if (SharedVars.dlSuspect1.Exists())
            {
                SharedVars.dlSuspect1.Delete();
            }

            if (this.localVeh.Exists())
            {
                this.localVeh.Delete();
            }

            if (SharedVars.dlBlip_Sus1.Exists())
            {
                SharedVars.dlBlip_Sus1.Delete();
            }
        }

        public override void Process()
        {
            base.Process();

            // Reached only after a pullover was detected and has since ended, which completes the
            // call.
            if (!Functions.IsPlayerPerformingPullover() && this.PulloverProcess && !this.AttemptingPullover)
            {
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                this.End();
            }

            // The first tick on which the player is in a pullover moves the call from attempting
            // to pullover in progress.
            if (Functions.IsPlayerPerformingPullover() && this.AttemptingPullover)
            {
                Game.DisplayNotification("Continue your traffic stop to complete the call.");
                this.AttemptingPullover = false;
                this.PulloverProcess = true;
            }

            // Check up onboard of the AI
            // Triggers pursuit
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlSuspect1.Position) < 125 && !this.IsOnScene
                && !this.IsInPursuit && this.localVeh.IsOnScreen)
            {
                // On arrival the suspect first cruises slowly; the traffic-stop branch then clears
                // this task.
                SharedVars.dlSuspect1.Tasks.CruiseWithVehicle(10f, (VehicleDrivingFlags)0x01000000);
                this.IsOnScene = true;

                // The draw is 1 to 5: values 1 through 4 lead to a traffic stop and 5 to a
                // pursuit.
                var rand = new Random().Next(1, 6);

                if (rand != 5)
                {
                    // The vehicle's primary colour name plus the display name of the selected
                    // entry form the description given by dispatch, for example a red Bison.
                    VehicleColor colorInfo = this.localVeh.GetColors();
                    dlSystem.SendDispatchMessage($"Calls report suspect is in a ~r~{colorInfo.PrimaryColorName} {this.SelectedModelInfo.Name}");

                    this.AttemptingPullover = true;
                    SharedVars.dlBlip_Sus1.Scale = 1f;
                    SharedVars.dlBlip_Sus1.Alpha = 1f;
                    SharedVars.dlBlip_Sus1.Color = Color.Red;
                    SharedVars.dlBlip_Sus1.DisableRoute();
                    SharedVars.dlSuspect1.Tasks.Clear();
                }

                else
                {
                    // The blip is deleted and the suspect is added to a new pursuit that is active
                    // for the player; the natives set the driver's ability and aggressiveness to
                    // 1.0.
                    this.IsInPursuit = true;
                    SharedVars.dlBlip_Sus1.Delete();
                    this.Chase = Functions.CreatePursuit();

                    // Optimize the driving characteristics

                    // Driver's ability
                    NativeFunction.CallByName<uint>("SET_DRIVER_ABILITY", SharedVars.dlSuspect1, 1.00f);

                    // Driving aggressiveness
                    NativeFunction.CallByName<uint>("SET_DRIVER_AGGRESSIVENESS", SharedVars.dlSuspect1, 1.00f);
                    Functions.AddPedToPursuit(this.Chase, SharedVars.dlSuspect1);
                    Functions.SetPursuitIsActiveForPlayer(this.Chase, true);
                    VehicleColor colorInfo = this.localVeh.GetColors();
                    dlSystem.SendDispatchMessage($"Calls report suspect is in a ~r~{colorInfo.PrimaryColorName} {this.SelectedModelInfo.Name}");
                    Game.DisplaySubtitle("The ~r~suspect ~w~is taking off! Pursuit engaged!");
                }
            }

            // Covers a player who drives off without starting a stop: past 300 units the call
            // closes as Code 4.
            if (Game.LocalPlayer.Character.DistanceTo(SharedVars.dlSuspect1.Position) > 300f && this.IsOnScene
                && this.AttemptingPullover)
            {
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }

                dlSystem.SendCode4();
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                this.End();
            }

            // Ends the call once the pursuit is no longer running.
            if (this.IsInPursuit && !Functions.IsPursuitStillRunning(this.Chase))
            {
                if (SharedVars.dlBlip_Sus1.Exists())
                {
                    SharedVars.dlBlip_Sus1.Delete();
                }

                dlSystem.SendCode4();
                SharedFuncs.ResetAllCallRelatedGlobalVars();
                this.End();
            }
        }

        /// <summary>
        /// Clears the running-callout markers, waits 2.5 seconds on the current fiber, resets the
        /// shared variables and dismisses the vehicle before the base End runs.
        /// </summary>
        public override void End()
        {
            SharedVars.CurrentdlCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.IsRunningCallout = false;
            GameFiber.Wait(2500);
            SharedFuncs.ResetAllCallRelatedGlobalVars();
            if (this.localVeh.Exists())
            {
                this.localVeh.Dismiss();
            }
            base.End();
        }

        /// <summary>
        /// Pairs one or more interchangeable vehicle models with the name dispatch reads out, and
        /// fixes one of those models at construction.
        /// </summary>
        private class ModelWithName
        {
            public Model ChosenModel;

            private Model[] models;

            public string Name;

            private Random rnd2 = new Random();

            public ModelWithName(Model[] models, string Name)
            {
                this.models = models;
                this.Name = Name;
                // Each instance has its own Random and draws an index from 0 to Length-1, so a
                // single-model array always yields that model.
                this.ChosenModel = models[this.rnd2.Next(models.Length)];
            }
        }
    }
}
