using Rage;
using System.Resources;
using System.Runtime.CompilerServices;

namespace torsaNex.SystemLibrary
{

    /// <summary>
    /// Per-Ped properties kept beside the game's Ped. An entry lives as long as its Ped object, and
    /// keys go by object reference, not handle.
    /// </summary>
    public static class PedExtensions
    {
        // Store arbitrary properties for any Ped instance? Similar to methods available to CalloutInfo
        // https://rage.readthedocs.io/en/latest/LSPDFR/Callouts/index.html#methods-and-properties


        // Story time: Extending World members wasn't able to be done on instance only. It's effectively a static class so is able to only return single values,
        // not ones changed for the instance of it that we were calling. So a ConditionalWeakTable was considered since it is binded to a reference type, with a key and value.
        // When the key is finalized or is garbage collected, the value is also respectively garbage collected aswell. This is the exact type of solution we needed
        // that also allowed us to not have to modify other parts of the project just to make it work.

        // Private class for our properties
        private class PedProperties
        {
            /// <summary>
            /// 0 for a ped never set. Any int is stored.
            /// </summary>
            public int Attitude { get; set; }

            /// <summary>
            /// Stored as an int matching Mental's positions.
            /// </summary>
            public int MentalState { get; set; }

            public int Aggravation { get; set; }

            // PA specific
            public PedExtensions.PedType Type { get; set; }
            public bool IsVisiblyInjured { get; set; }

            // PA: Specific type of injury to show
            public int VisualInjuryType { get; set; }

            // PA: Cooldowns for PA specialised
            public bool ShouldFacePlayer { get; set; }
            public bool IsInteracting { get; set; }
            public bool GeneratedResponses { get; set; }
            public bool GeneratedPersonality { get; set; }
            public int FaceCooldown { get; set; }
            public int ShoutCooldown { get; set; }
        }

        // Create our set of properties to get values bound to a Ped
        private static readonly ConditionalWeakTable<Ped, PedProperties> _props = new ConditionalWeakTable<Ped, PedProperties>();

        // Enum for the different ped types
        public enum PedType
        {
            /// <summary>
            /// Civilian is value 0, the type of a ped never set.
            /// </summary>
            Civilian,
            Criminal,
            Police,
            EMS,
            Gang,
            CalloutWitness,
            CalloutSuspect,
            CalloutBackup
        }
        public enum Mental
        {
            /// <summary>
            /// Sober is 0, the state of a ped never set. Reordering Mental changes what stored ints
            /// mean.
            /// </summary>
            Sober,
            Drunk,
            High,
            Tweaked
            
        }

        // Beginning of Pedxtensions

        // PA: ShouldFacePlayer -- setter and getter
        public static bool GetShouldFacePlayer(this Ped ped)
        {
            // GetOrCreateValue means getters also add an entry; an untouched ped reads as false, 0
            // or Civilian.
            return _props.GetOrCreateValue(ped).ShouldFacePlayer;
        }
        public static void SetShouldFacePlayer(this Ped ped, bool value)
        {
            _props.GetOrCreateValue(ped).ShouldFacePlayer = value;
        }

        // PA: IsVisiblyInjured -- setter and getter
        public static bool GetIsVisiblyInjured(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).IsVisiblyInjured;
        }
        public static void SetIsVisiblyInjured(this Ped ped, bool value)
        {
            _props.GetOrCreateValue(ped).IsVisiblyInjured = value;
        }

        // PA: VisualInjuryType -- setter and getter
        public static int GetVisualInjuryType(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).VisualInjuryType;
        }
        public static void SetVisualInjuryType(this Ped ped, int value)
        {
            _props.GetOrCreateValue(ped).VisualInjuryType = value;
        }

        // PA: IsInteracting -- setter and getter
        public static bool GetIsInteracting(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).IsInteracting;
        }
        public static void SetIsInteracting(this Ped ped, bool value)
        {
            _props.GetOrCreateValue(ped).IsInteracting = value;
        }

        // PA: GeneratedResponses -- setter and getter
        public static bool GetGeneratedResponses(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).GeneratedResponses;
        }
        public static void SetGeneratedResponses(this Ped ped, bool value)
        {
            _props.GetOrCreateValue(ped).GeneratedResponses = value;
        }

        // PA: GeneratedPersonality -- setter and getter
        public static bool GetGeneratedPersonality(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).GeneratedPersonality;
        }
        public static void SetGeneratedPersonality(this Ped ped, bool value)
        {
            _props.GetOrCreateValue(ped).GeneratedPersonality = value;
        }

        // PA: FaceCooldown -- setter and getter
        public static int GetFaceCooldown(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).FaceCooldown;
        }
        public static void SetFaceCooldown(this Ped ped, int value)
        {
            _props.GetOrCreateValue(ped).FaceCooldown = value;
        }

        // PA: ShoutCooldown -- setter and getter
        public static int GetShoutCooldown(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).ShoutCooldown;
        }
        public static void SetShoutCooldown(this Ped ped, int value)
        {
            _props.GetOrCreateValue(ped).ShoutCooldown = value;
        }

        // PA: PedType -- setter and getter
        public static PedType GetPedType(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).Type;
        }
        public static void SetPedTypeByType(this Ped ped, PedType type)
        {
            _props.GetOrCreateValue(ped).Type = type;
        }

        // PF: Attitude -- setter and getter
        public static int GetAttitude(this Ped ped)
        {
            return _props.GetOrCreateValue(ped).Attitude;
        }
        public static void SetAttitude(this Ped ped, int value )
        { 
            _props.GetOrCreateValue(ped).Attitude = value;
        }

        // PF: MentalState -- setter and getter (getter also gives the state through an out parameter)
        public static int GetMentalState(this Ped ped, out Mental mentalState)
        {
            var state = _props.GetOrCreateValue(ped).MentalState;

            // The cast does not check range; a stored 7 gives a Mental with no name.
            mentalState = (Mental)state;
            return state;
        }
        public static void SetMentalState(this Ped ped, int value)
        {
            _props.GetOrCreateValue(ped).MentalState = value;
        }
        public static void SetMentalState(this Ped ped, Mental type)
        {
            // Stored as its position, e.g. High as 2.
            _props.GetOrCreateValue(ped).MentalState = (int)type;
        }



    }
}
