using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using torsaNex;
using torsaNex.SystemLibrary;
using Xunit;

namespace CountyCalls.Tests
{
    // The systems of torsaNex as the player meets them during County Callouts' calls.
    public class SystemTests : GameTest
    {
        /// <summary>
        /// Each test gets the shared GameFixture, so any setting a test changes must be put back in
        /// finally.
        /// </summary>
        public SystemTests(GameFixture fixture) : base(fixture) { }

        // The talk key stops the callout's suspect and opens the menu, also with the dead animal nearer the player;
        // each question shows the question and the answer for the suspect's attitude in this callout; visual inspection
        // shows the injury.
        [Fact]
        public void TalkKeyOpensTheMenuWhoseQuestionsGetAnswersAndInspectionShowsTheInjury()
        {
            Accept("AnimalHit");
            GoToCallout();
            Ped driver = SharedVars.dlSuspect1;
            GoTo(driver, 2f);
            // Single requires exactly one dead ped in the world. It is placed opposite the driver
            // at 0.6 times the driver's distance, so it stands nearer the player (1.2 m against 2
            // m) and must not take the prompt.
            World.GetAllPeds().Single(p => !p.IsAlive).Position = Player.Position + (Player.Position - driver.Position) * 0.6f;
            // One frame is needed before the prompt shows.
            Game.RunFrame();
            Assert.True(Shown("help", "Press ~t_NumPad1~ to interact with this person."));

            Press(ConfigManager.TalkKey);
            Assert.True(Functions.IsPedStoppedByPlayer(driver));
            // StartsWith checks the item order: three questions, then Visual Inspection. The
            // selected item follows and varies.
            Assert.StartsWith("[menu] Callout Menu: ~y~[Question] What's going on? | ~y~[Question] Why are you here? | "
                + "~y~[Question] Do you need help? | ~b~Visual Inspection (selected: ", Lines("menu").Single());

            var (you, person) = Ask("~y~[Question] What's going on?");
            Assert.Contains(you, List("Questions", 0));
            // The going-on answers are picked by attitude minus one.
            Assert.Contains(person, List("AnswersGoingOn_AnimalHit", driver.GetAttitude() - 1));
            (you, person) = Ask("~y~[Question] Why are you here?");
            Assert.Contains(you, List("Questions", 1));
            // In AnimalHit, the why-here and need-help answers come from list 3 whatever the
            // attitude.
            Assert.Contains(person, List("AnswersWhyHere", 3));
            (you, person) = Ask("~y~[Question] Do you need help?");
            Assert.Contains(you, List("Questions", 2));
            Assert.Contains(person, List("AnswersNeedHelp", 3));

            // Only lines printed after this count are checked, so earlier help text cannot match.
            int seen = Game.Lines.Count;
            Ask("~b~Visual Inspection");
            var help = Game.Lines.Skip(seen).Where(l => l.StartsWith("[help] ")).ToList();
            Assert.Contains("[help] ~y~Giving quick visual inspection...", help);
            // Exactly one inspection line must appear, and it must be one of list 3's injuries
            // with the shown prefix.
            Assert.Contains(help.Single(l => l.Contains("[Visual Inspection]")), List("VisualInjury", 3).Select(i => "[help] ~y~[Visual Inspection]: ~r~" + i));
        }

