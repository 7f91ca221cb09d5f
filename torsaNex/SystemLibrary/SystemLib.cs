/*
 * Shortcuts for peds far from a target: beyond 4 units of 2D distance they are moved instantly
 * instead of travelling. The return value tells the caller whether the jump happened.
 */
using System.Media;
using System.Runtime.CompilerServices;
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.Native;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace torsaNex.SystemLibrary
{
    public class SystemLib
    {
        public static bool CheckAndSkipVehicleEntry(Ped ped, Rage.Vehicle destination)
        {
            if (ped.DistanceTo2D(destination) > 4.0f)
            {
                NativeFunction.Natives.TASK_WARP_PED_INTO_VEHICLE(ped, destination, -1);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the target's position and heading, then clears tasks so no earlier walk
        /// continues.
        /// </summary>
        public static bool CheckAndSkipWalkToDistance(Ped ped, Rage.Entity destination)
        {
            if (ped.DistanceTo2D(destination) > 4.0f)
            {
                ped.Position = destination.Position;
                ped.Heading = destination.Heading;                
                NativeFunction.Natives.CLEAR_PED_TASKS(ped);
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
