// Stand-in for RAGE Plugin Hook: ped tasks (recorded as the ped's current task, reaching tasks done at once) and weapons (not the real SDK).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rage
{
    public enum TaskStatus { None = 0, Preparing = 1, InProgress = 2, Interrupted = 3, Unknown = 4 }

    [Flags]
    public enum AnimationFlags { None = 0, Loop = 1, StayInEndFrame = 2, RepositionWhenFinished = 4, UpperBodyOnly = 16, SecondaryTask = 32, CancelableWithMovement = 128 }

    [Flags]
    public enum LeaveVehicleFlags { None = 0, WarpOut = 16, LeaveDoorOpen = 256, BailOut = 4096 }

    [Flags]
    public enum VehicleDrivingFlags : uint { None = 0, FollowTraffic = 1, YieldToCrossingPedestrians = 2, DriveAroundVehicles = 4, DriveAroundObjects = 32, DriveAroundPeds = 16, AllowWrongWay = 512, Emergency = 0x2C0025 }

    public enum FiringPattern : uint { Default = 0, FullAutomatic = 0xC6EE6B4C, SingleShot = 0x5D60E4E0, BurstFire = 0xD6FF6D61 }

    public class AnimationDictionary
    {
        public AnimationDictionary(string name) { Name = name; }
        public string Name { get; }
        public static implicit operator AnimationDictionary(string name) => new AnimationDictionary(name);
        public override string ToString() => Name;
    }

    public class AnimationSet
    {
        public AnimationSet(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// Does nothing here. The real method loads the set and waits until it is loaded.
        /// </summary>
        public void LoadAndWait() { }
        public static implicit operator AnimationSet(string name) => new AnimationSet(name);
        public override string ToString() => Name;
    }

    // What a ped was told. A task that reaches something is done when it is given; the others last until cleared,
    // replaced, their duration (if any) has passed, the ped dies or is deleted, or the ped they act on dies or is deleted.
    public class Task
    {
        readonly Ped ped;
        readonly uint endTime;
        bool ended;

        internal Task(Ped ped, string name, string target, Ped targetPed, bool lasting, int duration)
        {
            this.ped = ped;
            Name = name;
            Target = target;
            TargetPed = targetPed;
            ended = !lasting;
            endTime = duration > 0 ? Game.GameTime + (uint)duration : uint.MaxValue;
        }

        public string Name { get; }
        public string Target { get; }
        internal Ped TargetPed { get; }
        internal string Description => Target == null ? Name : $"{Name} ({Target})";

        public bool IsActive => !ended && ped.Exists() && ped.IsAlive && Game.GameTime < endTime
            && (TargetPed == null || (TargetPed.Exists() && TargetPed.IsAlive));
        public TaskStatus Status => IsActive ? TaskStatus.InProgress : TaskStatus.None;

        internal void End() => ended = true;

        public void WaitForCompletion() { while (IsActive) GameFiber.Yield(); }

        public void WaitForCompletion(int timeout)
        {
            uint end = Game.GameTime + (uint)Math.Max(timeout, 0);
            while (IsActive && Game.GameTime < end) GameFiber.Yield();
        }
    }

    public class TaskInvoker
    {
        readonly Ped ped;
        Task current, secondary;

        internal TaskInvoker(Ped ped) { this.ped = ped; }

        // What the ped was last told, e.g. "FollowNavigationMeshToPosition (x, y, z)", until cleared (done or not);
        // a secondary animation is added after " + "; "" when none.
        public string CurrentTaskName => string.Join(" + ", new[] { current, secondary }.Where(t => t != null).Select(t => t.Description));

        public Task CurrentTask => current != null && current.IsActive ? current : null;
        public TaskStatus CurrentTaskStatus => CurrentTask != null ? TaskStatus.InProgress : TaskStatus.None;
        internal bool IsDoing(string name) => CurrentTask?.Name == name;
        internal Ped TargetPed => CurrentTask?.TargetPed;

        static string Of(Entity e) => e == null ? "none" : $"{e.GetType().Name.ToLowerInvariant()} {e.Handle}";

        Task Give(string name, string target, bool lasting, Ped targetPed = null, int duration = -1)
        {
            current?.End();
            current = new Task(ped, name, target, targetPed, lasting, duration);
            return current;
        }

        public Task AchieveHeading(float heading) => AchieveHeading(heading, -1);
        public Task AchieveHeading(float heading, int timeout)
        {
            // Turns the ped at once, while the real task turns it over time.
            ped.Heading = heading;
            return Give("AchieveHeading", heading.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture), false);
        }

        public Task FollowNavigationMeshToPosition(Vector3 position, float heading, float speed) => GoTo("FollowNavigationMeshToPosition", position, heading);
        public Task FollowNavigationMeshToPosition(Vector3 position, float heading, float speed, float distanceToSlideAt) => GoTo("FollowNavigationMeshToPosition", position, heading);
        public Task GoStraightToPosition(Vector3 position, float speed, float heading, float distanceToSlideAt, int timeout) => GoTo("GoStraightToPosition", position, heading);

        Task GoTo(string name, Vector3 position, float heading)
        {
            // Teleports the ped to the destination and ignores speed, unlike the real task, which
            // moves the ped there.
            ped.Position = position;
            ped.Heading = heading;
            return Give(name, position.ToString().Trim('(', ')'), false);
        }

        public Task EnterVehicle(Vehicle vehicle, int seatIndex) => EnterVehicle(vehicle, -1, seatIndex);
        public Task EnterVehicle(Vehicle vehicle, int timeout, int seatIndex)
        {
            bool free = vehicle.Exists() && (vehicle.GetPedOnSeat(seatIndex) == null || vehicle.GetPedOnSeat(seatIndex) == ped);
            // A free seat is taken by warping in at once, where the real task walks the ped to the
            // vehicle and gets it in.
            if (free) ped.WarpIntoVehicle(vehicle, seatIndex);
            return Give("EnterVehicle", $"{Of(vehicle)} seat {seatIndex}", !free, null, timeout);
        }

        public Task LeaveVehicle(LeaveVehicleFlags flags) => LeaveVehicle(ped.CurrentVehicle, flags);
        public Task LeaveVehicle(Vehicle vehicle, LeaveVehicleFlags flags)
        {
            var v = ped.CurrentVehicle;
            if (v != null && (vehicle == null || vehicle == v))
            {
                // Puts the ped 2 m to the vehicle's left at once instead of climbing out, and
                // ignores the flags.
                ped.Position = v.GetOffsetPosition(Vector3.RelativeLeft * 2f);
                ped.Heading = v.Heading;
            }
            return Give("LeaveVehicle", Of(v), false);
        }

        public Task PlayAnimation(AnimationDictionary dictionary, string animationName, float blendInSpeed, AnimationFlags flags)
        {
            var target = $"{dictionary?.Name} {animationName}";
            if ((flags & AnimationFlags.SecondaryTask) == 0) return Give("PlayAnimation", target, true);
            secondary?.End();
            return secondary = new Task(ped, "PlayAnimation", target, null, true, -1);
        }

        public Task FightAgainst(Ped target) => FightAgainst(target, -1);
        public Task FightAgainst(Ped target, int duration) => Give("FightAgainst", Of(target), true, target, duration);
        public Task FightAgainstClosestHatedTarget(float radius) => FightAgainstClosestHatedTarget(radius, -1);
        public Task FightAgainstClosestHatedTarget(float radius, int duration)
            => Give("FightAgainstClosestHatedTarget", radius.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " m", true, null, duration);
        public Task ReactAndFlee(Ped fleeFrom) => Give("ReactAndFlee", Of(fleeFrom), true);
        public Task CruiseWithVehicle(float speed, VehicleDrivingFlags flags) => CruiseWithVehicle(ped.CurrentVehicle, speed, flags);
        public Task CruiseWithVehicle(Vehicle vehicle, float speed, VehicleDrivingFlags flags)
            => Give("CruiseWithVehicle", $"{Of(vehicle)} {speed.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)} m/s", true);
        public Task Cower(int duration) => Give("Cower", null, true, null, duration);
        public Task StandStill(int duration) => Give("StandStill", null, true, null, duration);
        public Task Pause(int duration) => Give("Pause", null, true, null, duration);
        public Task PutHandsUp(int duration, Ped facing) => Give("PutHandsUp", Of(facing), true, null, duration);
        public Task AimWeaponAt(Entity target, int duration) => Give("AimWeaponAt", Of(target), true, target as Ped, duration);
        /// <summary>
        /// Nothing is fired and the firing pattern is ignored. The order is only recorded as the
        /// current task.
        /// </summary>
        public Task FireWeaponAt(Entity target, int duration, FiringPattern pattern) => Give("FireWeaponAt", Of(target), true, target as Ped, duration);
        public Task FireWeaponAt(Vector3 position, int duration, FiringPattern pattern) => Give("FireWeaponAt", position.ToString().Trim('(', ')'), true, null, duration);

        public void Clear() { current?.End(); current = null; }
        public void ClearImmediately() { Clear(); ClearSecondary(); }
        public void ClearSecondary() { secondary?.End(); secondary = null; }
    }

    public enum WeaponHash : uint { Unarmed = 0xA2719263, Knife = 0x99B507EA, Pistol = 0x1B06D571, PumpShotgun = 0x1D073A89 }

    public struct WeaponAsset
    {
        public WeaponAsset(string name) { Name = name?.ToUpperInvariant(); Hash = Game.GetHashKey(name ?? ""); }
        public WeaponAsset(WeaponHash hash) { Name = "WEAPON_" + hash.ToString().ToUpperInvariant(); Hash = (uint)hash; }
        public string Name { get; }
        public uint Hash { get; }
        public static implicit operator WeaponAsset(string name) => new WeaponAsset(name);
        public static implicit operator WeaponAsset(WeaponHash hash) => new WeaponAsset(hash);
        public override string ToString() => Name;
    }

    public class WeaponDescriptor
    {
        public WeaponDescriptor(WeaponAsset asset, int ammo) { Asset = asset; Ammo = ammo; }
        public WeaponAsset Asset { get; }
        public WeaponHash Hash => (WeaponHash)Asset.Hash;
        public int Ammo { get; set; }
        public int LoadedAmmo { get; set; }
        public static implicit operator WeaponDescriptor(string name) => new WeaponDescriptor(name, 0);
        public static implicit operator WeaponDescriptor(WeaponHash hash) => new WeaponDescriptor(hash, 0);
        public override string ToString() => Asset.Name;
    }

    public class WeaponInventory
    {
        readonly List<WeaponDescriptor> weapons = new List<WeaponDescriptor>();
        WeaponDescriptor equipped;

        public WeaponDescriptor GiveNewWeapon(WeaponAsset asset, int ammo, bool equipNow)
        {
            var w = Find(asset.Hash);
            if (w == null) weapons.Add(w = new WeaponDescriptor(asset, ammo));
            else w.Ammo = ammo;
            if (equipNow) equipped = w;
            return w;
        }

        // Setting a weapon the ped lacks gives it (without ammo).
        public WeaponDescriptor EquippedWeapon
        {
            get => equipped;
            set
            {
                if (value == null) { equipped = null; return; }
                var w = Find(value.Asset.Hash);
                if (w == null) weapons.Add(w = value);
                equipped = w;
            }
        }

        WeaponDescriptor Find(uint hash) => weapons.FirstOrDefault(w => w.Asset.Hash == hash);
    }
}
