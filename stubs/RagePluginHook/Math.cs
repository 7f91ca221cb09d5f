// Stand-in for RAGE Plugin Hook: Vector3 and MathHelper, real vector math with GTA headings (degrees, 0 = north, counter-clockwise) (not the real SDK).
using System;

namespace Rage
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 RelativeBack = new Vector3(0, -1, 0);
        public static readonly Vector3 RelativeLeft = new Vector3(-1, 0, 0);

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
        public static float Distance2D(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        public float DistanceTo(Vector3 p) => Distance(this, p);
        public float DistanceTo2D(Vector3 p) => Distance2D(this, p);

        // A random point at exactly `distance` from this one, in any direction.
        public Vector3 Around(float distance)
        {
            double z = MathHelper.NextDouble() * 2 - 1, a = MathHelper.NextDouble() * 2 * Math.PI, r = Math.Sqrt(1 - z * z);
            return this + new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z) * distance;
        }

        public Vector3 Around(float minDistance, float maxDistance) => Around(MathHelper.GetRandomSingle(minDistance, maxDistance));

        // A random point at exactly `distance` from this one on the horizontal plane.
        public Vector3 Around2D(float distance)
        {
            double a = MathHelper.NextDouble() * 2 * Math.PI;
            return new Vector3(X + (float)(Math.Cos(a) * distance), Y + (float)(Math.Sin(a) * distance), Z);
        }

        public Vector3 Around2D(float minDistance, float maxDistance) => Around2D(MathHelper.GetRandomSingle(minDistance, maxDistance));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.X / f, a.Y / f, a.Z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 o) => this == o;
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"({X:0.##}, {Y:0.##}, {Z:0.##})");
    }

    public static class MathHelper
    {
        static readonly Random Random = new Random();
        internal static double NextDouble() { lock (Random) return Random.NextDouble(); }

        public static int GetRandomInteger(int maxValue) { lock (Random) return Random.Next(maxValue); }
        public static int GetRandomInteger(int minValue, int maxValue) { lock (Random) return Random.Next(minValue, maxValue); }
        public static float GetRandomSingle(float minValue, float maxValue) { lock (Random) return minValue + (float)Random.NextDouble() * (maxValue - minValue); }
        public static float ConvertMilesPerHourToMetersPerSecond(float mph) => mph * 0.44704f;

        public static float NormalizeHeading(float heading) { heading %= 360f; return heading < 0 ? heading + 360f : heading; }

        // Unit vector a ped with this heading faces (0 = +Y, 90 = -X).
        public static Vector3 ConvertHeadingToDirection(float heading)
        {
            double r = heading * Math.PI / 180.0;
            return new Vector3((float)-Math.Sin(r), (float)Math.Cos(r), 0);
        }

        public static float ConvertDirectionToHeading(Vector3 direction)
            => NormalizeHeading((float)(Math.Atan2(-direction.X, direction.Y) * 180.0 / Math.PI));
    }
}
