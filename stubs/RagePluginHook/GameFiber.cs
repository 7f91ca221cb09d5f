// Stand-in for RAGE Plugin Hook: GameFiber, a cooperative scheduler on simulated game time (not the real SDK).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rage
{
    /// <summary>
    /// Each fiber here runs on its own background thread, and RunDue hands control to one fiber at
    /// a time through two semaphores. In RAGE Plugin Hook, fibers run on the game's own thread
    /// instead.
    /// </summary>
    public sealed class GameFiber
    {
        static readonly object sync = new object();
        static readonly List<GameFiber> fibers = new List<GameFiber>();
        [ThreadStatic] static GameFiber current;
        internal static bool InFrame;

        readonly ThreadStart start;
        readonly SemaphoreSlim resume = new SemaphoreSlim(0);
        readonly SemaphoreSlim paused = new SemaphoreSlim(0);
        readonly Thread thread;
        uint wakeTime;
        volatile bool alive = true;

        public string Name { get; set; }
        public bool IsAlive => alive;
        public static bool CanSleepNow => current != null;

        GameFiber(ThreadStart start, string name)
        {
            this.start = start;
            Name = name ?? "GameFiber";
            thread = new Thread(Body) { IsBackground = true, Name = Name };
        }

        public static GameFiber StartNew(ThreadStart start, string name = null)
        {
            var f = new GameFiber(start, name);
            f.Start();
            return f;
        }

        void Start()
        {
            wakeTime = Game.GameTime + 1;
            lock (sync) fibers.Add(this);
            thread.Start();
        }

        void Body()
        {
            current = this;
            resume.Wait();
            try { start(); }
            catch (ThreadAbortException) { return; } // process shutting down
            catch (Exception e)
            {
                var at = e.StackTrace?.Split('\n')[0].Trim();
                Game.LogTrivial($"GameFiber \"{Name}\" crashed: {e.GetType().FullName}: {e.Message} {at}");
            }
            alive = false;
            lock (sync) fibers.Remove(this);
            paused.Release();
        }

        // Runs every fiber due at the current game time, one at a time (called by Game.RunFrame).
        internal static void RunDue()
        {
            List<GameFiber> due;
            lock (sync) due = fibers.FindAll(f => f.wakeTime <= Game.GameTime);
            foreach (var f in due)
            {
                if (!f.alive) continue;
                f.resume.Release();
                f.paused.Wait();
            }
        }

        public static void Yield() => Wait(0);

        public static void Sleep(int ms) => Wait(ms);

        public static void Wait(int ms)
        {
            var f = current;
            uint target = Game.GameTime + (uint)Math.Max(ms, 1);
            if (f == null)
            {
                if (InFrame) throw new InvalidOperationException("GameFiber.Wait/Yield called outside a fiber while a frame is running.");
                while (Game.GameTime < target) Game.RunFrame();
                return;
            }
            f.wakeTime = target;
            f.Pause();
        }

        void Pause()
        {
            paused.Release();
            resume.Wait();
        }
    }
}
