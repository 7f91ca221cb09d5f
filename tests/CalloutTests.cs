using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using torsaNex.SystemLibrary;
using Xunit;

namespace CountyCalls.Tests
{
    /// <summary>
    /// Each test accepts a callout through LSPDFR, moves the player and then ends the call. Every
    /// callout path has to satisfy AssertEnded, except the one Offroading path below.
    /// </summary>
    public class CalloutTests : GameTest
    {
        public CalloutTests(GameFixture fixture) : base(fixture) { }

        // The driver gets out when the player arrives; the end-call key closes the call.
        [Fact]
        public void AnimalHitEndsWithTheEndCallKey()
        {
            Accept("AnimalHit");
            // Read right after acceptance, because the callout fills this slot when it is
            // accepted.
            Ped driver = SharedVars.dlSuspect1;
            Assert.True(SharedVars.dlBlip_Sus1.Exists());
            Assert.True(driver.IsInAnyVehicle(false));
            // Until the player is on scene the driver is still seated, so the exit is triggered by
            // arrival.
            GoToCallout();
            Assert.False(driver.IsInAnyVehicle(false));
            Press(Keys.End);
            AssertEnded("AnimalHit");
        }

        // The stolen unit flees into a pursuit once in sight; arresting the driver ends the pursuit and the call.
        [Fact]
        public void ChaseCalloutEndsWhenThePursuitEnds()
        {
            Accept("ChaseCallout");
            Ped thief = SharedVars.dlSuspect1;
            Assert.True(SharedVars.dlBlip_Sus1.Exists());
            // GoTo runs only one frame, so the call must start the pursuit within that frame at 40
            // m.
            GoTo(thief, 40f);
            Assert.True(Functions.IsPedInPursuit(thief));
            Assert.True(Shown("subtitle", "STOLEN SHERIFF UNIT"));
            Functions.ArrestPed(thief);
            AssertEnded("ChaseCallout");
        }

        // At the deputy, whatever happened: a shooter flees (arrested), the deputy arrests his suspect himself,
        // or (asleep / done) the end-call key closes the call.
        [Fact]
        public void DeputyCheckEndsAtTheDeputy()
        {
            Accept("DeputyCheck");
            Assert.True(SharedVars.dlBlip_LEO1.Exists());
            GoTo(SharedVars.dlBackup1, 5f);
            // Three seconds let the call pick and start its outcome before the branch reads the
            // pursuit state.
            Game.RunFor(3000);
            // The outcome is random, so the test branches on it instead of fixing one path.
            if (Functions.IsPedInPursuit(SharedVars.dlSuspect1)) Functions.ArrestPed(SharedVars.dlSuspect1);
            else Press(Keys.End);
            AssertEnded("DeputyCheck");
            // AssertEnded checks only the suspect blip, so the deputy blip is checked here.
            Assert.False(SharedVars.dlBlip_LEO1.Exists());
        }

        // On scene outside the residence the end-call key closes the call and lets the residents go.
        [Fact]
        public void DomesticEndsWithTheEndCallKeyOutside()
        {
            Accept("Domestic");
            // The peds are captured before the call ends, so the check afterwards still refers to
            // these two peds.
            Ped[] residents = { SharedVars.dlSuspect1, SharedVars.dlSuspect2 };
            GoToCallout();
            Press(Keys.End);
            AssertEnded("Domestic");
            // Residents the call already deleted are skipped, and only those still in the world
            // must be released.
            Assert.All(residents.Where(p => p.Exists()), p => Assert.False(p.IsPersistent));
        }

        // At the lab the two armed suspects flee into a pursuit; arresting both ends it.
        [Fact]
        public void MethLabEndsWhenBothSuspectsAreArrested()
        {
            Accept("MethLab");
            Assert.True(SharedVars.dlBlip_Sus1.Exists());
            GoToCallout();
            Game.RunFor(3000);
            Ped a = SharedVars.dlSuspect1, b = SharedVars.dlSuspect2;
            // Both suspects must be in the pursuit, so arresting only one would leave the call
            // running.
            Assert.True(Functions.IsPedInPursuit(a) && Functions.IsPedInPursuit(b));
            Assert.True(Shown("backup", "Firetruck"));
            Functions.ArrestPed(a);
            Functions.ArrestPed(b);
            AssertEnded("MethLab");
        }

