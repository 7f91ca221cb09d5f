// Stand-in for RAGE Plugin Hook: entities (Ped, Vehicle), blips, models and the World registry, all in memory (not the real SDK).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rage
{
    public interface IHandleable { bool IsValid(); }

    public static class HandleableExtensions
    {
        public static bool Exists(this IHandleable h) => h != null && h.IsValid();
    }

    public struct Model
    {
        public Model(string name) { Name = name; }
        public string Name { get; }
        public uint Hash => Game.GetHashKey(Name ?? "");
        /// <summary>
        /// Validity here is only a check that the name is non-blank letters, digits and
        /// underscores, unlike RAGE Plugin Hook, which asks the game whether the model exists.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Name) && Name.All(c => char.IsLetterOrDigit(c) || c == '_');
        public bool IsInCdImage => IsValid;
        /// <summary>
        /// Loads nothing here, where RAGE Plugin Hook loads the model and waits for it.
        /// </summary>
        public void LoadAndWait() { }
        public static implicit operator Model(string name) => new Model(name);
        public static bool operator ==(Model a, Model b) => string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
        public static bool operator !=(Model a, Model b) => !(a == b);
        public override bool Equals(object o) => o is Model m && m == this;
        public override int GetHashCode() => (int)Hash;
        public override string ToString() => Name ?? "";
    }

    public abstract class Entity : IHandleable
    {
        static uint nextHandle;
        bool deleted;
        Vector3 position;
        float heading;

        protected Entity(Model model, Vector3 position, float heading, int health)
        {
            if (!model.IsValid) throw new ArgumentException($"Model \"{model.Name}\" is not valid.");
            Handle = ++nextHandle;
            Model = model;
            this.position = position;
            Heading = heading;
            Health = MaxHealth = health;
            World.Add(this);
        }

        public uint Handle { get; }
        public Model Model { get; }
        public virtual Vector3 Position { get => position; set => position = value; }
        public float Heading { get => heading; set => heading = MathHelper.NormalizeHeading(value); }
        public int Health { get; set; }
        public int MaxHealth { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsInvincible { get; set; }
        public bool IsAlive => Health > 0;
        public bool IsDead => Health <= 0;
        /// <summary>
        /// Stands in for real on-screen visibility with a distance of at most 150 m to the player's
        /// ped, so an entity behind the player still counts.
        /// </summary>
        public bool IsOnScreen => Game.LocalPlayer.Character is Ped p && p.Exists() && DistanceTo(p) <= 150f;
        protected virtual float HalfLength => 0.3f;
        public Vector3 RearPosition => GetOffsetPositionFront(-HalfLength);

        public bool IsValid() => !deleted;

        public virtual void Delete()
        {
            if (deleted) return;
            deleted = true;
            foreach (var b in GetAttachedBlips()) b.Delete();
            World.Remove(this);
        }

        public void Dismiss() => IsPersistent = false;

        public float DistanceTo(Vector3 p) => Vector3.Distance(Position, p);
        public float DistanceTo(Entity e) => Vector3.Distance(Position, e.Position);
        public float DistanceTo2D(Vector3 p) => Vector3.Distance2D(Position, p);
        public float DistanceTo2D(Entity e) => Vector3.Distance2D(Position, e.Position);

        // relative.X = right, relative.Y = front, relative.Z = up, turned by the heading.
        public Vector3 GetOffsetPosition(Vector3 relative)
        {
            var front = MathHelper.ConvertHeadingToDirection(Heading);
            var right = new Vector3(front.Y, -front.X, 0);
            return Position + right * relative.X + front * relative.Y + new Vector3(0, 0, relative.Z);
        }

        public Vector3 GetOffsetPositionFront(float d) => GetOffsetPosition(new Vector3(0, d, 0));
        public Vector3 GetOffsetPositionRight(float d) => GetOffsetPosition(new Vector3(d, 0, 0));

        /// <summary>
        /// No snapping to the ground here: the position is set exactly as given.
        /// </summary>
        public void SetPositionWithSnap(Vector3 p) => Position = p;
        public void SetPositionZ(float z) { var p = Position; p.Z = z; Position = p; }

        public Blip AttachBlip() => new Blip(this);
        public Blip GetAttachedBlip() => GetAttachedBlips().FirstOrDefault();
        public Blip[] GetAttachedBlips() => World.BlipsOf(this);

        public override string ToString() => $"{GetType().Name} {Handle} ({Model.Name})";

        public static implicit operator bool(Entity e) => e.Exists();
    }

    public class Ped : Entity
    {
        Vehicle vehicle;

        public Ped(Model model, Vector3 position, float heading) : base(model, position, heading, 200)
        {
            Tasks = new TaskInvoker(this);
            Inventory = new WeaponInventory();
        }

        public Ped(Vector3 position) : this(World.RandomCivilianModel(), position, 0f) { }

        public override Vector3 Position
        {
            get => vehicle != null ? vehicle.Position : base.Position;
            set { if (vehicle != null) vehicle.RemoveOccupant(this); base.Position = value; }
        }

        public bool IsPlayer => ReferenceEquals(this, Game.LocalPlayer.Character);
        public TaskInvoker Tasks { get; }
        public WeaponInventory Inventory { get; }
        public RelationshipGroup RelationshipGroup { get; set; } = "CIVMALE";
        public bool BlockPermanentEvents { get; set; }
        public bool KeepTasks { get; set; }
        public bool StaysInGroups { get; set; }
        public bool IsRagdoll { get; set; }
        public bool IsCuffed { get; set; }
        public AnimationSet MovementAnimationSet { get; set; }

        public Vehicle CurrentVehicle => vehicle != null && vehicle.Exists() ? vehicle : null;
        /// <summary>
        /// atGetIn is ignored; a ped that is only getting in never counts, since only
        /// WarpIntoVehicle sets a vehicle.
        /// </summary>
        public bool IsInAnyVehicle(bool atGetIn) => CurrentVehicle != null;
        public bool IsOnFoot => CurrentVehicle == null;
        /// <summary>
        /// Fixed values in this stub (IsStill true, IsFalling false), where RAGE Plugin Hook
        /// reports the ped's movement.
        /// </summary>
        public bool IsStill => true;
        public bool IsFalling => false;
        public bool IsShooting => Tasks.IsDoing("FireWeaponAt");
        public bool IsAiming => Tasks.IsDoing("AimWeaponAt") || Tasks.IsDoing("FireWeaponAt");
        public Ped CombatTarget => IsAiming || Tasks.IsDoing("FightAgainst") ? Tasks.TargetPed : null;

        /// <summary>
        /// Plays no speech in this stub.
        /// </summary>
        public void PlayAmbientSpeech(string speech) { }

        public void Resurrect() { Health = MaxHealth; Tasks.ClearImmediately(); }

        public void WarpIntoVehicle(Vehicle v, int seat)
        {
            if (!v.Exists()) return;
            vehicle?.RemoveOccupant(this);
            v.SetOccupant(seat, this);
            vehicle = v;
        }

        internal void LeftVehicle(Vehicle v) { if (vehicle == v) { base.Position = v.Position; vehicle = null; } }

        // Up to `max` other peds (alive or dead) within 150 m, nearest first.
        public Ped[] GetNearbyPeds(int max) => World.GetAllPeds()
            .Where(p => p != this && DistanceTo(p) <= 150f)
            .OrderBy(p => DistanceTo(p)).Take(Math.Max(max, 0)).ToArray();

        public override void Delete()
        {
            vehicle?.RemoveOccupant(this);
            Tasks.ClearImmediately();
            base.Delete();
        }
    }

    public class VehicleDoor
    {
        public bool IsOpen { get; private set; }
        public void Close(bool instantly) => IsOpen = false;
    }

    public class VehicleColor
    {
        internal VehicleColor(string primary, string secondary) { PrimaryColorName = primary; SecondaryColorName = secondary; }
        public string PrimaryColorName { get; }
        public string SecondaryColorName { get; }
    }

    public class Vehicle : Entity
    {
        static readonly string[] ColorNames = { "Black", "Graphite", "Silver", "Blue Silver", "Red", "Torino Red", "Formula Red",
            "Candy Red", "Sunrise Orange", "Orange", "Dark Green", "Racing Green", "Lime Green", "Dark Blue", "Midnight Blue",
            "Saxony Blue", "Yellow", "Race Yellow", "Bronze", "Dew Yellow", "Beige", "Brown", "Dark Brown", "White", "Frost White",
            "Purple", "Hot Pink", "Salmon Pink", "Gold", "Champagne" };

        readonly Dictionary<int, Ped> seats = new Dictionary<int, Ped>();
        readonly VehicleColor colors;

        public Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading, 1000)
        {
            Doors = Enumerable.Range(0, 6).Select(_ => new VehicleDoor()).ToArray();
            colors = new VehicleColor(ColorNames[MathHelper.GetRandomInteger(ColorNames.Length)], ColorNames[MathHelper.GetRandomInteger(ColorNames.Length)]);
        }

        public Vehicle(Model model, Vector3 position) : this(model, position, 0f) { }

        protected override float HalfLength => 2.4f;
        public VehicleDoor[] Doors { get; }
        public float EngineHealth { get; set; } = 1000f;
        public float DirtLevel { get; set; }
        public bool IsSirenOn { get; set; }
        public bool IsSirenSilent { get; set; }
        public bool IsEngineOn { get; set; }
        public float Deformation { get; private set; }
        public Ped Driver => GetPedOnSeat(-1);

        public VehicleColor GetColors() => colors;
        /// <summary>
        /// Only adds the amount to a running total; offset and radius are ignored and no damage is
        /// shown.
        /// </summary>
        public void Deform(Vector3 offset, float radius, float amount) => Deformation += amount;
        public Ped GetPedOnSeat(int seat) => seats.TryGetValue(seat, out var p) && p.Exists() ? p : null;

        internal void SetOccupant(int seat, Ped p)
        {
            GetPedOnSeat(seat)?.LeftVehicle(this);
            seats[seat] = p;
        }
        internal void RemoveOccupant(Ped p)
        {
            foreach (var s in seats.Where(s => s.Value == p).ToList()) seats.Remove(s.Key);
            p.LeftVehicle(this);
        }

        public override void Delete()
        {
            foreach (var p in seats.Values.ToList()) RemoveOccupant(p);
            base.Delete();
        }
    }

    public class Blip : IHandleable
    {
        Vector3 position;
        bool deleted;

        public Blip(Vector3 position) { this.position = position; World.AddBlip(this); }
        public Blip(Vector3 position, float radius) : this(position) { Scale = radius; }
        public Blip(Entity entity) { Entity = entity; World.AddBlip(this); }

        public Entity Entity { get; }
        public Vector3 Position { get => Entity.Exists() ? Entity.Position : position; set => position = value; }
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Yellow;
        public bool IsFriendly { get; set; }
        public float Scale { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public bool IsRouteEnabled { get; private set; }
        public System.Drawing.Color RouteColor { get; private set; }

        public void EnableRoute(System.Drawing.Color color) { IsRouteEnabled = true; RouteColor = color; }
        public void DisableRoute() => IsRouteEnabled = false;
        public bool IsValid() => !deleted && (Entity == null || Entity.Exists());
        public void Delete() { deleted = true; World.RemoveBlip(this); }
        public static implicit operator bool(Blip b) => b.Exists();
    }

    public static class World
    {
        static World() { _ = Game.LocalPlayer; }
        static readonly object sync = new object();
        static readonly List<Entity> entities = new List<Entity>();
        static readonly List<Blip> blips = new List<Blip>();

        static readonly string[] CivilianModels = { "a_m_m_hillbilly_01", "a_m_m_hillbilly_02", "a_m_y_hippy_01", "a_f_y_hippie_01",
            "a_m_m_farmer_01", "a_m_m_salton_01", "a_m_m_salton_02", "a_f_m_salton_01", "a_m_y_methhead_01", "a_f_y_rurmeth_01",
            "a_m_m_rurmeth_01", "a_m_m_genfat_01", "a_f_m_fatwhite_01", "a_m_y_stwhi_01", "a_m_m_trampbeac_01", "a_f_m_tourist_01",
            "a_m_y_genstreet_01", "a_m_m_skater_01", "a_f_y_genhot_01", "a_m_o_acult_02" };

        internal static Model RandomCivilianModel() => CivilianModels[MathHelper.GetRandomInteger(CivilianModels.Length)];

        internal static void Add(Entity e) { lock (sync) entities.Add(e); }
        internal static void Remove(Entity e) { lock (sync) entities.Remove(e); }
        internal static void AddBlip(Blip b) { lock (sync) blips.Add(b); }
        internal static void RemoveBlip(Blip b) { lock (sync) blips.Remove(b); }
        internal static Blip[] BlipsOf(Entity e) { lock (sync) return blips.Where(b => b.Entity == e && b.IsValid()).ToArray(); }

        public static Entity[] GetAllEntities() { lock (sync) return entities.ToArray(); }
        public static Ped[] GetAllPeds() { lock (sync) return entities.OfType<Ped>().ToArray(); }
        public static Vehicle[] GetAllVehicles() { lock (sync) return entities.OfType<Vehicle>().ToArray(); }
        public static Blip[] GetAllBlips() { lock (sync) return blips.Where(b => b.IsValid()).ToArray(); }
        /// <summary>
        /// Returns the position unchanged, where RAGE Plugin Hook finds the nearest point on a
        /// street.
        /// </summary>
        public static Vector3 GetNextPositionOnStreet(Vector3 position) => position;
        /// <summary>
        /// No explosion happens in this stub.
        /// </summary>
        public static void SpawnExplosion(Vector3 position, int type, float radius, bool audible, bool invisible, float cameraShake) { }

        // Test side: deletes every entity and blip except the player, who is put back on foot.
        public static void Clear()
        {
            var player = Game.LocalPlayer.Character;
            foreach (var e in GetAllEntities()) if (e != player) e.Delete();
            foreach (var b in GetAllBlips()) b.Delete();
        }

        internal static void ResetPlayer()
        {
            Game.LocalPlayer.Character = new Ped("mp_m_freemode_01", new Vector3(1853.3f, 3686.6f, 34.3f), 0f) { IsPersistent = true, RelationshipGroup = "PLAYER" };
        }
    }
}