        // With spawn logging on, the spawn key adds the player's spot to Spawns.txt in the game's folder, in the spawn
        // files' number format whatever the culture, and the main loop goes on.
        [Fact]
        public void SpawnKeyAddsThePlayersSpotToSpawnsTxt()
        {
            // Starting without the folder means the file holds only what the two presses write.
            if (Directory.Exists("Plugins/LSPDFR/CalloutTools")) Directory.Delete("Plugins/LSPDFR/CalloutTools", true);
            // The process-wide default culture is restored in finally so later tests keep their
            // formatting.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            try
            {
                SharedVars.AddSpawnsEnabled = true;
                // German formats 1853.3 as 1853,3. The file must still use a dot and one decimal
                // place.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                Player.Heading = 90f;
                Press(Keys.NumPad7);
                // A second press shows the key is still handled after the first write, and that it
                // appends rather than overwrites.
                Press(Keys.NumPad7);
            }
            finally
            {
                SharedVars.AddSpawnsEnabled = false;
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
            Assert.True(Shown("help", "Successfully added new Spawnpoint to Spawns.txt!"));
            Assert.Equal(new[] { "1853.3, 3686.6, 34.3, 90", "1853.3, 3686.6, 34.3, 90" }, File.ReadAllLines("Plugins/LSPDFR/CalloutTools/Spawns.txt"));
        }

        // The shout key does nothing to a callout ped 40 m away; at 15 m it stops it, also past a dead ped
        // nearer the player, or a hostile one may instead flee into a pursuit (Unstable) or fight the player.
        [Fact]
        public void ShoutKeyStopsCalloutPedsWithinThirtyMetres()
        {
            Accept("Unstable");
            Ped suspect = SharedVars.dlSuspect1;
            // At 40 m the shout must not be said and must not stop the ped.
            GoTo(suspect, 40f);
            Press(ConfigManager.ShoutKey);
            Assert.False(Shown("subtitle", "[YOU]"));
            Assert.False(Functions.IsPedStoppedByPlayer(suspect));

            GoTo(suspect, 15f);
            // The dead ped is 1 m above the player, nearer than the suspect, and must not take the
            // shout.
            new Ped(Player.Position + new Vector3(0f, 0f, 1f)).Health = 0;
            Press(ConfigManager.ShoutKey);
            // Exactly one player line is said per press.
            Assert.Single(Lines("subtitle"), l => l.StartsWith("[subtitle] ~y~[YOU]: ~w~"));
            bool stopped = Functions.IsPedStoppedByPlayer(suspect);
            bool fled = Functions.IsPedInPursuit(suspect) && suspect.Tasks.CurrentTaskName.StartsWith("ReactAndFlee");
            bool fights = suspect.Tasks.CurrentTaskName.StartsWith("FightAgainst (ped " + Player.Handle + ")");
            // Only an HONEST suspect may flee or fight instead of being stopped; any other
            // attitude must be stopped.
            if (suspect.GetAttitude() == (int)SharedEnums.Attitude.HONEST) Assert.True(stopped || fled || fights);
            else Assert.True(stopped);
        }

        // A callout backup officer walks up to the player past a dead ped beside him, stands by him, runs after
        // him, and stays put while the player drives.
        [Fact]
        public void BackupOfficerFollowsThePlayerOnFoot()
        {
            // The officer must walk past this dead ped 1 m from the player.
            new Ped(Player.Position + new Vector3(1f, 0f, 0f)).Health = 0;
            Ped cop = SharedFuncs.CreateBackupPed(Player.Position + new Vector3(10f, 0f, 0f), 0f, SharedFuncs.LEOTypes.LSSD);
            Game.RunFor(200);
            Assert.InRange(cop.DistanceTo(Player), 0f, 1.5f);
            // The idle animation is how standing by shows up.
            Assert.Equal("PlayAnimation (amb@world_human_cop_idles@male@base base)", cop.Tasks.CurrentTaskName);

            // A 100 m jump checks that the officer catches up, not only that he walks up.
            Player.Position += new Vector3(0f, 100f, 0f);
            Game.RunFor(200);
            Assert.InRange(cop.DistanceTo(Player), 0f, 1.5f);

            var car = new Vehicle("sheriff", Player.Position + new Vector3(0f, 3f, 0f), 0f);
            Player.WarpIntoVehicle(car, -1);
            // The car moves 50 m while the officer stays on foot, hence 45 to 60 m.
            car.Position += new Vector3(0f, 50f, 0f);
            Game.RunFor(200);
            Assert.InRange(cop.DistanceTo(Player), 45f, 60f);
        }

        // Once AnimalHit has been offered as often as its chance, the next AnimalHit is stopped and another
        // callout is started instead.
        [Fact]
        public void CalloutCalledMoreThanItsChanceIsReplacedByAnother()
        {
            // Each of the first AnimalHitChance offers must start normally. Waiting until no
            // callout runs keeps the offers apart.
            for (int i = 0; i < dlSystem.AnimalHitChance; i++)
            {
                Assert.True(Offer("AnimalHit"));
                Game.RunFrame();
                Functions.DeclineCallout();
                RunUntil(() => !Functions.IsCalloutRunning(), 5000);
            }
            Assert.Equal(dlSystem.AnimalHitChance, Lines("log").Count(l => l.EndsWith("Initiating callout normally. [AnimalHit]")));

            // Cleared so the checks below see only the over-limit offer.
            Game.ClearLines();
            Offer("AnimalHit");
            // Reselection can take a while, so the wait is up to 60 s.
            RunUntil(() => RuleTests.OfferedOtherThan("AnimalHit"), 60000);
            Assert.True(Shown("log", "Selected call exceeds chance odds. Forcing callout reselection."));
            Assert.True(Shown("callout", "ended: AnimalHit"));
            Assert.True(Functions.IsCalloutRunning());
            Assert.NotEqual("AnimalHit", Functions.GetCalloutName(Functions.GetCurrentCallout()));
        }

        // The end-call timer bar is drawn during the five callouts the player ends with the key, not the others.
        [Fact]
        public void EndCallTimerBarIsShownDuringCalloutsEndedByKey()
        {
            var withBar = new List<string>();
            foreach (string name in new[] { "AnimalHit", "ChaseCallout", "DeputyCheck", "Domestic", "MethLab", "Offroading", "PublicDispute", "Unstable" })
            {
                Game.ClearLines();
                Accept(name);
                // The callout gets time to draw its timer bar.
                Game.RunFor(500);
                if (Lines("timerbar").Contains("[timerbar] End Call By Pressing ~t_End~")) withBar.Add(name);
                Functions.StopCurrentCallout();
                // The callout is let end before the next Accept.
                Game.RunFor(500);
            }
            // Order follows the loop.
            Assert.Equal(new[] { "AnimalHit", "Domestic", "MethLab", "PublicDispute", "Unstable" }, withBar);
        }

        // Settings written to the INI files take effect once read again (as going on duty does): keys, call
        // distances, outcome odds, department vehicle and ped models.
        [Fact]
        public void CustomisedSettingsTakeEffect()
        {
            const string settings = "Plugins/LSPDFR/QualeTix/torsaNexSettings.ini", models = "Plugins/LSPDFR/QualeTix/dlCustomizationSettings.ini";
            // The shipped files are kept so finally can restore them exactly.
            string shippedSettings = File.ReadAllText(settings), shippedModels = File.ReadAllText(models);
            try
            {
                // Common odds 0 against rare odds 1 should make every scenario Rare; calls are
                // placed 600 to 700 m away.
                File.WriteAllText(settings, "[Keybindings]\nTalkKey=NumPad4\nEndCallKey=Delete\n"
                    + "[Customization]\nCommonOutcomeOdds=0\nRareOutcomeOdds=1\nMinCallDistance=600\nMaxCallDistance=700\n");
                // All three vehicle and both ped entries are the same, so any pick gives the
                // checked model.
                File.WriteAllText(models, "[LSSD]\nVehicle Model 1=sheriffx\nVehicle Model 2=sheriffx\nVehicle Model 3=sheriffx\n"
                    + "Ped Model 1=s_m_y_ranger_01\nPed Model 2=s_m_y_ranger_01\n");
                // Values are only read here, so writing the files alone changes nothing.
                ConfigManager.Initialise();
                CustomizationManager.Initialise();

                Accept("AnimalHit");
                Assert.InRange(Player.DistanceTo(Functions.GetCalloutPosition(Functions.GetCurrentCallout())), 600f, 700f);
                GoToCallout();
                GoTo(SharedVars.dlSuspect1, 1.5f);
                Assert.True(Shown("help", "Press ~t_Delete~ to end this callout at any time."));
                // The old default talk key must no longer open the menu.
                Press(Keys.NumPad1);
                Assert.False(dlSystem.InteractionMenu.Visible);
                Press(Keys.NumPad4);
                Assert.True(dlSystem.InteractionMenu.Visible);
                Press(Keys.Back);
                // The old default end key must not end the call, even after 3 s.
                Press(Keys.End);
                Game.RunFor(3000);
                Assert.True(Functions.IsCalloutRunning());
                Press(Keys.Delete);
                AssertEnded("AnimalHit");

                Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(SharedFuncs.ScenarioType.Rare, SharedFuncs.GetScenarioType()));
                Assert.Equal("sheriffx", SharedFuncs.CreatePoliceCar(Player.Position, SharedFuncs.LEOTypes.LSSD).Model.Name);
                Assert.Equal("s_m_y_ranger_01", SharedFuncs.CreateBackupPed(Player.Position, 0f, SharedFuncs.LEOTypes.LSSD).Model.Name);
            }
            finally
            {
                File.WriteAllText(settings, shippedSettings);
                File.WriteAllText(models, shippedModels);
                // The shipped values are read back so later tests use the default keys.
                ConfigManager.Initialise();
                CustomizationManager.Initialise();
            }
        }

