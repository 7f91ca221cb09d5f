/*
 * Runs the torsaNex and County Callouts plugins against the simulated game and drives them from a
 * script on standard input. Main can set the LSPDFR version from "--lspdfr". It then starts the
 * torsaNex fiber, initializes County Callouts, runs one frame, and reads commands. Each command
 * goes through Run, which calls the LSPDFR Functions or changes the world and usually advances one
 * frame. A failing command prints "! message" and the loop goes on. The loop stops at "quit" or at
 * the end of input.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;

namespace CountyCallsHost
{
    // Does the hosts' part: starts torsaNex as RAGE Plugin Hook does, loads County Callouts as LSPDFR does,
    // then plays the game from standard input, one command a line.
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Relative file paths then resolve from the executable's folder rather than from the
            // folder the host was started in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The argument after "--lspdfr" is parsed as a Version. If the flag is the last
            // argument, it is ignored. A malformed version throws out of Main, because this runs
            // outside the command loop's try.
            int v = Array.IndexOf(args, "--lspdfr");
            if (v >= 0 && v + 1 < args.Length) Functions.SetVersion(new Version(args[v + 1]));

            GameFiber.StartNew(torsaNex.EntryPoint.Main, "torsaNex");
            new CountyCalls.Main().Initialize();
            // Gives the fibers started above a frame before the first command is read.
            Game.RunFrame();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Everything after the first '#' is dropped, so "callout AnimalHit # note" becomes
                // "callout AnimalHit" and no argument can contain '#'.
                line = line.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                // Echoes the command so the output shows which command produced the lines that
                // follow it.
                Console.WriteLine("> " + line);
                if (line == "quit") break;
                // A missing argument raises an IndexOutOfRangeException on c[1] or c[2]. That
                // exception is caught and printed like any other, and the next line is read.
                try { Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
            }
        }

        /// <summary>
        /// Commands that return instead of break (callout, peds, wait, unknown) skip the closing
        /// Game.RunFrame.
        /// </summary>
        static void Run(string[] c)
        {
            Ped player = Game.LocalPlayer.Character;
            switch (c[0])
            {
                case "duty": Functions.SetOnDuty(true); break;
                case "offduty": Functions.SetOnDuty(false); break;
                case "callout":
                    // Remembers how many lines already exist, so only "[callout]" lines printed
                    // after this start end the wait.
                    int seen = Game.Lines.Count;
                    Functions.StartCallout(c[1]);
                    Game.RunFrame();
                    // Runs frames until any "[callout]" line appears or 10000 ms of game time
                    // pass, whichever comes first.
                    RunWhile(() => !Game.Lines.Skip(seen).Any(l => l.StartsWith("[callout]")), 10000);
                    return;
                case "accept": Functions.AcceptCallout(); break;
                case "decline": Functions.DeclineCallout(); break;
                case "endcallout": Functions.StopCurrentCallout(); break;
                case "goto":
                    if (c[1] == "callout") player.Position = Functions.GetCalloutPosition(Functions.GetCurrentCallout());
                    else if (c[1] == "ped")
                    {
                        // Places the player `metres` from the ped, on the horizontal line from the
                        // ped toward the player, at the ped's height. Example: player at (10, 0),
                        // ped at (0, 0), metres 1.5 gives away (10, 0, 0), unit (1, 0, 0), and a
                        // new position (1.5, 0, ped Z). Closer than 0.01 m, the direction falls
                        // back to +Y.
                        Ped ped = Find(c[2]);
                        float metres = c.Length > 3 ? Number(c[3]) : 1.5f;
                        Vector3 away = player.Position - ped.Position;
                        away.Z = 0f;
                        player.Position = ped.Position + (away.Length() > 0.01f ? away / away.Length() : new Vector3(0f, 1f, 0f)) * metres;
                    }
                    else player.Position = new Vector3(Number(c[1]), Number(c[2]), Number(c[3]));
                    break;
                case "peds":
                    // Lists only existing peds within 150 m of the player, nearest first. The
                    // printed handle is what "goto ped", "arrest" and "kill" accept.
                    foreach (Ped p in World.GetAllPeds().Where(p => p.Exists() && p.DistanceTo(player) < 150f).OrderBy(p => p.DistanceTo(player)))
                    {
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} ({2:0.0}, {3:0.0}, {4:0.0}) h={5:0} {6}{7}{8}{9}{10} task={11}",
                            p.Handle, p.Model.Name, p.Position.X, p.Position.Y, p.Position.Z, p.Heading, p.IsAlive ? "alive" : "dead",
                            Functions.IsPedACop(p) ? " cop" : "", Functions.IsPedStoppedByPlayer(p) ? " stopped" : "",
                            Functions.IsPedArrested(p) ? " arrested" : "", p.IsInAnyVehicle(false) ? " in-vehicle" : "", p.Tasks.CurrentTaskName));
                    }
                    return;
                // Key names are case-insensitive, so "key end" gives Keys.End. An unknown name
                // throws ArgumentException, which the loop prints.
                case "key": Game.PressKey((Keys)Enum.Parse(typeof(Keys), c[1], true)); break;
                // Returns directly because RunFor has already advanced time. Any fraction of the
                // millisecond count is truncated.
                case "wait": Game.RunFor((int)Number(c[1])); return;
                // Without a handle, the target is the nearest living non-player ped. If there is
                // none, First throws InvalidOperationException.
                case "arrest": Functions.ArrestPed(c.Length > 1 ? Find(c[1]) : Nearest()); break;
                case "kill": (c.Length > 1 ? Find(c[1]) : Nearest()).Health = 0; break;
                case "pullover": Functions.SetPlayerPerformingPullover(true); break;
                case "endpullover": Functions.SetPlayerPerformingPullover(false); break;
                default: Console.WriteLine("! unknown command: " + c[0]); return;
            }
            Game.RunFrame();
        }

        /// <summary>
        /// Stops as soon as the condition turns false, or once maxMs of game time have passed.
        /// </summary>
        static void RunWhile(Func<bool> condition, int maxMs)
        {
            uint end = Game.GameTime + (uint)maxMs;
            while (condition() && Game.GameTime < end) Game.RunFrame();
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same whatever the machine's locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Matches the handle's decimal text as the "peds" command prints it. If nothing matches,
        /// it throws InvalidOperationException.
        /// </summary>
        static Ped Find(string id) => World.GetAllPeds().First(p => p.Exists() && p.Handle.ToString() == id);

        static Ped Nearest() => World.GetAllPeds().Where(p => p.Exists() && !p.IsPlayer && p.IsAlive)
            .OrderBy(p => p.DistanceTo(Game.LocalPlayer.Character)).First();
    }
}
