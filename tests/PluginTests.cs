/*
 * Checks what loading the plugin and going on duty leave behind, and then drives the version check
 * and a duty cycle directly. The startup assertions read Fixture.StartupLines, which hold the
 * lines written before any test ran. Later assertions use Shown on lines produced during the test.
 * The version test changes the LSPDFR version that Functions reports and sets it back to 0.4.9 in
 * finally, because the startup lines and other tests expect that version.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using Xunit;

namespace CountyCalls.Tests
{
    public class PluginTests : GameTest
    {
        public PluginTests(GameFixture fixture) : base(fixture) { }

        // LSPDFR loads County Callouts, and the version check answers for the same, an older and a newer LSPDFR.
        [Fact]
        public void LoadingLogsStartAndChecksTheLspdfrVersion()
        {
            Assert.Contains("[log] County Callouts Beta - Plugin loaded!", Fixture.StartupLines);
            Assert.Contains("[notification] ~y~[County Callouts]: v.1.0.0 started.", Fixture.StartupLines);
            Assert.Contains("[log] County Callouts loaded with LSPDFR 0.4.9.", Fixture.StartupLines);
            try
            {
                Functions.SetVersion(new Version("0.4.8"));
                // A fresh Main is initialised for each version so the check runs again: 0.4.8 must
                // give the incompatibility notification and 0.5.0 the newer-version log line.
                new Main().Initialize();
                Assert.True(Shown("notification", "NOT COMPATIBLE"));
                Functions.SetVersion(new Version("0.5.0"));
                new Main().Initialize();
                Assert.True(Shown("log", "loaded with a newer LSPDFR version"));
            }
            finally { Functions.SetVersion(new Version("0.4.9")); }
        }

        // On duty, the settings and spawn files are read (made when missing), the callouts registered, torsaNex
        // started; on duty again after off duty, all but torsaNex's start again.
        [Fact]
        public void GoingOnDutyReadsFilesRegistersCalloutsAndStartsTorsaNex()
        {
            Assert.Contains("[log] Domestic Spawns file did not exist. Created default file.", Fixture.StartupLines);
            Assert.Contains("[log] ** [dLogging]::INFO: Total Lab Spawns Found: 15", Fixture.StartupLines);
            Assert.True(File.Exists("Plugins/LSPDFR/QualeTix/UnstableSpawns.xml"));
            Assert.Contains("[notification] ~y~[County Callouts]: Successfully registered 8 callouts with LSPDFR.", Fixture.StartupLines);
            Assert.Contains("[log] ** [dLogging]:: [County Callouts] Loaded all loops within Initialise of torsaNex!", Fixture.StartupLines);
            Assert.Equal(Keys.End, torsaNex.SystemLibrary.ConfigManager.EndCallKey);
            Assert.Equal("sheriff", torsaNex.SystemLibrary.CustomizationManager.LSSDVehModel1);

            // Going off duty and back on runs the on-duty path a second time. The 5000 ms run lets
            // it finish. The callouts must be registered again, but the torsaNex loop message must
            // not appear again.
            Functions.SetOnDuty(false);
            Functions.SetOnDuty(true);
            Game.RunFor(5000);
            Assert.True(Shown("notification", "Successfully registered 8 callouts"));
            Assert.False(Shown("log", "Loaded all loops"));
        }
    }
}
