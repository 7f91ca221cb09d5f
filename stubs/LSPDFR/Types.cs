// Stand-in for LSPD First Response: handles, pursuit attributes and enums (not the real LSPDFR).
namespace LSPD_First_Response
{
    public enum EBackupResponseType { Code2, Code3, Pursuit }

    public enum EBackupUnitType { LocalUnit, StateUnit, Firetruck, Ambulance }
}

namespace LSPD_First_Response.Mod.API
{
    // Refers to a callout or a pursuit.
    public sealed class LHandle
    {
        internal readonly object Target;
        internal LHandle(object target) { Target = target; }
    }

    public sealed class PedPursuitAttributes
    {
        public bool CanUseCars { get; set; } = true;
        public float AverageFightTime { get; set; } = 10f;
        public float AverageSurrenderTime { get; set; } = 20f;
    }

    public enum EPoliceRadioAction { None, Shoulder, Vehicle }
}

namespace LSPD_First_Response.Engine.Scripting.Entities
{
    public enum ContrabandType { Narcotics, Weapon, Misc }
}
