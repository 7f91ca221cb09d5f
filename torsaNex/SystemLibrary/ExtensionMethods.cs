/*
 * Extension helpers for Rage types: the entity-to-entity heading delegates to the position-based
 * calculation, and MakeMissionPed sets a ped's persistence and event-blocking flags.
 */
using System;
using Rage;

namespace torsaNex.SystemLibrary
{
    public static class ExtensionMethods
    {
        // GTA heading: degrees, 0 = north, counter-clockwise
        public static float CalculateHeadingTowardsPosition(this Vector3 start, Vector3 target)
        {
            // A target due north gives 0. For a target due east, such as (0,0) to (10,0),
            // Atan2(-10, 0) gives -90, which the next line wraps to 270.
            float heading = (float)(Math.Atan2(start.X - target.X, target.Y - start.Y) * 180.0 / Math.PI);
            return heading < 0f ? heading + 360f : heading;
        }

        public static float CalculateHeadingTowardsEntity(this Entity start, Entity target)
        {
            return start.Position.CalculateHeadingTowardsPosition(target.Position);
        }

        public static void MakeMissionPed(this Ped ped)
        {
            ped.IsPersistent = true;
            ped.BlockPermanentEvents = true;
        }
    }
}
