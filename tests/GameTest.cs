/*
 * Boots the game once for every test in the "Game" collection, and resets it before each test. The
 * GameTest constructor stops any running callout and lets time pass. It then clears the world and
 * resets torsaNex's static counters and flags by reflection. Finally it clears the printed lines,
 * so each test sees only its own output. Helpers advance game time, move the player, and search
 * lines by their "[tag] " prefix. Offer, Accept and AssertEnded give the start-to-end flow the
 * callout tests share. Parallel runs are disabled because all of this is global static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using torsaNex;
using torsaNex.SystemLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CountyCalls.Tests
{
    // The game as the host example starts it: torsaNex as RPH does, County Callouts as LSPDFR does, then on duty.
    public sealed class GameFixture
    {
        /// <summary>
        /// Every test starts with the player placed here.
        /// </summary>
        public static readonly Vector3 Start = new Vector3(1853.3f, 3686.6f, 34.3f);
        public IReadOnlyList<string> StartupLines { get; }

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Removes XML files left in that folder by an earlier run. The folder must exist, or
            // GetFiles throws DirectoryNotFoundException and the whole collection fails.
            foreach (var f in Directory.GetFiles("Plugins/LSPDFR/QualeTix", "*.xml")) File.Delete(f);
            GameFiber.StartNew(torsaNex.EntryPoint.Main, "torsaNex");
            new CountyCalls.Main().Initialize();
            Functions.SetOnDuty(true);
            Game.RunFor(5000);
            // Holds what Game.Lines gave after 5000 ms of startup, before the first test clears
            // the lines.
            StartupLines = Game.Lines;
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    [Collection("Game")]
    public abstract class GameTest
    {
        protected readonly GameFixture Fixture;
        protected static Ped Player => Game.LocalPlayer.Character;

        protected GameTest(GameFixture fixture)
        {
            Fixture = fixture;
            // A callout left running by the previous test is stopped, and 6000 ms then pass.
            // Whatever its fibers still do after the stop happens here rather than during the next
            // test.
            if (Functions.IsCalloutRunning()) Functions.StopCurrentCallout();
            Game.RunFor(6000);
            World.Clear();
            Player.Position = GameFixture.Start;
            Functions.SetPlayerPerformingPullover(false);
            // Resets every non-public static field ending in "_TimesCalled" to 0, and
            // LastCallAttempt to null. If LastCallAttempt were renamed, GetField would return null
            // and this constructor would throw.
            foreach (var f in typeof(dlSystem).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.EndsWith("_TimesCalled")))
                f.SetValue(null, 0);
            typeof(dlSystem).GetField("LastCallAttempt", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            dlSystem.IsCurrentlyInteracting = dlSystem.BlockHelpMessages = dlSystem.DidCallCrash = dlSystem.WasInside = false;
            SharedVars.LastCalloutRunning = SharedVars.dlCallouts.NONE;
            dlSystem.InteractionMenu.Visible = false;
            Game.RunFrame();
            // Clears the lines so Lines and Shown see only output produced during this test.
            Game.ClearLines();
        }

        /// <summary>
        /// The trailing space keeps "[callout]" from also matching a longer tag that starts the
        /// same way.
        /// </summary>
        protected static IEnumerable<string> Lines(string tag) => Game.Lines.Where(l => l.StartsWith("[" + tag + "] "));

        protected static bool Shown(string tag, string text) => Lines(tag).Any(l => l.Contains(text));

        protected static void RunUntil(Func<bool> done, int maxMs)
        {
            uint end = Game.GameTime + (uint)maxMs;
            while (!done() && Game.GameTime < end) Game.RunFrame();
        }

        protected static void Press(Keys key)
        {
            Game.PressKey(key);
            Game.RunFrame();
        }

        // The player walks up to the ped and stops that far from it.
        protected static void GoTo(Ped ped, float metres)
        {
            Vector3 away = Player.Position - ped.Position;
            away.Z = 0f;
            Player.Position = ped.Position + (away.Length() > 0.01f ? away / away.Length() : new Vector3(0f, 1f, 0f)) * metres;
            Game.RunFrame();
        }

        // Starts the callout and runs until LSPDFR offers it; false when it was dropped.
        protected static bool Offer(string name)
        {
            // Remembers the line count so that only an "offered" or "dropped" line printed after
            // this start ends the wait. Shown then searches all lines printed since the
            // constructor cleared them.
            int seen = Game.Lines.Count;
            Functions.StartCallout(name);
            RunUntil(() => Game.Lines.Skip(seen).Any(l => l.StartsWith("[callout] offered") || l.StartsWith("[callout] dropped")), 10000);
            return Shown("callout", "offered");
        }

        protected static void Accept(string name)
        {
            Assert.True(Offer(name), name + " was not offered");
            Functions.AcceptCallout();
            // Runs 100 ms so the "accepted" line and the dispatch notification have been printed
            // before they are checked.
            Game.RunFor(100);
            Assert.True(Shown("callout", "accepted: " + name));
            Assert.Contains(Lines("notification"), l => l.Contains("[Dispatch]"));
        }

        protected static void GoToCallout()
        {
            Player.Position = Functions.GetCalloutPosition(Functions.GetCurrentCallout());
            // After the teleport, 1000 ms give the callout's processing time to react to the
            // player's arrival.
            Game.RunFor(1000);
        }

        // The call is over: Code 4 sent once, LSPDFR no longer runs it, torsaNex's slots are free.
        protected static void AssertEnded(string name)
        {
            // Waits up to 30000 ms of game time for LSPDFR to stop running the callout. The next
            // 100 ms let any closing lines print.
            RunUntil(() => !Functions.IsCalloutRunning(), 30000);
            Game.RunFor(100);
            Assert.True(Shown("callout", "ended: " + name), name + " did not end");
            // Assert.Single requires exactly one "CODE 4" notification over the whole test, so a
            // second Code 4 fails as well as a missing one.
            Assert.Single(Lines("notification"), l => l.Contains("CODE 4"));
            Assert.False(Functions.IsCalloutRunning());
            Assert.Equal(SharedVars.dlCallouts.NONE, SharedVars.CurrentdlCalloutRunning);
            Assert.False(SharedVars.dlBlip_Sus1.Exists());
        }
    }
}
