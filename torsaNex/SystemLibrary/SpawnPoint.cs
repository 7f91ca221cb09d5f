/*
 * Holds a position and heading as an immutable pair, and builds one from the game's nearest
 * vehicle road node to a given point.
 */
using Rage;
using Rage.Native;

namespace torsaNex.SystemLibrary
{
    public class SpawnPoint
    {
        public SpawnPoint(Vector3 position, float heading)
        {
            Position = position;
            Heading = heading;
        }

        public Vector3 Position { get; }
        public float Heading { get; }
    }

    public static class SpawnPointExtensions
    {
        // The closest road node to the position, and its heading
        public static void GetClosestVehicleSpawnPoint(this Vector3 position, out SpawnPoint spawnPoint)
        {
            Vector3 node;
            float heading;
            // The native's return value is discarded, so a point is built from whatever node and
            // heading come back.
            NativeFunction.Natives.GET_CLOSEST_VEHICLE_NODE_WITH_HEADING(position.X, position.Y, position.Z, out node, out heading, 1, 3f, 0);
            spawnPoint = new SpawnPoint(node, heading);
        }
    }
}
