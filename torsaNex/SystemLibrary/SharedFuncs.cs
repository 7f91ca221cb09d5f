/*
 * Shared helpers for callout code on the LSPD First Response API. They spawn vehicles, police peds
 * and suspects with randomly chosen models and attitudes, tag peds with a PedExtensions type and
 * mental state, and clear that tagging again. Most random picks draw from SharedVars.rnd, while
 * models, keys and odds come from CustomizationManager and ConfigManager. The type tags written by
 * the Create and SetPedAs helpers are what the Is... predicates read back. CanPedBeDeleted builds
 * on those predicates so ClearAreaOfPeds leaves call participants alone.
 * ResetAllCallRelatedGlobalVars undoes the per-call state held in the SharedVars suspect, backup
 * and blip slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.Native;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace torsaNex.SystemLibrary
{
    public static class SharedFuncs
    {
        private const int RADIO_ANIMATION_DURATION_MS = 3500; // 3.5 seconds for end call radio animation

        /// <summary>
        /// Combined with the loop, upper-body and secondary-task flags in both animation helpers
        /// below, so every animation they start carries this extra flag bit.
        /// </summary>
        internal const AnimationFlags CancelableAnimationFlag = (AnimationFlags)128;

        /// <summary>
        /// Walks every loaded LSPDFR user plugin and matches its assembly name case-insensitively.
        /// With no minversion, the first name match returns true. With a minversion, a match only
        /// counts when its version is equal or higher. A lower-versioned match lets the loop keep
        /// looking, so a plugin at 1.2 against a minimum of 1.3 yields false unless another
        /// assembly of that name qualifies. A null Plugin throws at ToLower once any plugin is
        /// loaded.
        /// </summary>
        public static bool IsLSPDFRPluginRunning(string Plugin, Version minversion = null)
        {
            foreach (Assembly a in Functions.GetAllUserPlugins())
            {
                AssemblyName an = a.GetName();
                if (an.Name.ToLower() == Plugin.ToLower())
                {
                    if (minversion != null)
                    {
                        if (an.Version.CompareTo(minversion) >= 0) return true;
                    }
                    else
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks which label the three logging helpers put in brackets; any value outside these
        /// members is logged as Unknown.
        /// </summary>
        public enum SoldeToPlugins
        {
            CountyCallouts,
            HighwayCallouts,
        }

        /// <summary>
        /// Department key for CreatePoliceCar and GetPolicePedModel; each member selects its own
        /// set of models from CustomizationManager.
        /// </summary>
        public enum LEOTypes
        {
            LSPD,
            LSSD,
            SAHP,
            FIB,
        }


        /// <summary>
        /// Maps the plugin enum to a label and writes one error line to the game log as **
        /// [dLogging]::ERROR: [label] message [CODE n]. The errorline value is only printed, so a
        /// caller passing 12 sees [CODE 12].
        /// </summary>
        public static void torsaNexLogError(SoldeToPlugins plugin, string message, int errorline)
        {
            string mess = null;
            if (plugin == SoldeToPlugins.CountyCallouts)
                mess = "County Callouts";
            else if (plugin == SoldeToPlugins.HighwayCallouts)
                mess = "Highway Callouts";
            else mess = "Unknown";

            Game.LogTrivial($"** [dLogging]::ERROR: [{mess}] {message} [CODE {errorline}]");
        }

        /// <summary>
        /// Same label mapping and format as torsaNexLogError, but tagged WARN.
        /// </summary>
        public static void torsaNexLogWarn(SoldeToPlugins plugin, string message, int errorline)
        {
            string mess = null;
            if (plugin == SoldeToPlugins.CountyCallouts)
                mess = "County Callouts";
            else if (plugin == SoldeToPlugins.HighwayCallouts)
                mess = "Highway Callouts";
            else mess = "Unknown";

            Game.LogTrivial($"** [dLogging]::WARN: [{mess}] {message} [CODE {errorline}]");
        }

        /// <summary>
        /// Informational variant with the same label mapping, but with no severity tag and no code
        /// number.
        /// </summary>
        public static void torsaNexLog(SoldeToPlugins plugin, string message)
        {
            string mess = null;
            if (plugin == SoldeToPlugins.CountyCallouts)
                mess = "County Callouts";
            else if (plugin == SoldeToPlugins.HighwayCallouts)
                mess = "Highway Callouts";
            else mess = "Unknown";

            Game.LogTrivial($"** [dLogging]:: [{mess}] {message}");
        }



        public static void IsStopThePedRunning()
        {
        }

        /// <summary>
        /// Chooses a dictionary uniformly first, then a clip within it, so clips are not equally
        /// likely. Each of the three dictionaries gets one third, and each of the two brawler clips
        /// gets one sixth. The animation loops, runs as a secondary task and uses a blend speed of
        /// 3.0.
        /// </summary>
        public static void ApplyRandomDisputeAnimation(this Ped person)
        {
            //CreateAnimationList
            Dictionary<string, string[]> animations = new Dictionary<string, string[]>()
            {
                { "anim@amb@casino@brawl@fights@argue@", new string[] {
                    "arguement_loop_mp_m_brawler_01",
                    "arguement_loop_mp_m_brawler_02"
                }},

                { "oddjobs@towingangryidle_a", new string[] {
                    "idle_c"
                }},

                { "anim@heists@ornate_bank@chat_manager", new string[] {
                    "wear_weird",
                }}
            };

            // Keys are copied to an array because a dictionary cannot be indexed by position.
            string[] keys = animations.Keys.ToArray();
            string dictionary = keys[SharedVars.rnd.Next(keys.Length)];
            string[] clips = animations[dictionary];
            string clip = clips[SharedVars.rnd.Next(clips.Length)];

            person.Tasks.PlayAnimation(dictionary, clip, 3.0f, AnimationFlags.Loop | AnimationFlags.SecondaryTask | CancelableAnimationFlag);
        }

        public static void ApplyRandomChatAnimation(this Ped person)
        {
            // Next(1, 6) yields 1 to 5, and num - 1 maps that onto indexes 0 to 4 of the five
            // clips; for example, a roll of 3 plays fail.
            int num = SharedVars.rnd.Next(1, 6);
            string anim = "anim@heists@ornate_bank@chat_manager";
            string[] clips = new string[] { "average_car", "nice_clothes", "fail", "wear_weird", "poor_clothes" };
            string clip = clips[num - 1];

            // Unlike the dispute variant, no Loop flag is set and the animation is limited to the
            // upper body.
            person.Tasks.PlayAnimation(anim, clip, 3.0f, AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask | CancelableAnimationFlag);
        }

        /// <summary>
        /// Shows a help prompt naming the configured key for one of four actions keyed 1 to 4. With
        /// a controller connected, the prompt shows the modifier plus a second button; on keyboard
        /// it shows a single key. Only alert 2 uses the end-call key; 1, 3 and 4 all use the talk
        /// key. Any other number builds the prefix but displays nothing, because help is only shown
        /// when the lookup finds a message.
        /// </summary>
        public static void DisplayKeyAlert(int keyalert)
        {
            Dictionary<int, string> instructionMessages = new Dictionary<int, string>()
            {
                { 1, "to interact with this person." },
                { 2, "to end this callout at any time." },
                { 3, "to enter this residence." },
                { 4, "to exit this residence." }
            };

            String buttonMess;

            if (Game.IsControllerConnected)
            {
                if (keyalert == 2)
                {
                    buttonMess = $"~y~Press ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.ControllerTalkKeyMod)}~ ~+~ ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.ControllerEndCallKey)}~";
                }
                else
                {
                    buttonMess = $"~y~Press ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.ControllerTalkKeyMod)}~ ~+~ ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.ControllerTalkKey)}~";
                }
            }
            else
            {
                if (keyalert == 2)
                {
                    buttonMess = $"~y~Press ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.EndCallKey)}~";
                }
                else
                {
                    buttonMess = $"~y~Press ~{RAGENativeUI.InstructionalKeyExtensions.GetInstructionalId(ConfigManager.TalkKey)}~";
                }
            }

            string additionalInstruction;
            // Example: keyalert 3 on keyboard gives the Press prefix with the talk key id,
            // followed by the text for entering a residence.
            if (instructionMessages.TryGetValue(keyalert, out additionalInstruction))
            {
                buttonMess += $" {additionalInstruction}";
                Game.DisplayHelp(buttonMess);
            }
        }

        /// <summary>
        /// Deletes each ped strictly closer than Radius to Position, skipping anyone
        /// CanPedBeDeleted protects. A ped at exactly Radius is kept.
        /// </summary>
        public static void ClearAreaOfPeds(Vector3 Position, float Radius)
        {
            var peds = World.GetAllPeds();
            foreach (Ped p in peds)
            {
                if (Vector3.Distance(p.Position, Position) < Radius)
                {
                    if (CanPedBeDeleted(p))
                    {
                        p.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a vehicle whose model is picked uniformly from the SharedVars array for the
        /// requested class. NormFast and any unlisted CarTypes value both draw from
        /// GroundVehiclesToSelectFrom. The chosen array must hold at least one model: Next with a
        /// length of 0 returns 0, and indexing an empty array throws.
        /// </summary>
        public static Vehicle CreateVehicle(Vector3 position, float angle, SharedVars.CarTypes type)
        {
            Vehicle veh;
            if (type == SharedVars.CarTypes.Normal)
                veh = new Vehicle(SharedVars.NormalCarsToSelectFrom[SharedVars.rnd.Next(SharedVars.NormalCarsToSelectFrom.Length)], position, angle);
            else if (type == SharedVars.CarTypes.Fast)
                veh = new Vehicle(SharedVars.FastCarsToSelectFrom[SharedVars.rnd.Next(SharedVars.FastCarsToSelectFrom.Length)], position, angle);
            else if (type == SharedVars.CarTypes.Heavy)
                veh = new Vehicle(SharedVars.HeavyCarsToSelectFrom[SharedVars.rnd.Next(SharedVars.HeavyCarsToSelectFrom.Length)], position, angle);
            else if (type == SharedVars.CarTypes.NormFast)
                veh = new Vehicle(SharedVars.GroundVehiclesToSelectFrom[SharedVars.rnd.Next(SharedVars.GroundVehiclesToSelectFrom.Length)], position, angle);
            else
                veh = new Vehicle(SharedVars.GroundVehiclesToSelectFrom[SharedVars.rnd.Next(SharedVars.GroundVehiclesToSelectFrom.Length)], position, angle);

            return veh;
        }
        
        /// <summary>
        /// Spawns one of three department vehicle models chosen at random. It returns null when the
        /// chosen model is not in the CD image or is not valid, so callers must check the result.
        /// The vehicle spawns with heading 0, as no angle is taken.
        /// </summary>
        public static Vehicle CreatePoliceCar(Vector3 position, LEOTypes department)
        {
            // Next(1, 4) yields 1, 2 or 3, and the range tests in each case map 1 to model 1, 2 to
            // model 2 and 3 to model 3.
            int num = SharedVars.rnd.Next(1, 4);

            Rage.Model modelToUse;
            switch (department)
            {
                case LEOTypes.LSPD:
                    if (num > 0 && num < 2) { modelToUse = CustomizationManager.LSPDVehModel1; }
                    else if (num > 1 && num < 3) { modelToUse = CustomizationManager.LSPDVehModel2; }
                    else modelToUse = CustomizationManager.LSPDVehModel3;
                    break;
                case LEOTypes.LSSD:
                    if (num > 0 && num < 2) { modelToUse = CustomizationManager.LSSDVehModel1; }
                    else if (num > 1 && num < 3) { modelToUse = CustomizationManager.LSSDVehModel2; }
                    else modelToUse = CustomizationManager.LSSDVehModel3;
                    break;
                case LEOTypes.SAHP:
                    if (num > 0 && num < 2) { modelToUse = CustomizationManager.SAHPVehModel1; }
                    else if (num > 1 && num < 3) { modelToUse = CustomizationManager.SAHPVehModel2; }
                    else modelToUse = CustomizationManager.SAHPVehModel3;
                    break;
                case LEOTypes.FIB:
                    if (num > 0 && num < 2) { modelToUse = CustomizationManager.FIBVehModel1; }
                    else if (num > 1 && num < 3) { modelToUse = CustomizationManager.FIBVehModel2; }
                    else modelToUse = CustomizationManager.FIBVehModel3;
                    break;
                // Unlisted department values fall back to the LSPD models.
                default:
                    if (num > 0 && num < 2) { modelToUse = CustomizationManager.LSPDVehModel1; }
                    else if (num > 1 && num < 3) { modelToUse = CustomizationManager.LSPDVehModel2; }
                    else modelToUse = CustomizationManager.LSPDVehModel3;
                    break;
            }

            if (modelToUse.IsInCdImage && modelToUse.IsValid)
            {
                return new Rage.Vehicle(modelToUse, position, 0);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Returns one of two ped models for the department, picked with equal odds. It returns
        /// null for an unlisted department or when the chosen model is not in the CD image.
        /// </summary>
        public static Rage.Model GetPolicePedModel(LEOTypes department)
        {
            // Next(1, 3) gives 1 or 2, so the ternaries below choose model 1 on 1 and model 2
            // otherwise.
            int modelNumber = SharedVars.rnd.Next(1, 3);

            Rage.Model modelToUse;

            switch (department)
            {
                case LEOTypes.LSPD:
                    modelToUse = modelNumber == 1 ? CustomizationManager.LSPDPedModel1 : CustomizationManager.LSPDPedModel2;
                    break;
                case LEOTypes.LSSD:
                    modelToUse = modelNumber == 1 ? CustomizationManager.LSSDPedModel1 : CustomizationManager.LSSDPedModel2;
                    break;
                case LEOTypes.SAHP:
                    modelToUse = modelNumber == 1 ? CustomizationManager.SAHPPedModel1 : CustomizationManager.SAHPPedModel2;
                    break;
                case LEOTypes.FIB:
                    modelToUse = modelNumber == 1 ? CustomizationManager.FIBPedModel1 : CustomizationManager.FIBPedModel2;
                    break;

                default:
                    return null;
            }

            if (!modelToUse.IsInCdImage)
            {
                return null;
            }

            return modelToUse;
        }

        /// <summary>
        /// Spawns a ped from GetPolicePedModel and marks it as a mission ped tagged CalloutBackup.
        /// It then puts the ped in the COP relationship group and registers it with LSPDFR as a
        /// cop. Heading is set once more in the object initializer after construction.
        /// </summary>
        public static Ped CreateBackupPed(Vector3 position, float angle, LEOTypes department)
        {
            Ped random = new Ped(GetPolicePedModel(department), position, angle) { Heading = angle };
            random.MakeMissionPed();
            random.SetPedTypeByType(PedExtensions.PedType.CalloutBackup);
            random.RelationshipGroup = "COP";
            Functions.SetPedAsCop(random);

            return random;
        }

        /// <summary>
        /// Same steps as CreateBackupPed, except the ped is tagged Police, which IsPedLEO checks
        /// instead of IsPedCalloutBackup.
        /// </summary>
        public static Ped CreateLEOPed(Vector3 position, float angle, LEOTypes department)
        {
            Ped random = new Ped(GetPolicePedModel(department), position, angle) { Heading = angle };
            random.MakeMissionPed();
            random.SetPedTypeByType(PedExtensions.PedType.Police);
            random.RelationshipGroup = "COP";
            Functions.SetPedAsCop(random);

            return random;
        }

        /// <summary>
        /// Spawns a random ped through the CREATE_RANDOM_PED native and tags it CalloutSuspect. Its
        /// attitude is rolled with fixed odds: 40 percent HONEST, 40 percent SUSPICIOUS and 20
        /// percent STATEMENT.
        /// </summary>
        public static Ped CreateSuspectPed(Vector3 position, float angle) //Will create a random ped actor at the passed position
        {
            Ped random = NativeFunction.Natives.CREATE_RANDOM_PED<Ped>(position);
            random.Heading = angle;
            random.MakeMissionPed();
            random.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);

            // Uses its own Random instance rather than SharedVars.rnd.
            System.Random rnd = new System.Random();
            // Next(1, 101) gives 1 to 100; for example, 80 still lands in SUSPICIOUS and 81 falls
            // to STATEMENT.
            int number = rnd.Next(1, 101);

            if (number <= 40)
            {
                random.SetAttitude((int)SharedEnums.Attitude.HONEST);

            } else if (number <= 80)
            {
                random.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
            }
            else
            {
                random.SetAttitude((int)SharedEnums.Attitude.STATEMENT);
            }

            return random;
        }






        /// <summary>
        /// Same spawn and tagging as the two-argument overload, but the attitude odds depend on
        /// dangerlevel. At 8 and above they are 70 HONEST, 20 SUSPICIOUS and 10 STATEMENT. From 4
        /// to 7 they are 40, 40 and 20, matching the other overload. Below 4, including zero and
        /// negatives, they are 20, 40 and 40. Example: dangerlevel 5 with a roll of 85 fails both
        /// the 40 and 80 tests and gives STATEMENT.
        /// </summary>
        public static Ped CreateSuspectPed(Vector3 position, float angle, int dangerlevel) //Will create a random ped actor at the passed position
        {
            Ped random = NativeFunction.Natives.CREATE_RANDOM_PED<Ped>(position);
            random.Heading = angle;
            random.MakeMissionPed();
            random.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);

            System.Random rnd = new System.Random();
            int number = rnd.Next(1, 101);

            //GENERATES A SUSPECT
            if (dangerlevel >= 8)
            {
                if (number <= 70)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.HONEST);

                }
                else if (number <= 90)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
                }
                else
                {
                    random.SetAttitude((int)SharedEnums.Attitude.STATEMENT);     
                }
            }
            else if (dangerlevel >= 4)
            {
                if (number <= 40)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.HONEST);

                }
                else if (number <= 80)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
                }
                else
                {
                    random.SetAttitude((int)SharedEnums.Attitude.STATEMENT);
                }
            }
            else 
            {
                if (number <= 20)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.HONEST);

                }
                else if (number <= 60)
                {
                    random.SetAttitude((int)SharedEnums.Attitude.SUSPICIOUS);
                }
                else
                {
                    random.SetAttitude((int)SharedEnums.Attitude.STATEMENT);
                }
            }
            
            return random;
        }

        /// <summary>
        /// Undoes per-call state in the shared SharedVars slots. The six suspect peds return to
        /// Civilian with attitude 0, sober and not facing or interacting, lose their attached blip
        /// and are dismissed. The six backup peds only have their attitude, mental state and facing
        /// or interacting flags cleared. The twelve slot blips are deleted. Finally, any suspect
        /// still stopped by the player is released from that state. The ped and blip blocks check
        /// Exists first, so empty slots are skipped.
        /// </summary>
        public static void ResetAllCallRelatedGlobalVars()
        {
            // Holds each suspect's attached blip in turn.
            Blip bl;
            if (SharedVars.dlSuspect1.Exists())
            {
                SharedVars.dlSuspect1.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect1.SetAttitude(0);
                SharedVars.dlSuspect1.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect1.SetShouldFacePlayer(false);
                SharedVars.dlSuspect1.SetIsInteracting(false);

                bl = SharedVars.dlSuspect1.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }

                SharedVars.dlSuspect1.Dismiss();
            }

            if (SharedVars.dlSuspect2.Exists())
            {
                SharedVars.dlSuspect2.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect2.SetAttitude(0);
                SharedVars.dlSuspect2.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect2.SetShouldFacePlayer(false);
                SharedVars.dlSuspect2.SetIsInteracting(false);

                bl = SharedVars.dlSuspect2.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }

                SharedVars.dlSuspect2.Dismiss();
            }

            if (SharedVars.dlSuspect3.Exists())
            {
                SharedVars.dlSuspect3.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect3.SetAttitude(0);
                SharedVars.dlSuspect3.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect3.SetShouldFacePlayer(false);
                SharedVars.dlSuspect3.SetIsInteracting(false);

                bl = SharedVars.dlSuspect3.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }

                SharedVars.dlSuspect3.Dismiss();
            }

            if (SharedVars.dlSuspect4.Exists())
            {
                SharedVars.dlSuspect4.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect4.SetAttitude(0);
                SharedVars.dlSuspect4.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect4.SetShouldFacePlayer(false);
                SharedVars.dlSuspect4.SetIsInteracting(false);

                bl = SharedVars.dlSuspect4.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }
                
                SharedVars.dlSuspect4.Dismiss();
            }

            if (SharedVars.dlSuspect5.Exists())
            {
                SharedVars.dlSuspect5.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect5.SetAttitude(0);
                SharedVars.dlSuspect5.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect5.SetShouldFacePlayer(false);
                SharedVars.dlSuspect5.SetIsInteracting(false);

                bl = SharedVars.dlSuspect5.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }

                SharedVars.dlSuspect5.Dismiss();
            }

            if (SharedVars.dlSuspect6.Exists())
            {
                SharedVars.dlSuspect6.SetPedTypeByType(PedExtensions.PedType.Civilian);
                SharedVars.dlSuspect6.SetAttitude(0);
                SharedVars.dlSuspect6.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlSuspect6.SetShouldFacePlayer(false);
                SharedVars.dlSuspect6.SetIsInteracting(false);

                bl = SharedVars.dlSuspect6.GetAttachedBlip();
                if (bl.Exists())
                {
                    bl.Delete();
                }

                SharedVars.dlSuspect6.Dismiss();
            } //--Reset all possible suspect Peds


            // Backup peds keep their type tag and are not dismissed here, unlike the suspects
            // above.
            if (SharedVars.dlBackup1.Exists())
            {
                SharedVars.dlBackup1.SetAttitude(0);
                SharedVars.dlBackup1.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup1.SetShouldFacePlayer(false);
                SharedVars.dlBackup1.SetIsInteracting(false);
            }

            if (SharedVars.dlBackup2.Exists())
            {
                SharedVars.dlBackup2.SetAttitude(0);
                SharedVars.dlBackup2.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup2.SetShouldFacePlayer(false);
                SharedVars.dlBackup2.SetIsInteracting(false);
            }

            if (SharedVars.dlBackup3.Exists())
            {
                SharedVars.dlBackup3.SetAttitude(0);
                SharedVars.dlBackup3.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup3.SetShouldFacePlayer(false);
                SharedVars.dlBackup3.SetIsInteracting(false);
            }

            if (SharedVars.dlBackup4.Exists())
            {
                SharedVars.dlBackup4.SetAttitude(0);
                SharedVars.dlBackup4.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup4.SetShouldFacePlayer(false);
                SharedVars.dlBackup4.SetIsInteracting(false);
            }

            if (SharedVars.dlBackup5.Exists())
            {
                SharedVars.dlBackup5.SetAttitude(0);
                SharedVars.dlBackup5.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup5.SetShouldFacePlayer(false);
                SharedVars.dlBackup5.SetIsInteracting(false);
            }

            if (SharedVars.dlBackup6.Exists())
            {
                SharedVars.dlBackup6.SetAttitude(0);
                SharedVars.dlBackup6.SetMentalState(PedExtensions.Mental.Sober);
                SharedVars.dlBackup6.SetShouldFacePlayer(false);
                SharedVars.dlBackup6.SetIsInteracting(false);
            } //--Reset all possible LEO peds


            // These slot blips are deleted on their own, apart from the attached blips removed
            // with each suspect.
            if (SharedVars.dlBlip_Sus1.Exists())
            {
                SharedVars.dlBlip_Sus1.Delete();
            }

            if (SharedVars.dlBlip_Sus2.Exists())
            {
                SharedVars.dlBlip_Sus2.Delete();
            }

            if (SharedVars.dlBlip_Sus3.Exists())
            {
                SharedVars.dlBlip_Sus3.Delete();
            }

            if (SharedVars.dlBlip_Sus4.Exists())
            {
                SharedVars.dlBlip_Sus4.Delete();
            }

            if (SharedVars.dlBlip_Sus5.Exists())
            {
                SharedVars.dlBlip_Sus5.Delete();
            }

            if (SharedVars.dlBlip_Sus6.Exists())
            {
                SharedVars.dlBlip_Sus6.Delete();
            } //--Reset all possible suspect blips


            if (SharedVars.dlBlip_LEO1.Exists())
            {
                SharedVars.dlBlip_LEO1.Delete();
            }

            if (SharedVars.dlBlip_LEO2.Exists())
            {
                SharedVars.dlBlip_LEO2.Delete();
            }

            if (SharedVars.dlBlip_LEO3.Exists())
            {
                SharedVars.dlBlip_LEO3.Delete();
            }

            if (SharedVars.dlBlip_LEO4.Exists())
            {
                SharedVars.dlBlip_LEO4.Delete();
            }

            if (SharedVars.dlBlip_LEO5.Exists())
            {
                SharedVars.dlBlip_LEO5.Delete();
            }

            if (SharedVars.dlBlip_LEO6.Exists())
            {
                SharedVars.dlBlip_LEO6.Delete();
            } //--Reset all possible LEO blips

            // Runs after the suspects were dismissed above, clearing the LSPDFR stopped flag for
            // any suspect the player still has stopped.
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect1)) { Functions.SetPedAsStopped(SharedVars.dlSuspect1, false); }
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect2)) { Functions.SetPedAsStopped(SharedVars.dlSuspect2, false); }
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect3)) { Functions.SetPedAsStopped(SharedVars.dlSuspect3, false); }
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect4)) { Functions.SetPedAsStopped(SharedVars.dlSuspect4, false); }
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect5)) { Functions.SetPedAsStopped(SharedVars.dlSuspect5, false); }
            if (Functions.IsPedStoppedByPlayer(SharedVars.dlSuspect6)) { Functions.SetPedAsStopped(SharedVars.dlSuspect6, false); }

        }

        /// <summary>
        /// Strips call tagging from a ped but leaves it in the world. It sets the Civilian type,
        /// attitude 0 and sober state, clears facing the player and visible injury, and deletes any
        /// attached blip. Unlike ReleasePed, it does not dismiss the ped.
        /// </summary>
        public static void ResetPed(Ped person)
        {
            if (!person.Exists()) { return; }


            person.SetPedTypeByType(PedExtensions.PedType.Civilian);
            person.SetAttitude(0);
            person.SetMentalState(PedExtensions.Mental.Sober);
            person.SetShouldFacePlayer(false);
            person.SetIsVisiblyInjured(false);

            // The blip is tested through its implicit bool conversion before a second
            // GetAttachedBlip call deletes it.
            if (person.GetAttachedBlip())
            {
                person.GetAttachedBlip().Delete();
            }
        }

        /// <summary>
        /// Like ResetPed, but it also dismisses the ped and leaves the facing and injury flags as
        /// they were.
        /// </summary>
        public static void ReleasePed(Ped person)
        {
            if (!person.Exists()) { return; }

            person.SetPedTypeByType(PedExtensions.PedType.Civilian);
            person.SetAttitude(0);
            person.SetMentalState(PedExtensions.Mental.Sober);

            if (person.GetAttachedBlip())
            {
                person.GetAttachedBlip().Delete();
            }

            person.Dismiss();
        }

        /// <summary>
        /// The four mental-state predicates read the state through GetMentalState's out parameter
        /// and compare it to one value; only this one is an extension method.
        /// </summary>
        public static bool IsPedDrunk(this Ped ped)
        {
            PedExtensions.Mental ps;
            ped.GetMentalState(out ps);

            if (ps == PedExtensions.Mental.Drunk) { return true; }
            return false;
        }
        public static bool IsPedHigh(Ped ped)
        {
            PedExtensions.Mental ps;
            ped.GetMentalState(out ps);

            if (ps == PedExtensions.Mental.High) { return true; }
            return false;
        }
        public static bool IsPedTweaking(Ped ped)
        {
            PedExtensions.Mental ps;
            ped.GetMentalState(out ps);

            if (ps == PedExtensions.Mental.Tweaked) { return true; }
            return false;
        }

        public static bool IsPedSober(Ped ped)
        {
            PedExtensions.Mental ps;
            ped.GetMentalState(out ps);

            if (ps == PedExtensions.Mental.Sober) { return true; }
            return false;
        }

        /// <summary>
        /// Each type predicate compares GetPedType with one PedType value. IsPedCallSuspect,
        /// IsPedCallWitness and IsPedCalloutBackup are extension methods; the others are called
        /// plainly.
        /// </summary>
        public static bool IsPedCallSuspect(this Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.CalloutSuspect) { return true; }
            return false;
        }

        public static bool IsPedCallWitness(this Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.CalloutWitness) { return true; }
            return false;
        }


        public static bool IsPedLEO(Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.Police) { return true; }
            return false;
        }

        public static bool IsPedCalloutBackup(this Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.CalloutBackup) { return true; }
            return false;
        }

        public static bool IsPedGangMember(Ped ped)
        {

            if (ped.GetPedType() == PedExtensions.PedType.Gang) { return true; }
            return false;
        }
        public static bool IsPedACriminal(Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.Criminal) { return true; }
            return false;
        }
        public static bool IsPedACivilian(Ped ped)
        {
            if (ped.GetPedType() == PedExtensions.PedType.Civilian) { return true; }
            return false;
        }




        /// <summary>
        /// Returns false for suspects, witnesses, police, callout backup and the player.
        /// ClearAreaOfPeds therefore only removes peds tagged as civilians, gang members, criminals
        /// or any other type.
        /// </summary>
        private static bool CanPedBeDeleted(Ped ped)
        {
            if (IsPedCallSuspect(ped) || IsPedCallWitness(ped) || IsPedLEO(ped) || IsPedCalloutBackup(ped) || ped.IsPlayer)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Replays the player's current radio action for RADIO_ANIMATION_DURATION_MS and plays the
        /// OUTRO_02 scanner line.
        /// </summary>
        public static void EndCallAnim()
        {
            EPoliceRadioAction action = Functions.GetPlayerRadioAction();
            Functions.PlayPlayerRadioAction(action, RADIO_ANIMATION_DURATION_MS);
            Functions.PlayScannerAudio("OUTRO_02");
        }

        public enum ScenarioType
        {
            Common,
            Rare
        }

        /// <summary>
        /// Weighted pick between the two outcomes. With CommonOutcomeOdds 80 and RareOutcomeOdds
        /// 20, the roll covers 1 to 100 and 1 to 80 gives Common, so Common comes up 80 percent of
        /// the time. If both odds are 0, the roll is always 1, which exceeds 0, so Rare is
        /// returned. A negative total puts the upper bound below 1 and Next throws.
        /// </summary>
        public static ScenarioType GetScenarioType()
        {
            int totalWeight = ConfigManager.CommonOutcomeOdds + ConfigManager.RareOutcomeOdds;
            int randomValue = SharedVars.rnd.Next(1, totalWeight + 1);
            return (randomValue <= ConfigManager.CommonOutcomeOdds) ? ScenarioType.Common : ScenarioType.Rare;
        }

        /// <summary>
        /// Turns the ped towards the player unless it already faces them. The native check allows
        /// 25 degrees, and a second test skips turning when the raw heading difference is under 30
        /// degrees; for example, target 90 and heading 70 give 20 and no turn. Otherwise it issues
        /// AchieveHeading and waits up to 2000 ms for the turn to complete.
        /// </summary>
        public static void FacePlayer(this Ped character)
        {
            if (character.Exists())
            {
                float charangle = ExtensionMethods.CalculateHeadingTowardsPosition(character.Position, Game.LocalPlayer.Character.Position);


                if (NativeFunction.Natives.IS_PED_FACING_PED<bool>(character, Game.LocalPlayer.Character, 25f)) { return; }
                else
                {
                    float charfacing = character.Heading;

                    float difference = Math.Abs(charangle - charfacing);
                    if (difference < 30f) { return; }


                    character.Tasks.AchieveHeading(charangle).WaitForCompletion(2000);
                }

            }
            else
            {

                return;
            }
        }

        /// <summary>
        /// Makes an existing ped police for both this library and LSPDFR. It sets the COP group and
        /// Police tag, registers the ped as an LSPDFR cop, makes it persistent, blocks permanent
        /// events and makes it a mission ped. A ped that does not exist is left alone.
        /// </summary>
        public static void SetPedAsLEO(Ped character)
        {
            if (character.Exists())
            {
                character.RelationshipGroup = "COP";
                character.SetPedTypeByType(PedExtensions.PedType.Police);
                Functions.SetPedAsCop(character);
                character.IsPersistent = true;
                character.BlockPermanentEvents = true;
                character.MakeMissionPed();
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Tags the ped CalloutSuspect, keeps it persistent and blocks permanent events. Unlike
        /// CreateSuspectPed, it does not set an attitude or make the ped a mission ped.
        /// </summary>
        public static void SetPedAsSuspect(Ped character)
        {
            if (character.Exists())
            {
                character.SetPedTypeByType(PedExtensions.PedType.CalloutSuspect);
                character.IsPersistent = true;
                character.BlockPermanentEvents = true;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Witness counterpart of SetPedAsSuspect; the CalloutWitness tag is what IsPedCallWitness
        /// and CanPedBeDeleted look for.
        /// </summary>
        public static void SetPedAsWitness(Ped character)
        {
            if (character.Exists())
            {
                character.SetPedTypeByType(PedExtensions.PedType.CalloutWitness);
                character.IsPersistent = true;
                character.BlockPermanentEvents = true;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Reverses the SetPedAs helpers: the ped is tagged Civilian, is no longer persistent and
        /// reacts to permanent events again. Attitude, mental state and blips are not touched here;
        /// ResetPed and ReleasePed handle those.
        /// </summary>
        public static void ClearPed(Ped character)
        {
            if (character.Exists())
            {
                character.SetPedTypeByType(PedExtensions.PedType.Civilian);
                character.IsPersistent = false;
                character.BlockPermanentEvents = false;
            }
            else
            {
                return;
            }
        }


    }



    public class SharedPlugins
    {
    }

}