        // A Domestic call that ends uncommanded while the player is inside the residence leaves a warning, and
        // at the entry the talk key takes the player out and clears it; on the next call the talk prompt shows again.
        // Only some start locations have a door: retried.
        [Fact]
        public void DomesticEndedWhileInsideWarnsAndLetsThePlayerOutAtTheEntry()
        {
            int chance = dlSystem.DomesticChance;
            // Raised so the chance limit never forces reselection during the retries.
            dlSystem.DomesticChance = int.MaxValue;
            try
            {
                // Up to 30 tries, until a start location prompts to enter a residence.
                for (int i = 0; ; i++)
                {
                    Assert.True(i < 30, "no Domestic with a door came up");
                    Game.ClearLines();
                    Accept("Domestic");
                    GoToCallout();
                    if (Shown("help", "to enter this residence.")) break;
                    // A call without a door is ended and waited out, so the next Accept starts
                    // fresh.
                    Press(ConfigManager.EndCallKey);
                    RunUntil(() => !Functions.IsCalloutRunning(), 10000);
                }
                Vector3 entry = Player.Position;
                Press(ConfigManager.TalkKey);
                Game.RunFor(4000);
                // Going inside moves the player more than 1000 m from the entry.
                Assert.True(Player.DistanceTo(entry) > 1000f, "the player did not go inside");

                Game.ClearLines();
                // Stopping the call from outside, not by the end-call key, counts as an
                // uncommanded end.
                Functions.StopCurrentCallout();
                Game.RunFor(500);
                Assert.True(Shown("log", "Call force closed without being commanded during Domestic Dispute"));
                Assert.True(Shown("help", "~r~[Warning]: The call has experienced a crash. Use the exit/enter a vehicle to prevent further glitching."));

                Player.Position = entry + new Vector3(1f, 0f, 0f);
                Game.RunFrame();
                Assert.True(Shown("help", "Press ~t_NumPad1~ to enter this residence."));
                Press(ConfigManager.TalkKey);
                Game.RunFor(1500);
                // The player is taken out to the exact recorded entry spot.
                Assert.Equal(entry, Player.Position);
                Game.ClearLines();
                Game.RunFor(500);
                // After the clear, 500 more with no warning shows the warning was cleared.
                Assert.False(Shown("help", "[Warning]"));

                Accept("AnimalHit");
                GoToCallout();
                GoTo(SharedVars.dlSuspect1, 1.5f);
                Assert.True(Shown("help", "to interact with this person."));
            }
            finally { dlSystem.DomesticChance = chance; }
        }

