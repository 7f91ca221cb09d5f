// Stand-in for LSPD First Response: Functions - duty, version, plugins, callouts, scanner and backup (not the real LSPDFR).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LSPD_First_Response.Mod.Callouts;
using Rage;

namespace LSPD_First_Response.Mod.API
{
    public static partial class Functions
    {
        public delegate void OnDutyStateChangedEventHandler(bool onDuty);
        public static event OnDutyStateChangedEventHandler OnOnDutyStateChanged;

        static readonly List<Type> callouts = new List<Type>();
        static readonly Random random = new Random();
        static Version version = new Version(0, 4, 9);
        static bool pullover, isOnDuty;

        public static Version GetVersion() => version;
        public static Assembly[] GetAllUserPlugins() => Plugin.Loaded;

        // Callouts
        public static void RegisterCallout(Type type)
        {
            if (!typeof(Callout).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException(type + " is not a callout.", nameof(type));
            lock (callouts) if (!callouts.Contains(type)) callouts.Add(type);
        }

        // name: the class name, the CalloutInfo name, or "Random".
        public static void StartCallout(string name)
        {
            if (Callout.Current != null)
            {
                Game.Print("callout", $"not started: {name} ({Callout.Current.Name} is running)");
                return;
            }
            Type type;
            lock (callouts)
                type = string.Equals(name, "Random", StringComparison.OrdinalIgnoreCase)
                    ? (callouts.Count == 0 ? null : callouts[random.Next(callouts.Count)])
                    : callouts.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(t.GetCustomAttribute<CalloutInfoAttribute>()?.Name, name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                Game.Print("callout", "not found: " + name);
                return;
            }
            Callout c;
            try { c = (Callout)Activator.CreateInstance(type); }
            catch (TargetInvocationException e)
            {
                Game.LogTrivial($"LSPDFR: callout {type.Name} could not be created: {e.InnerException?.GetType().FullName}: {e.InnerException?.Message}");
                return;
            }
            Callout.Start(c);
        }

        public static LHandle GetCurrentCallout() => Callout.Current?.Handle;
        public static string GetCalloutName(LHandle handle) => (handle?.Target as Callout)?.Name;
        public static bool IsCalloutRunning() => Callout.Current != null;
        public static void StopCurrentCallout() => Callout.Current?.Stop();

        // Scanner, radio and backup
        public static void PlayScannerAudio(string audio) => Game.Print("scanner", audio);
        /// <summary>
        /// Prints the audio name and position instead of playing the scanner sound as LSPDFR does.
        /// </summary>
        public static void PlayScannerAudioUsingPosition(string audio, Vector3 position) => Game.Print("scanner", $"{audio} @ {position}");

        public static EPoliceRadioAction GetPlayerRadioAction()
        {
            var player = Game.LocalPlayer.Character;
            if (!player.Exists()) return EPoliceRadioAction.None;
            return player.IsInAnyVehicle(false) ? EPoliceRadioAction.Vehicle : EPoliceRadioAction.Shoulder;
        }

        /// <summary>
        /// The duration is ignored and no radio animation plays; the action is only printed.
        /// </summary>
        public static void PlayPlayerRadioAction(EPoliceRadioAction action, int duration) => Game.Print("scanner", "radio: " + action);

        /// <summary>
        /// No backup units spawn in this stub; the request is only printed.
        /// </summary>
        public static void RequestBackup(Vector3 position, EBackupResponseType responseType, EBackupUnitType unitType)
            => Game.Print("backup", $"{unitType} {responseType} to {position}");

        public static bool IsPlayerPerformingPullover() => pullover;

        // Host side
        public static void SetVersion(Version v) => version = v ?? throw new ArgumentNullException(nameof(v));

        // Raised only when the duty state changes.
        public static void SetOnDuty(bool onDuty)
        {
            if (onDuty == isOnDuty) return;
            isOnDuty = onDuty;
            var handlers = OnOnDutyStateChanged;
            if (handlers != null) GameFiber.StartNew(() => handlers(onDuty), "OnOnDutyStateChanged");
        }

        public static void AcceptCallout() { if (!Callout.Answer(true)) Game.Print("callout", "no callout is displayed"); }
        public static void DeclineCallout() { if (!Callout.Answer(false)) Game.Print("callout", "no callout is displayed"); }

        public static void SetPlayerPerformingPullover(bool on) => pullover = on;

        public static Vector3 GetCalloutPosition(LHandle handle) => (handle?.Target as Callout)?.CalloutPosition ?? Vector3.Zero;
    }
}
