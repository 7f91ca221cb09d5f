// Stand-in for RAGE Plugin Hook: NativeFunction, game natives called by name (the few that answer compute it) (not the real SDK).
using System;
using System.Dynamic;

namespace Rage.Native
{
    public static class NativeFunction
    {
        public static dynamic Natives { get; } = new NativeCaller();

        public static T CallByName<T>(string name, params object[] args)
        {
            var r = Call(name, args);
            return r == null ? default : (T)Convert(r, typeof(T));
        }

        static object Convert(object value, Type type)
        {
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type);
        }

        static float F(object o) => System.Convert.ToSingle(o);

        // Runs the native; `args` is the caller's argument array, out/ref arguments are written back into it.
        internal static object Call(string name, object[] args)
        {
            // Only the names below are handled here. Any other native does nothing and gives null,
            // whereas the real hook runs the game's native.
            switch (name.ToUpperInvariant())
            {
                case "CREATE_RANDOM_PED":
                {
                    var p = args[0] is Vector3 v ? v : new Vector3(F(args[0]), F(args[1]), F(args[2]));
                    return new Ped(p);
                }
                case "IS_PED_FACING_PED":
                {
                    if (!(args[0] is Ped ped) || !(args[1] is Ped other) || !ped.Exists() || !other.Exists()) return false;
                    var toOther = MathHelper.ConvertDirectionToHeading(other.Position - ped.Position);
                    var diff = Math.Abs(MathHelper.NormalizeHeading(toOther - ped.Heading + 180f) - 180f);
                    return diff <= F(args[2]);
                }
                case "GET_CLOSEST_VEHICLE_NODE_WITH_HEADING":
                    // Hands back the given point with heading 0, not the nearest road node that
                    // the game would find.
                    args[3] = new Vector3(F(args[0]), F(args[1]), F(args[2]));
                    args[4] = 0f;
                    return true;
                case "GET_INTERIOR_AT_COORDS":
                {
                    int x = (int)Math.Round(F(args[0])), y = (int)Math.Round(F(args[1])), z = (int)Math.Round(F(args[2]));
                    // This is never 0, so every point reads as an interior, unlike the game, which
                    // gives 0 outside one.
                    return (uint)(((x * 73856093) ^ (y * 19349663) ^ (z * 83492791)) & 0x7FFFFFFF) | 1u;
                }
                case "IS_INTERIOR_CAPPED":
                    return false;
                case "TASK_WARP_PED_INTO_VEHICLE":
                    if (args[0] is Ped warped && args[1] is Vehicle veh) warped.WarpIntoVehicle(veh, System.Convert.ToInt32(args[2]));
                    return null;
                case "CLEAR_PED_TASKS":
                    if (args[0] is Ped cleared) cleared.Tasks.Clear();
                    return null;
                default:
                    return null;
            }
        }

        sealed class NativeCaller : DynamicObject
        {
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = Call(binder.Name, args) ?? NoResult.Instance;
                return true;
            }
        }

        // What a native that answers nothing gives through Natives: the default of whatever the caller assigns it to.
        sealed class NoResult : DynamicObject
        {
            public static readonly NoResult Instance = new NoResult();

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = binder.Type.IsValueType ? Activator.CreateInstance(binder.Type) : null;
                return true;
            }

            public override bool TryUnaryOperation(UnaryOperationBinder binder, out object result)
            {
                result = binder.Operation != System.Linq.Expressions.ExpressionType.IsTrue;
                return true;
            }
        }
    }
}