        // The player opens the menu with the talk key, picks the item and waits for the talk: what each side said.
        internal static (string You, string Person) Ask(string item)
        {
            // Skipped when the menu is already open, as after the first question.
            if (!dlSystem.InteractionMenu.Visible) Press(ConfigManager.TalkKey);
            // At most four Down presses, one per item. It stops as soon as the last menu line
            // shows the item selected.
            for (int i = 0; i < 4 && !Lines("menu").Last().EndsWith("(selected: " + item + ")"); i++) Press(Keys.Down);
            int seen = Game.Lines.Count;
            Press(Keys.Enter);
            // Long enough for both sides' subtitles.
            Game.RunFor(5500);
            var said = Game.Lines.Skip(seen).Where(l => l.StartsWith("[subtitle] ~y~[")).ToList();
            // 24 and 27 are the lengths of the YOU and PERSON prefixes. A side that said nothing
            // gives null.
            return (said.FirstOrDefault(l => l.StartsWith("[subtitle] ~y~[YOU]: ~w~"))?.Substring(24),
                said.FirstOrDefault(l => l.StartsWith("[subtitle] ~y~[PERSON]: ~w~"))?.Substring(27));
        }

        // One of dlSystem's private lists of questions, answers or injuries.
        internal static List<string> List(string field, int index)
            => ((List<List<string>>)typeof(dlSystem).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[index];
    }
}
