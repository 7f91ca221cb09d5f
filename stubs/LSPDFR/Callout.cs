// Stand-in for LSPD First Response: the Callout base class, CalloutInfo, and how a started callout runs (not the real LSPDFR).
using System;
using System.Collections.Generic;
using LSPD_First_Response.Mod.API;
using Rage;

namespace LSPD_First_Response.Mod.Callouts
{
    public enum CalloutProbability { VeryLow, Low, Medium, High, VeryHigh }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CalloutInfoAttribute : Attribute
    {
        public CalloutInfoAttribute(string name, CalloutProbability probability) { Name = name; Probability = probability; }
        public string Name { get; }
        public CalloutProbability Probability { get; }
    }

    public abstract class Callout
    {
        enum Stage { Created, Displayed, Accepted, Finished }

        internal static Callout Current;   // the callout being displayed or run

        readonly List<KeyValuePair<float, Vector3>> minimumDistances = new List<KeyValuePair<float, Vector3>>();
        Blip areaBlip;
        Stage stage;
        bool? answer;   // the player's choice: accept (true) or decline (false)

        protected Callout() { Handle = new LHandle(this); }

        internal LHandle Handle { get; }
        internal string Name => GetType().Name;

        public string CalloutMessage { get; set; }
        public string CalloutAdvisory { get; set; }
        public Vector3 CalloutPosition { get; set; }

        public void ShowCalloutAreaBlipBeforeAccepting(Vector3 position, float radius)
        {
            if (areaBlip.Exists()) areaBlip.Delete();
            areaBlip = new Blip(position, radius);
        }

        public void AddMinimumDistanceCheck(float minimumDistance, Vector3 position)
            => minimumDistances.Add(new KeyValuePair<float, Vector3>(minimumDistance, position));

        public virtual bool OnBeforeCalloutDisplayed()
        {
            var player = Game.LocalPlayer.Character;
            foreach (var check in minimumDistances)
                if (player.Exists() && player.DistanceTo(check.Value) < check.Key) return false;
            return true;
        }

        public virtual bool OnCalloutAccepted() => true;
        public virtual void OnCalloutNotAccepted() => Finish("declined");
        public virtual void Process() { }
        public virtual void End() => Finish("ended");

        internal static void Start(Callout c)
        {
            Current = c;
            GameFiber.StartNew(c.Run, "Callout " + c.Name);
        }

        // The host's answer to the displayed callout; false when no callout is waiting for one.
        internal static bool Answer(bool accept)
        {
            var c = Current;
            if (c == null || c.stage != Stage.Displayed || c.answer != null) return false;
            c.answer = accept;
            return true;
        }

        // LSPDFR ends the callout itself (StopCurrentCallout): the callout's End(), then it is over even if End() skipped base.End().
        internal void Stop()
        {
            try { End(); }
            catch (Exception e) when (!IsFiberAbort(e)) { LogCrash(e); }
            Finish("ended");
        }

        void Run()
        {
            try
            {
                if (stage == Stage.Finished) return;   // stopped before it was shown
                if (!OnBeforeCalloutDisplayed()) { Finish("dropped"); return; }
                if (stage == Stage.Finished) return;
                stage = Stage.Displayed;
                Game.Print("callout", $"offered: {CalloutMessage} | {CalloutAdvisory} | {CalloutPosition}");
                while (stage == Stage.Displayed && answer == null) GameFiber.Yield();
                if (stage != Stage.Displayed) return;
                if (answer == false)
                {
                    OnCalloutNotAccepted();
                    Finish("declined");
                    return;
                }
                stage = Stage.Accepted;
                Game.Print("callout", "accepted: " + Name);
                if (!OnCalloutAccepted()) { End(); Finish("ended"); return; }
                while (stage == Stage.Accepted)
                {
                    GameFiber.Yield();
                    if (stage == Stage.Accepted) Process();
                }
            }
            catch (Exception e) when (!IsFiberAbort(e)) { LogCrash(e); }
            finally { Finish(null); }
        }

        internal void Finish(string what)
        {
            if (stage == Stage.Finished) return;
            stage = Stage.Finished;
            if (what != null) Game.Print("callout", what + ": " + Name);
            if (areaBlip.Exists()) areaBlip.Delete();
            if (Current == this) Current = null;
        }

        void LogCrash(Exception e)
        {
            var at = e.StackTrace?.Split('\n')[0].Trim();
            Game.LogTrivial($"LSPDFR: callout {Name} crashed: {e.GetType().FullName}: {e.Message} {at}");
        }

        // The process shutting down aborts the fibers' threads; that is no crash.
        static bool IsFiberAbort(Exception e) => e is System.Threading.ThreadAbortException;
    }
}