        // The off-roader is described by dispatch once in sight; then either it flees (arrested: pursuit over,
        // Code 4) or the player's traffic stop, once over, closes the call (this path sends no Code 4).
        [Fact]
        public void OffroadingEndsAfterTheTrafficStopOrPursuit()
        {
            Accept("Offroading");
            Ped driver = SharedVars.dlSuspect1;
            GoTo(driver, 50f);
            Assert.True(Shown("notification", "Calls report suspect is in a"));
            if (Functions.IsPedInPursuit(driver))
            {
                Functions.ArrestPed(driver);
                AssertEnded("Offroading");
                return;
            }
            // Switching the pullover on and then off stands in for a traffic stop that starts and
            // later ends.
            Functions.SetPlayerPerformingPullover(true);
            Game.RunFor(500);
            Assert.True(Shown("notification", "Continue your traffic stop"));
            Functions.SetPlayerPerformingPullover(false);
            // AssertEnded is not used here, because it needs exactly one Code 4 and this path
            // sends none.
            RunUntil(() => !Functions.IsCalloutRunning(), 10000);
            // This extra frame time lets the end line be written before it is checked, as
            // AssertEnded also does.
            Game.RunFor(100);
            Assert.True(Shown("callout", "ended: Offroading"));
            Assert.Equal(SharedVars.dlCallouts.NONE, SharedVars.CurrentdlCalloutRunning);
            Assert.False(SharedVars.dlBlip_Sus1.Exists());
        }

        // Near the dispute both parties get blips; on scene the end-call key closes the call and lets them go.
        [Fact]
        public void PublicDisputeEndsWithTheEndCallKeyOnScene()
        {
            Accept("PublicDispute");
            Ped[] parties = { SharedVars.dlSuspect1, SharedVars.dlSuspect2 };
            GoTo(parties[0], 5f);
            Assert.True(SharedVars.dlBlip_Sus2.Exists());
            Game.RunFor(500);
            Press(Keys.End);
            AssertEnded("PublicDispute");
            Assert.False(SharedVars.dlBlip_Sus2.Exists());
            // Unlike the Domestic test, both parties are expected to still exist when the call
            // ends.
            Assert.All(parties, p => Assert.False(p.IsPersistent));
        }

        // Close to the individual: a runner is arrested (pursuit over), an armed attacker is killed,
        // and with the calm ones the end-call key closes the call.
        [Fact]
        public void UnstableEndsByKeyArrestOrDeath()
        {
            Accept("Unstable");
            Ped subject = SharedVars.dlSuspect1;
            GoTo(subject, 5f);
            Game.RunFor(2000);
            if (Functions.IsPedInPursuit(subject)) Functions.ArrestPed(subject);
            else if (subject.Inventory.EquippedWeapon != null) subject.Health = 0;
            else Press(Keys.End);
            AssertEnded("Unstable");
        }

        // Declined: each callout's own OnCalloutNotAccepted leaves no blip, vehicle or kept ped behind.
        [Theory]
        [InlineData("AnimalHit")]
        [InlineData("ChaseCallout")]
        [InlineData("DeputyCheck")]
        [InlineData("Domestic")]
        [InlineData("MethLab")]
        [InlineData("Offroading")]
        [InlineData("PublicDispute")]
        [InlineData("Unstable")]
        public void DeclinedCalloutLeavesNothingBehind(string name)
        {
            Assert.True(Offer(name), name + " was not offered");
            Functions.DeclineCallout();
            // Three seconds let LSPDFR log the decline and let the callout run its cleanup.
            Game.RunFor(3000);
            Assert.True(Shown("callout", "declined: " + name));
            Assert.False(Functions.IsCalloutRunning());
            Assert.Equal(SharedVars.dlCallouts.NONE, SharedVars.CurrentdlCalloutRunning);
            // The constructor cleared the world, so any blip, vehicle or kept ped found here came
            // from the declined call.
            Assert.Empty(World.GetAllBlips());
            Assert.Empty(World.GetAllVehicles());
            // The player is left out because the player is always persistent.
            Assert.DoesNotContain(World.GetAllPeds(), p => p != Player && p.IsPersistent);
        }
    }
}
