/*
 * Pins down the rules that the callouts and torsaNex systems rest on by calling them directly:
 * spawn-file loading, scenario odds, suspect attitudes, department models, menu answers, shout
 * reactions, chance-based reselection, the post-call reset, area clearing, headings and the
 * settings fallback. The spawn-file theories share one table that pairs each file with its loader,
 * its legacy list and its XML element. WithSpawnFile swaps the file on disk only for the length of
 * one check. Tests that change static settings, chances or files restore the old value in finally,
 * so later tests see the shipped state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CountyCalls.CommonVars;
using LSPD_First_Response.Mod.API;
using Rage;
using torsaNex;
using torsaNex.SystemLibrary;
using Xunit;

namespace CountyCalls.Tests
{
    // The rules the calls and systems rest on: spawn files, outcome odds, suspect attitudes, department models, answers,
    // chance balancing, the reset after a call, headings, and the settings' error path.
    public class RuleTests : GameTest
    {
        public RuleTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Every spawn file and torsaNexSettings.ini is addressed by plain concatenation onto this
        /// folder, so the trailing slash is required.
        /// </summary>
        const string Folder = "Plugins/LSPDFR/QualeTix/";

        // Each spawn file: its name, its loader, its legacy list, its element name.
        static readonly Dictionary<string, (string File, Func<IList> Load, IList Legacy, string Element)> SpawnFiles
            = new Dictionary<string, (string, Func<IList>, IList, string)>
        {
            // The Legacy member is the same list object the loader returns when it cannot read the
            // file, which is why the broken-file test can use Assert.Same.
            ["Domestic"] = ("DomesticSpawns.xml", XMLdata.LoadDomesticSpawnsFromXMLFile, CommonVariables.DomesticSpawnLegacy, "DomesticSpawn"),
            ["Dispute"] = ("DisputeSpawns.xml", XMLdata.LoadDisputeSpawnsFromXMLFile, CommonVariables.LegacyDisputeSpawnsWithHeadings, "DisputeSpawn"),
            ["Unstable"] = ("UnstableSpawns.xml", XMLdata.LoadUnstableSpawnsFromXMLFile, CommonVariables.LegacyUnstableSpawnsWithHeadings, "UnstableSpawn"),
            ["Lab"] = ("LabSpawns.xml", XMLdata.LoadLabSpawnsFromXMLFile, CommonVariables.LegacyMethLabLocations, "LabSpawn"),
        };

        // A good file gives its entries in order, also where the culture writes decimal commas; entries with too few or
        // unreadable values are skipped. Domestic entries also have an interior id.
        [Theory]
        [InlineData("Domestic", ", 1")]
        [InlineData("Dispute", "")]
        [InlineData("Unstable", "")]
        [InlineData("Lab", "")]
        public void SpawnFileGivesItsCompleteEntries(string kind, string interior)
        {
            var s = SpawnFiles[kind];
            // The first entry uses f suffixes and no space before the heading, and the second uses
            // plain integers, so the parser has to accept both forms. For Domestic, interior
            // appends the interior id as a fifth value.
            string first = "1435.5f, 3657.1f, 34.4f,287.1f" + interior, second = "10, 20, 30, 90" + interior;
            // partial drops the last value. Domestic's "1435.5f, 3657.1f, 34.4f,287.1f, 1" becomes
            // four values, one short of what it needs. For the other kinds the heading goes, which
            // leaves three values.
            string partial = first.Substring(0, first.LastIndexOf(','));
            // The file holds a comment, the good entry, the partial one, one whose first value is
            // x, one without SpawnInfo, and the second good entry. Only the two good entries may
            // come back, in file order.
            WithSpawnFile(s.File, "<CountyCallsXML><!-- comment -->"
                + $"<{s.Element} SpawnInfo=\"{first}\" /><{s.Element} SpawnInfo=\"{partial}\" />"
                + $"<{s.Element} SpawnInfo=\"x, 20f, 30f, 90f, 1\" /><{s.Element} Other=\"1\" /><{s.Element} SpawnInfo=\"{second}\" /></CountyCallsXML>", () =>
            {
                // Read joins tuple items with "|", so the interior suffix ", 1" turns into "|1" in
                // the expected text.
                string id = interior.Replace(", ", "|");
                var expected = new[] { "(1435.5, 3657.1, 34.4)|287.1" + id, "(10, 20, 30)|90" + id };
                Assert.Equal(expected, Read(s.Load()));
                // The count in the loader's log line must be the 2 entries kept, not the 5
                // elements in the file.
                Assert.Contains(Lines("log"), l => l.StartsWith("[log] ** [dLogging]::INFO: Total ") && l.EndsWith(" Spawns Found: 2"));
                var culture = CultureInfo.CurrentCulture;
                IList loaded;
                try
                {
                    // Under de-DE the comma is the decimal separator, so parsing with the current
                    // culture would misread 1435.5. The original culture is restored in finally
                    // even if loading throws.
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    loaded = s.Load();
                }
                finally { CultureInfo.CurrentCulture = culture; }
                Assert.Equal(expected, Read(loaded));
            });
        }

        // An unreadable file: the legacy list and a red notification.
        [Theory]
        [InlineData("Domestic")]
        [InlineData("Dispute")]
        [InlineData("Unstable")]
        [InlineData("Lab")]
        public void BrokenSpawnFileGivesTheLegacyListAndARedNotification(string kind)
        {
            var s = SpawnFiles[kind];
            // The content ends inside an attribute value and never closes its elements, so it
            // cannot be parsed as XML.
            WithSpawnFile(s.File, "<CountyCallsXML><" + s.Element + " SpawnInfo=\"1, 2", () =>
            {
                // The exact legacy instance is required, not just a list with equal contents.
                Assert.Same(s.Legacy, s.Load());
                Assert.Contains("[notification] ~r~Error reading " + s.File + ". Using Legacy Mode. Default values set.", Lines("notification"));
            });
        }

        // A missing file is written with the default spawns, which are the legacy ones.
        [Theory]
        [InlineData("Domestic")]
        [InlineData("Dispute")]
        [InlineData("Unstable")]
        [InlineData("Lab")]
        public void MissingSpawnFileIsCreatedWithTheDefaults(string kind)
        {
            var s = SpawnFiles[kind];
            // A null content makes WithSpawnFile delete the file, which sends the loader down its
            // create-the-default path.
            WithSpawnFile(s.File, null, () =>
            {
                var loaded = Read(s.Load());
                Assert.True(File.Exists(Folder + s.File));
                // The file written on the first load has to hold exactly the legacy spawns.
                Assert.Equal(Read(s.Legacy), loaded);
            });
        }

        // Common and rare outcomes come in the proportion of their odds.
        [Theory]
        [InlineData(3, 1, 0.75)]
        public void OutcomesFollowTheOdds(int common, int rare, double commonShare)
        {
            // The old odds are saved because they are static settings shared with every other
            // test.
            int oldCommon = ConfigManager.CommonOutcomeOdds, oldRare = ConfigManager.RareOutcomeOdds;
            try
            {
                ConfigManager.CommonOutcomeOdds = common;
                ConfigManager.RareOutcomeOdds = rare;
                // With odds 3 and 1, about 3000 of 4000 draws should be Common (share 0.75). The
                // ±0.05 window accepts 2800 to 3200 to allow for random spread.
                double share = Enumerable.Range(0, 4000).Count(_ => SharedFuncs.GetScenarioType() == SharedFuncs.ScenarioType.Common) / 4000.0;
                Assert.InRange(share, commonShare - 0.05, commonShare + 0.05);
            }
            finally
            {
                ConfigManager.CommonOutcomeOdds = oldCommon;
                ConfigManager.RareOutcomeOdds = oldRare;
            }
        }

        // The more dangerous the call, the more of its suspects are hostile (HONEST): shares of STATEMENT, SUSPICIOUS, HONEST.
        [Theory]
        [InlineData(8, 0.1, 0.2, 0.7)]
        [InlineData(4, 0.2, 0.4, 0.4)]
        [InlineData(3, 0.4, 0.4, 0.2)]
        [InlineData(-1, 0.2, 0.4, 0.4)] // no danger level given
        public void SuspectAttitudesFollowTheDangerLevel(int danger, double statement, double suspicious, double hostile)
        {
            // 3000 suspects are drawn per row. A ±0.05 window is about ±150 peds.
            const int n = 3000;
            var attitudes = Enumerable.Range(0, n).Select(_ =>
            {
                // Danger -1 selects the overload that takes no danger level, and the last data row
                // expects it to give the same shares as level 4.
                Ped p = danger < 0 ? SharedFuncs.CreateSuspectPed(Player.Position, 0f) : SharedFuncs.CreateSuspectPed(Player.Position, 0f, danger);
                Assert.True(p.IsPedCallSuspect());
                p.Delete();
                return p.GetAttitude();
            }).ToList();
            // Attitudes 1, 2 and 3 are counted as STATEMENT, SUSPICIOUS and HONEST. At danger 8,
            // about 2100 of the 3000 suspects must be 3.
            Assert.InRange(attitudes.Count(a => a == 1) / (double)n, statement - 0.05, statement + 0.05);
            Assert.InRange(attitudes.Count(a => a == 2) / (double)n, suspicious - 0.05, suspicious + 0.05);
            Assert.InRange(attitudes.Count(a => a == 3) / (double)n, hostile - 0.05, hostile + 0.05);
        }

        // Each department's cars and officers come from its own models in the customisation settings.
        [Theory]
        [InlineData(SharedFuncs.LEOTypes.LSPD, "police police2 police3", "s_m_y_cop_01 s_f_y_cop_01")]
        [InlineData(SharedFuncs.LEOTypes.LSSD, "sheriff sheriff2 police4", "s_m_y_sheriff_01 s_f_y_sheriff_01")]
        [InlineData(SharedFuncs.LEOTypes.SAHP, "fbi police4 fbi2", "s_m_y_hwaycop_01")]
        [InlineData(SharedFuncs.LEOTypes.FIB, "fbi fbi2", "s_m_y_fibsec_01 s_m_m_fibsec_01")]
        public void DepartmentModelsComeFromTheirSettings(SharedFuncs.LEOTypes department, string vehicles, string peds)
        {
            // 100 draws per department make it very likely that every configured model shows up at
            // least once.
            var cars = Enumerable.Range(0, 100).Select(_ => SharedFuncs.CreatePoliceCar(Player.Position, department).Model.Name);
            var officers = Enumerable.Range(0, 100).Select(_ => SharedFuncs.GetPolicePedModel(department).Name);
            // The distinct model names are compared as sorted sets, so neither draw order nor
            // repeats affect the result.
            Assert.Equal(vehicles.Split(' ').OrderBy(m => m), cars.Distinct().OrderBy(m => m));
            Assert.Equal(peds.Split(' ').OrderBy(m => m), officers.Distinct().OrderBy(m => m));
        }

        // A model name the game does not have gives no car and no officer model.
        [Fact]
        public void InvalidDepartmentModelGivesNothing()
        {
            // The five FIB model settings are saved so finally can restore them whatever the
            // assertions do.
            string[] old = { CustomizationManager.FIBVehModel1, CustomizationManager.FIBVehModel2, CustomizationManager.FIBVehModel3,
                CustomizationManager.FIBPedModel1, CustomizationManager.FIBPedModel2 };
            try
            {
                // An unknown vehicle name and empty ped names give the FIB no model the game can
                // load.
                CustomizationManager.FIBVehModel1 = CustomizationManager.FIBVehModel2 = CustomizationManager.FIBVehModel3 = "no such car";
                CustomizationManager.FIBPedModel1 = CustomizationManager.FIBPedModel2 = "";
                // CreatePoliceCar must return null rather than a vehicle. The later check makes
                // sure no vehicle was spawned anyway.
                Assert.Null(SharedFuncs.CreatePoliceCar(Player.Position, SharedFuncs.LEOTypes.FIB));
                Assert.False(SharedFuncs.GetPolicePedModel(SharedFuncs.LEOTypes.FIB).IsValid);
                Assert.Empty(World.GetAllVehicles());
            }
            finally
            {
                CustomizationManager.FIBVehModel1 = old[0]; CustomizationManager.FIBVehModel2 = old[1]; CustomizationManager.FIBVehModel3 = old[2];
                CustomizationManager.FIBPedModel1 = old[3]; CustomizationManager.FIBPedModel2 = old[4];
            }
        }

        // The answer a callout suspect gives through the menu: drunk ones talk drunk, AnimalHit, Domestic and Dispute have
        // their own answers, the rest go by attitude; visual inspection shows the injury type.
        [Theory]
        [InlineData("AnimalHit", 2, false, 0, "~y~[Question] What's going on?", "AnswersGoingOn_AnimalHit", 1)]
        [InlineData("Domestic", 3, false, 0, "~y~[Question] What's going on?", "AnswersGoingOn_Domestic", 2)]
        [InlineData("PublicDispute", 1, false, 0, "~y~[Question] What's going on?", "AnswersGoingOn_Dispute", 0)]
        [InlineData("Unstable", 3, false, 0, "~y~[Question] What's going on?", "AnswersGoingOn", 2)]
        [InlineData("Domestic", 2, true, 0, "~y~[Question] What's going on?", "AnswersDrunk", 1)]
        [InlineData("Domestic", 1, false, 0, "~y~[Question] Why are you here?", "AnswersWhyHere", 4)]
        [InlineData("Unstable", 2, false, 0, "~y~[Question] Why are you here?", "AnswersWhyHere", 1)]
        [InlineData("Unstable", 3, false, 0, "~y~[Question] Do you need help?", "AnswersNeedHelp", 2)]
        [InlineData("Unstable", 1, false, 2, "~b~Visual Inspection", "VisualInjury", 1)]
        [InlineData("Unstable", 1, false, 0, "~b~Visual Inspection", null, 0)]
        public void AnswerDependsOnDrunkennessCalloutAndAttitude(string callout, int attitude, bool drunk, int injury, string item, string answers, int index)
        {
            Accept(callout);
            // The suspect stands 1.5 m east of the player, inside talking range. Attitude, mental
            // state and injury type are then set by hand, so each data row fully controls them.
            Ped suspect = SharedFuncs.CreateSuspectPed(Player.Position + new Vector3(1.5f, 0f, 0f), 0f);
            suspect.SetGeneratedPersonality(true);
            suspect.SetAttitude(attitude);
            suspect.SetMentalState(drunk ? PedExtensions.Mental.Drunk : PedExtensions.Mental.Sober);
            suspect.SetVisualInjuryType(injury);
            Game.RunFrame();
            // seen marks where this question's output begins in Game.Lines.
            int seen = Game.Lines.Count;
            var (_, person) = SystemTests.Ask(item);
            // In most rows the sublist index is the attitude minus one, so attitude 3 picks
            // sublist 2. For visual inspection it is the injury type minus one, so injury 2 picks
            // sublist 1. Domestic's "Why are you here?" row uses sublist 4. Injury 0 expects the
            // fixed "No visible injuries." text.
            var expected = answers == null ? new List<string> { "No visible injuries." } : SystemTests.List(answers, index);
            if (item == "~b~Visual Inspection")
                Assert.Contains(Game.Lines.Skip(seen).Single(l => l.StartsWith("[help] ~y~[Visual Inspection]: ~r~")).Substring(34), expected);
            else Assert.Contains(person, expected);
        }

        // A hostile (HONEST) suspect shouted at may put its hands up (Domestic, Dispute), flee into a pursuit (Dispute,
        // Unstable), fight the player, or else stop.
        [Theory]
        [InlineData("AnimalHit", "fights stops")]
        [InlineData("Domestic", "fights hands-up stops")]
        [InlineData("PublicDispute", "fights flees hands-up")]
        [InlineData("Unstable", "fights flees stops")]
        public void HostileSuspectShoutedAtReactsAsTheCalloutAllows(string callout, string reactions)
        {
            Accept(callout);
            var seen = new HashSet<string>();
            // 100 hostile suspects give every allowed reaction a chance to appear. The set of
            // reactions seen must equal the row's list exactly, so a reaction that is never seen
            // fails the test just as an unlisted one does.
            for (int i = 0; i < 100; i++)
            {
                // At 10 m the suspect is within shouting range.
                Ped suspect = SharedFuncs.CreateSuspectPed(Player.Position + new Vector3(10f, 0f, 0f), 0f);
                suspect.SetGeneratedPersonality(true);
                suspect.SetAttitude((int)SharedEnums.Attitude.HONEST);
                // Lines are cleared first so the single-subtitle check sees only this shout.
                Game.ClearLines();
                Press(ConfigManager.ShoutKey);
                Assert.Single(Lines("subtitle"), l => l.StartsWith("[subtitle] ~y~[YOU]: ~w~"));
                string task = suspect.Tasks.CurrentTaskName;
                // The reactions are tested in this order, so a ped counts as fleeing only if it is
                // not fighting. Anything unrecognised is stored with its task name, which then
                // shows up in the failure message.
                if (task.StartsWith("FightAgainst (ped " + Player.Handle + ")")) seen.Add("fights");
                else if (task.StartsWith("ReactAndFlee") && Functions.IsPedInPursuit(suspect)) seen.Add("flees");
                else if (task.StartsWith("PutHandsUp")) seen.Add("hands-up");
                else if (Functions.IsPedStoppedByPlayer(suspect)) seen.Add("stops");
                else seen.Add("nothing: " + task);
                // Each suspect is deleted before the next is created, so later shouts reach only
                // one ped.
                suspect.Delete();
            }
            Assert.Equal(reactions.Split(' ').OrderBy(r => r), seen.OrderBy(r => r));
        }

        // Each callout has its own chance: offered once more than it, it is stopped and another callout started.
        [Theory]
        [InlineData("ChaseCallout", nameof(dlSystem.StolenSheriffChance))]
        [InlineData("DeputyCheck", nameof(dlSystem.DeputyCheckChance))]
        [InlineData("Domestic", nameof(dlSystem.DomesticChance))]
        [InlineData("MethLab", nameof(dlSystem.MethLabChance))]
        [InlineData("Offroading", nameof(dlSystem.OffroadingChance))]
        [InlineData("PublicDispute", nameof(dlSystem.PublicDisputeChance))]
        [InlineData("Unstable", nameof(dlSystem.UnstableChance))]
        public void EachCalloutIsReplacedOnceCalledMoreThanItsOwnChance(string callout, string chanceField)
        {
            // The chance is a public static field on dlSystem. Setting it to 1 means the first
            // offer starts normally and the second already exceeds the chance.
            FieldInfo chance = typeof(dlSystem).GetField(chanceField);
            object old = chance.GetValue(null);
            try
            {
                chance.SetValue(null, 1);
                Assert.True(Offer(callout));
                Game.RunFrame();
                Assert.True(Shown("log", "Initiating callout normally. [" + callout + "]"));
                Functions.DeclineCallout();
                // Declining and waiting up to 5000 ms for the callout to end means the second
                // offer starts with no callout running.
                RunUntil(() => !Functions.IsCalloutRunning(), 5000);

                Game.ClearLines();
                Offer(callout);
                // Reselection can take a while, so up to 60000 ms are allowed for a different
                // callout to be offered.
                RunUntil(() => OfferedOtherThan(callout), 60000);
                Assert.True(Shown("log", "Selected call exceeds chance odds. Forcing callout reselection."));
                Assert.True(Shown("callout", "ended: " + callout));
                Assert.NotEqual(callout, Functions.GetCalloutName(Functions.GetCurrentCallout()));
                // The private static counter built from the callout's name, such as
                // Domestic_TimesCalled, must be back at 0 after the reselection.
                Assert.Equal(0, typeof(dlSystem).GetField(callout + "_TimesCalled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            }
            finally { chance.SetValue(null, old); }
        }

        // After a call every suspect slot is a plain civilian again (sober, no attitude, not stopped, no blip, not kept),
        // every backup slot's behaviour is cleared, and every call blip is gone.
        [Fact]
        public void ResetAfterACallClearsEverySlot()
        {
            // Six suspects at danger 8 and six LSSD backups are placed 2 to 7 m out along x and
            // along y, so no two peds share a spot.
            var suspects = Enumerable.Range(0, 6).Select(i => SharedFuncs.CreateSuspectPed(Player.Position + new Vector3(i + 2f, 0f, 0f), 0f, 8)).ToArray();
            var backups = Enumerable.Range(0, 6).Select(i => SharedFuncs.CreateBackupPed(Player.Position + new Vector3(0f, i + 2f, 0f), 0f, SharedFuncs.LEOTypes.LSSD)).ToArray();
            foreach (Ped p in suspects.Concat(backups))
            {
                // Every ped gets a non-default attitude, drunkenness, face-player flag and
                // interacting flag, so the reset has something to clear in every slot.
                p.SetAttitude(3);
                p.SetMentalState(PedExtensions.Mental.Drunk);
                p.SetShouldFacePlayer(true);
                p.SetIsInteracting(true);
            }
            // Only suspects are stopped, so the stopped state is checked only on suspects.
            foreach (Ped p in suspects) Functions.SetPedAsStopped(p, true);
            // blips[0] to blips[5] belong to the suspects and blips[6] to blips[11] to the
            // backups, matching the Sus and LEO slots assigned below.
            var blips = suspects.Concat(backups).Select(p => p.AttachBlip()).ToArray();
            SharedVars.dlSuspect1 = suspects[0]; SharedVars.dlSuspect2 = suspects[1]; SharedVars.dlSuspect3 = suspects[2];
            SharedVars.dlSuspect4 = suspects[3]; SharedVars.dlSuspect5 = suspects[4]; SharedVars.dlSuspect6 = suspects[5];
            SharedVars.dlBackup1 = backups[0]; SharedVars.dlBackup2 = backups[1]; SharedVars.dlBackup3 = backups[2];
            SharedVars.dlBackup4 = backups[3]; SharedVars.dlBackup5 = backups[4]; SharedVars.dlBackup6 = backups[5];
            SharedVars.dlBlip_Sus1 = blips[0]; SharedVars.dlBlip_Sus2 = blips[1]; SharedVars.dlBlip_Sus3 = blips[2];
            SharedVars.dlBlip_Sus4 = blips[3]; SharedVars.dlBlip_Sus5 = blips[4]; SharedVars.dlBlip_Sus6 = blips[5];
            SharedVars.dlBlip_LEO1 = blips[6]; SharedVars.dlBlip_LEO2 = blips[7]; SharedVars.dlBlip_LEO3 = blips[8];
            SharedVars.dlBlip_LEO4 = blips[9]; SharedVars.dlBlip_LEO5 = blips[10]; SharedVars.dlBlip_LEO6 = blips[11];

            // A single reset call must clear all twelve ped slots and all twelve blip slots.
            SharedFuncs.ResetAllCallRelatedGlobalVars();

            // Civilian type, persistence and stop state are checked on suspects only. Backups are
            // checked only for the flags they share with suspects.
            Assert.All(suspects, p =>
            {
                Assert.Equal(PedExtensions.PedType.Civilian, p.GetPedType());
                Assert.False(p.IsPersistent);
                Assert.False(Functions.IsPedStoppedByPlayer(p));
            });
            Assert.All(suspects.Concat(backups), p =>
            {
                Assert.Equal(0, p.GetAttitude());
                Assert.True(SharedFuncs.IsPedSober(p));
                Assert.False(p.GetShouldFacePlayer());
                Assert.False(p.GetIsInteracting());
            });
            // Each blip must no longer exist, not merely be unassigned from its slot.
            Assert.All(blips, b => Assert.False(b.Exists()));
        }

        // Clearing a call's area deletes passers-by but spares the callout's suspects, police and backup officers.
        [Fact]
        public void ClearingAnAreaSparesCalloutPeds()
        {
            Ped suspect = SharedFuncs.CreateSuspectPed(Player.Position + new Vector3(2f, 0f, 0f), 0f);
            Ped officer = SharedFuncs.CreateLEOPed(Player.Position + new Vector3(4f, 0f, 0f), 0f, SharedFuncs.LEOTypes.LSSD);
            Ped backup = SharedFuncs.CreateBackupPed(Player.Position + new Vector3(6f, 0f, 0f), 0f, SharedFuncs.LEOTypes.LSSD);
            // The passer-by is a plain new Ped, not created through SharedFuncs, so it carries
            // none of the callout markings.
            Ped passerBy = new Ped(Player.Position + new Vector3(8f, 0f, 0f));

            // The 30 m radius covers all four peds, which stand 2 to 8 m from the player.
            SharedFuncs.ClearAreaOfPeds(Player.Position, 30f);

            // The player is checked as well, since it lies inside the cleared area.
            Assert.All(new[] { Player, suspect, officer, backup }, p => Assert.True(p.Exists()));
            Assert.False(passerBy.Exists());
        }

        // GTA headings: degrees, 0 = north, counter-clockwise.
        [Fact]
        public void HeadingTowardsAPositionIsCountedCounterClockwiseFromNorth()
        {
            var from = new Vector3(100f, 200f, 30f);
            // Offsets are compared to 3 decimal places. Straight along +y gives 0, and (-5, 5)
            // gives 45 because west lies counter-clockwise from north. (5, 0) gives 270 and (5, 5)
            // gives 315. The z offset of 9 in the 45° case shows that height is ignored.
            Assert.Equal(0f, from.CalculateHeadingTowardsPosition(from + new Vector3(0f, 5f, 0f)), 3);
            Assert.Equal(45f, from.CalculateHeadingTowardsPosition(from + new Vector3(-5f, 5f, 9f)), 3);
            Assert.Equal(90f, from.CalculateHeadingTowardsPosition(from + new Vector3(-5f, 0f, 0f)), 3);
            Assert.Equal(180f, from.CalculateHeadingTowardsPosition(from + new Vector3(0f, -5f, 0f)), 3);
            Assert.Equal(270f, from.CalculateHeadingTowardsPosition(from + new Vector3(5f, 0f, 0f)), 3);
            Assert.Equal(315f, from.CalculateHeadingTowardsPosition(from + new Vector3(5f, 5f, 0f)), 3);
        }

        // A key name the settings reader does not know: the default keys instead of the earlier ones, and the error in the log.
        [Fact]
        public void UnknownKeyNameInTheSettingsFallsBackToTheDefaults()
        {
            const string settings = Folder + "torsaNexSettings.ini";
            string shipped = File.ReadAllText(settings);
            try
            {
                // EndCallKey is first set to Delete, so the test can tell a reset to the default
                // End apart from the earlier value being kept.
                ConfigManager.EndCallKey = Keys.Delete;
                // The file names a single key, and that name is unknown. The reader must then fall
                // back for every key, including TalkKey, which the file never mentions.
                File.WriteAllText(settings, "[Keybindings]\nEndCallKey=NoSuchKey\n");
                ConfigManager.Initialise();
                Assert.Equal(Keys.NumPad1, ConfigManager.TalkKey);
                Assert.Equal(Keys.End, ConfigManager.EndCallKey);
                Assert.True(Shown("log", "** [dLogging]::ERROR: torsaNex Config Settings INI could not be loaded! Default values have been set."));
            }
            finally
            {
                // The shipped file is written back and read again, so other tests see the shipped
                // keys.
                File.WriteAllText(settings, shipped);
                ConfigManager.Initialise();
            }
        }

        // LSPDFR offers a callout other than this one.
        internal static bool OfferedOtherThan(string callout)
            => Functions.IsCalloutRunning() && Functions.GetCalloutName(Functions.GetCurrentCallout()) != callout
            && Lines("callout").LastOrDefault()?.StartsWith("[callout] offered") == true;

        // Writes the spawn file (or deletes it when null), runs the check, and puts the file back as it was.
        private static void WithSpawnFile(string file, string content, Action check)
        {
            string path = Folder + file;
            // before is null when no file existed, so finally deletes the file rather than
            // recreating it.
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // The file is replaced or deleted before the check runs, so the loader reads this
                // content.
                if (content == null) File.Delete(path);
                else File.WriteAllText(path, content);
                check();
            }
            finally
            {
                // The original state comes back even if the check throws, keeping the spawn files
                // intact for later tests.
                if (before == null) File.Delete(path);
                else File.WriteAllText(path, before);
            }
        }

        // Spawn entries as text: position|heading[|interior].
        private static List<string> Read(IList spawns) => spawns.Cast<object>().Select(t =>
        {
            // Reads the entry's public properties whose names start with Item, in name order. Name
            // order matches position only for Item1 to Item9.
            var items = t.GetType().GetProperties().Where(p => p.Name.StartsWith("Item")).OrderBy(p => p.Name).Select(p => p.GetValue(t));
            // Floats print with the invariant culture, so 287.1f reads "287.1" whatever the thread
            // culture. Other items, such as the position, use their own ToString.
            return string.Join("|", items.Select(i => i is float f ? f.ToString(System.Globalization.CultureInfo.InvariantCulture) : i.ToString()));
        }).ToList();
    }
}
