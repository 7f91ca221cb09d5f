// Stand-in for RAGE Plugin Hook: Game (time, frames, keys, printed output) and the Player (not the real SDK).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Rage
{
    public class GraphicsEventArgs : EventArgs { }

    public class Player
    {
        internal Player() { }
        public Ped Character { get; internal set; }
    }

    public static class Game
    {
        static readonly object sync = new object();
        static readonly List<string> lines = new List<string>();
        static readonly HashSet<Keys> pressed = new HashSet<Keys>(), down = new HashSet<Keys>();
        static uint time;
        static HashSet<string> drawnLastFrame = new HashSet<string>(), drawnThisFrame = new HashSet<string>();

        public static Player LocalPlayer { get; } = new Player();
        public static uint GameTime => time;
        public static event EventHandler<GraphicsEventArgs> FrameRender;

        static Game() => World.ResetPlayer();

        public static void LogTrivial(string text) => Print("log", text);
        public static void DisplayNotification(string text) => Print("notification", text);
        public static void DisplayHelp(string text) => PrintChanged("help", text);
        public static void DisplaySubtitle(string text) => Print("subtitle", text);

        public static bool IsKeyDown(Keys key) { lock (sync) return down.Contains(key); }
        /// <summary>
        /// Same as IsKeyDown here: true only during the frame after PressKey, where RAGE Plugin
        /// Hook reports a key held down right now on every frame it is held.
        /// </summary>
        public static bool IsKeyDownRightNow(Keys key) { lock (sync) return down.Contains(key); }

        /// <summary>
        /// No controller is ever connected in this stub, so controller buttons always read as up.
        /// </summary>
        public static bool IsControllerConnected => false;
        public static bool IsControllerButtonDown(ControllerButtons button) => false;
        public static bool IsControllerButtonDownRightNow(ControllerButtons button) => false;

        public static void FadeScreenOut(int milliseconds) => FadeScreenOut(milliseconds, false);
        public static void FadeScreenIn(int milliseconds) => FadeScreenIn(milliseconds, false);
        /// <summary>
        /// Nothing fades here; the call only waits when asked to and a fiber can sleep.
        /// </summary>
        public static void FadeScreenOut(int milliseconds, bool waitForCompletion) { if (waitForCompletion && GameFiber.CanSleepNow) GameFiber.Wait(milliseconds); }
        public static void FadeScreenIn(int milliseconds, bool waitForCompletion) { if (waitForCompletion && GameFiber.CanSleepNow) GameFiber.Wait(milliseconds); }

        // Nothing in this world fights by itself, so relationships change nothing.
        public static void SetRelationshipBetweenRelationshipGroups(RelationshipGroup from, RelationshipGroup to, Relationship relationship) { }

        // GTA V's name hash (Jenkins one-at-a-time over the lower-case name).
        public static uint GetHashKey(string name)
        {
            uint h = 0;
            foreach (char c in name.ToLowerInvariant()) { h += c; h += h << 10; h ^= h >> 6; }
            h += h << 3; h ^= h >> 11; h += h << 15;
            return h;
        }

        // host / test side
        public static void Print(string tag, string text)
        {
            var line = $"[{tag}] {text}";
            lock (sync)
            {
                lines.Add(line);
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        // For what the game redraws every frame (help, timer bars): prints it unless it was drawn the frame before.
        public static void PrintChanged(string tag, string text)
        {
            lock (sync)
                if (!drawnThisFrame.Add(tag + text) || drawnLastFrame.Contains(tag + text)) return;
            Print(tag, text);
        }

        public static IReadOnlyList<string> Lines { get { lock (sync) return lines.ToArray(); } }

        public static void ClearLines() { lock (sync) { lines.Clear(); drawnLastFrame.Clear(); } }

        public static void PressKey(Keys key) { lock (sync) pressed.Add(key); }

        public static void RunFrame()
        {
            if (GameFiber.InFrame) throw new InvalidOperationException("Game.RunFrame called while a frame is running.");
            GameFiber.InFrame = true;
            try
            {
                lock (sync) { down.Clear(); down.UnionWith(pressed); pressed.Clear(); }
                time += 16;
                GameFiber.RunDue();
                var handlers = FrameRender;
                if (handlers != null)
                    foreach (EventHandler<GraphicsEventArgs> h in handlers.GetInvocationList())
                    {
                        try { h(null, new GraphicsEventArgs()); }
                        catch (Exception e) { LogTrivial($"FrameRender handler crashed: {e.GetType().FullName}: {e.Message}"); }
                    }
                lock (sync) { drawnLastFrame = drawnThisFrame; drawnThisFrame = new HashSet<string>(); }
            }
            finally
            {
                lock (sync) down.Clear();
                GameFiber.InFrame = false;
            }
        }

        public static void RunFor(int ms)
        {
            uint end = time + (uint)Math.Max(ms, 0);
            while (time < end) RunFrame();
        }
    }
}
