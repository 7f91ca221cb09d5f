// Stand-in for LSPD First Response: Functions - ped states (cop, stopped, arrested, contraband) and pursuits (not the real LSPDFR).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LSPD_First_Response.Engine.Scripting.Entities;
using Rage;

namespace LSPD_First_Response.Mod.API
{
    public static partial class Functions
    {
        sealed class PedState
        {
            public bool Cop, Stopped, Arrested, CantBeArrestedByPlayer;
            public readonly List<(ContrabandType Type, string Description)> Contraband = new List<(ContrabandType, string)>();
            public readonly PedPursuitAttributes PursuitAttributes = new PedPursuitAttributes();
        }

        sealed class Pursuit
        {
            public readonly List<Ped> Suspects = new List<Ped>(), Cops = new List<Ped>();
            public bool ForcedEnd, ActiveForPlayer, CopsCanJoin, CalledIn;
            public readonly LHandle Handle;
            public Pursuit() { Handle = new LHandle(this); }

            public bool IsFree(Ped p) => p.Exists() && p.IsAlive && !IsPedArrested(p);
            public bool Running => !ForcedEnd && Suspects.Any(IsFree);
        }

        static readonly ConditionalWeakTable<Ped, PedState> states = new ConditionalWeakTable<Ped, PedState>();
        static readonly List<Pursuit> pursuits = new List<Pursuit>();

        static PedState State(Ped ped) => ped.Exists() ? states.GetValue(ped, _ => new PedState()) : null;
        static bool Ask(Ped ped, System.Func<PedState, bool> what) => ped.Exists() && states.TryGetValue(ped, out var s) && what(s);

        // Ped states
        public static void SetPedAsCop(Ped ped) { var s = State(ped); if (s != null) s.Cop = true; }
        public static bool IsPedACop(Ped ped) => Ask(ped, s => s.Cop);
        public static void SetPedAsStopped(Ped ped, bool stopped) { var s = State(ped); if (s != null) s.Stopped = stopped; }
        public static bool IsPedStoppedByPlayer(Ped ped) => Ask(ped, s => s.Stopped);
        public static bool IsPedArrested(Ped ped) => Ask(ped, s => s.Arrested);
        /// <summary>
        /// Always false in this stub, whatever the ped's state, where LSPDFR reports whether the
        /// ped is being arrested.
        /// </summary>
        public static bool IsPedGettingArrested(Ped ped) => false;
        public static void SetPedCantBeArrestedByPlayer(Ped ped, bool value) { var s = State(ped); if (s != null) s.CantBeArrestedByPlayer = value; }
        public static void AddPedContraband(Ped ped, ContrabandType type, string description) => State(ped)?.Contraband.Add((type, description));
        public static PedPursuitAttributes GetPedPursuitAttributes(Ped ped) => State(ped)?.PursuitAttributes;
        /// <summary>
        /// Fixed false here, as is IsPlayerArresting below; LSPDFR reports the player's actual grab
        /// and arrest state.
        /// </summary>
        public static bool IsPlayerGrabbingAnyPed() => false;
        public static bool IsPlayerArresting() => false;

        // Pursuits: one runs while any of its suspects exists, is alive and is not arrested.
        public static LHandle CreatePursuit()
        {
            var p = new Pursuit();
            lock (pursuits)
            {
                pursuits.RemoveAll(o => o.ForcedEnd || (o.Suspects.Count > 0 && !o.Running));
                pursuits.Add(p);
            }
            return p.Handle;
        }

        static Pursuit Of(LHandle h) => h?.Target as Pursuit;

        public static void AddPedToPursuit(LHandle pursuit, Ped ped) { var p = Of(pursuit); if (p != null && ped.Exists() && !p.Suspects.Contains(ped)) p.Suspects.Add(ped); }
        public static void AddCopToPursuit(LHandle pursuit, Ped ped) { var p = Of(pursuit); if (p != null && ped.Exists() && !p.Cops.Contains(ped)) p.Cops.Add(ped); }
        public static void SetPursuitIsActiveForPlayer(LHandle pursuit, bool active) { var p = Of(pursuit); if (p != null) p.ActiveForPlayer = active; }
        public static void SetPursuitCopsCanJoin(LHandle pursuit, bool canJoin) { var p = Of(pursuit); if (p != null) p.CopsCanJoin = canJoin; }
        public static void SetPursuitAsCalledIn(LHandle pursuit) { var p = Of(pursuit); if (p != null) p.CalledIn = true; }
        public static bool IsPursuitStillRunning(LHandle pursuit) => Of(pursuit)?.Running == true;
        public static void ForceEndPursuit(LHandle pursuit) { var p = Of(pursuit); if (p != null) p.ForcedEnd = true; }

        public static LHandle GetActivePursuit()
        {
            lock (pursuits) return pursuits.Where(p => p.Running).Select(p => p.Handle).FirstOrDefault();
        }

        public static bool IsPedInPursuit(Ped ped)
        {
            lock (pursuits) return pursuits.Any(p => p.Running && p.Suspects.Contains(ped) && p.IsFree(ped));
        }

        // Host side
        public static void ArrestPed(Ped ped)
        {
            var s = State(ped);
            if (s != null && ped.IsAlive && !s.CantBeArrestedByPlayer) s.Arrested = true;
        }
    }
}
