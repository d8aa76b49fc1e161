// Stand-in for Unity.Entities GameObject conversion (Unity Entities 0.51): GameObjectConversionUtility, settings, conversion
// systems, IConvertGameObjectToEntity, IDeclareReferencedPrefabs. A hierarchy becomes one entity per GameObject with
// Translation/Rotation/LocalToWorld (+NonUniformScale when scaled), Parent/LocalToParent and Child links, a LinkedEntityGroup on
// the root, Disabled on inactive objects and Prefab on all of them when the root is an asset (not in the scene). Then:
// ParticleSystem(Renderer) become component objects (shared with the GameObject, not cloned per instance), UnityEngine
// BoxCollider/Rigidbody/PhysicsBodyAuthoring become Unity.Physics components, ComponentDataAuthoring carriers add their data, every
// IConvertGameObjectToEntity runs, and every GameObjectConversionSystem in the loaded assemblies runs once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    public interface IConvertGameObjectToEntity
    {
        void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem);
    }

    public interface IDeclareReferencedPrefabs
    {
        void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs);
    }

    [Flags]
    public enum ConversionFlags : uint { None = 0, AddEntityGUID = 1, ForceStaticOptimization = 2, AssignName = 4, SceneViewLiveLink = 8, GameViewLiveLink = 16, IsBuildingForPlayer = 32 }

    public class GameObjectConversionSettings
    {
        public World DestinationWorld;
        public BlobAssetStore BlobAssetStore;
        public ConversionFlags ConversionFlags;
        public GameObjectConversionSettings() { }
        public GameObjectConversionSettings(World destinationWorld, ConversionFlags conversionFlags, BlobAssetStore blobAssetStore = null)
        {
            DestinationWorld = destinationWorld; ConversionFlags = conversionFlags; BlobAssetStore = blobAssetStore;
        }
        public static GameObjectConversionSettings FromWorld(World destinationWorld, BlobAssetStore blobAssetStore) =>
            new GameObjectConversionSettings(destinationWorld, ConversionFlags.None, blobAssetStore);
    }

    internal sealed class ConversionContext
    {
        public readonly EntityManager Dst;
        public readonly GameObjectConversionSettings Settings;
        public readonly Dictionary<GameObject, Entity> primary = new Dictionary<GameObject, Entity>();
        public readonly List<GameObject> order = new List<GameObject>();
        public ConversionContext(GameObjectConversionSettings settings) { Settings = settings; Dst = settings.DestinationWorld.EntityManager; }

        public Entity Primary(UnityEngine.Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && primary.TryGetValue(go, out var e) ? e : Entity.Null;
        }

        public void AddHierarchy(GameObject root)
        {
            if (primary.ContainsKey(root)) return;
            bool prefab = string.IsNullOrEmpty(root.scene.name);
            var group = new List<Entity>();
            Add(root.transform, null, prefab, group);
            var leg = Dst.AddBuffer<LinkedEntityGroup>(group[0]);
            foreach (var e in group) leg.Add(new LinkedEntityGroup { Value = e });
        }

        void Add(UnityEngine.Transform t, UnityEngine.Transform parent, bool prefab, List<Entity> group)
        {
            var go = t.gameObject;
            var e = Dst.CreateEntity();
            Dst.SetName(e, go.name);
            primary[go] = e;
            order.Add(go);
            group.Add(e);
            if (parent == null)
            {
                Dst.AddComponentData(e, new Translation { Value = t.position });
                Dst.AddComponentData(e, new Rotation { Value = t.rotation });
            }
            else
            {
                Dst.AddComponentData(e, new Translation { Value = t.localPosition });
                Dst.AddComponentData(e, new Rotation { Value = t.localRotation });
                Dst.AddComponentData(e, new Parent { Value = primary[parent.gameObject] });
                Dst.AddComponentData(e, new LocalToParent { Value = float4x4.TRS(t.localPosition, t.localRotation, t.localScale) });
                var children = Dst.HasComponent<Child>(primary[parent.gameObject]) ? Dst.GetBuffer<Child>(primary[parent.gameObject]) : Dst.AddBuffer<Child>(primary[parent.gameObject]);
                children.Add(new Child { Value = e });
            }
            var scale = parent == null ? t.lossyScale : t.localScale;
            if (scale != UnityEngine.Vector3.one) Dst.AddComponentData(e, new NonUniformScale { Value = scale });
            Dst.AddComponentData(e, new LocalToWorld { Value = float4x4.TRS(t.position, t.rotation, t.lossyScale) });
            if (prefab) Dst.AddComponent<Prefab>(e);
            if (!go.activeInHierarchy) Dst.AddComponent<Disabled>(e);
            for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), t, prefab, group);
        }
    }

    public static class GameObjectConversionUtility
    {
        static Type[] conversionSystems;

        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            var ctx = new ConversionContext(settings);
            ctx.AddHierarchy(root);
            // referenced prefabs are converted too, also those they reference
            for (int i = 0; i < ctx.order.Count; i++)
                foreach (var decl in ctx.order[i].GetComponents<Component>().OfType<IDeclareReferencedPrefabs>().ToArray())
                {
                    var list = new List<GameObject>();
                    decl.DeclareReferencedPrefabs(list);
                    foreach (var p in list) if (p != null) ctx.AddHierarchy(p);
                }

            var system = new ConvertGameObjectToEntitySystem();
            system.Begin(ctx);
            foreach (var go in ctx.order.ToArray())
            {
                var e = ctx.primary[go];
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c is ParticleSystem || c is ParticleSystemRenderer) ctx.Dst.AddComponentObject(e, c);
                    else if (c is UnityEngine.BoxCollider box) PhysicsConversion.Box(ctx.Dst, e, box);
                    else if (c is Rigidbody body) PhysicsConversion.Body(ctx.Dst, e, body);
                    else if (c is Unity.Physics.Authoring.PhysicsBodyAuthoring authored) PhysicsConversion.Body(ctx.Dst, e, authored);
                }
            }
            foreach (var go in ctx.order.ToArray())
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c is Hybrid.ComponentDataAuthoring data) data.Convert(ctx.primary[go], ctx.Dst, system);
                    else if (c is IConvertGameObjectToEntity conv && (!(c is Behaviour b) || b.enabled)) conv.Convert(ctx.primary[go], ctx.Dst, system);
                }
            foreach (var t in conversionSystems ??= FindConversionSystems())
            {
                var s = (GameObjectConversionSystem)Activator.CreateInstance(t, true);
                s.Begin(ctx);
                s.RunConversion();
            }
            return ctx.primary[root];
        }

        /// <summary>
        /// Systems run in ordinal order of their full type names, and UpdateInGroup, UpdateBefore
        /// and UpdateAfter are not consulted, unlike Unity, which orders conversion systems inside
        /// their groups by those attributes.
        /// </summary>
        static Type[] FindConversionSystems() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
            .Where(t => typeof(GameObjectConversionSystem).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(ConvertGameObjectToEntitySystem)
                        && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null)
            .OrderBy(t => t.FullName, StringComparer.Ordinal).ToArray();
    }

    /// <summary>A system run during conversion: Entities iterates the GameObjects being converted.</summary>
    public abstract class GameObjectConversionSystem : ComponentSystem
    {
        internal ConversionContext context;
        internal void Begin(ConversionContext ctx) { context = ctx; }
        /// <summary>
        /// Each system found runs as a new instance, with one OnCreate, OnUpdate and OnDestroy per
        /// conversion call and no World of its own, whereas Unity runs conversion systems inside a
        /// separate conversion World.
        /// </summary>
        internal void RunConversion() { OnCreate(); OnUpdate(); OnDestroy(); }

        public EntityManager DstEntityManager => context.Dst;
        public BlobAssetStore BlobAssetStore => context.Settings.BlobAssetStore;
        public Entity GetPrimaryEntity(UnityEngine.Object uo) => uo == null ? Entity.Null : context.Primary(uo);
        public Entity GetPrimaryEntity(Component c) => GetPrimaryEntity((UnityEngine.Object)c);
        internal IEnumerable<GameObject> ConvertingObjects => context.order.ToArray();
    }

    /// <summary>The system that calls IConvertGameObjectToEntity.Convert (Unity's name).</summary>
    public class ConvertGameObjectToEntitySystem : GameObjectConversionSystem
    {
        /// <summary>
        /// Empty in this stub: ConvertGameObjectHierarchy calls IConvertGameObjectToEntity.Convert
        /// itself, so this instance serves only as the conversionSystem argument, whereas in Unity
        /// this system's update is what calls Convert.
        /// </summary>
        protected override void OnUpdate() { }
    }

    internal static class PhysicsConversion
    {
        static T Get<T>(object o, string name, T fallback)
        {
            var p = o.GetType().GetProperty(name);
            if (p != null && p.PropertyType == typeof(T)) return (T)p.GetValue(o);
            var f = o.GetType().GetField(name);
            return f != null && f.FieldType == typeof(T) ? (T)f.GetValue(o) : fallback;
        }
        static CollisionFilter Filter(GameObject go) => new CollisionFilter { BelongsTo = 1u << go.layer, CollidesWith = ~0u };

        public static void Box(EntityManager em, Entity e, UnityEngine.BoxCollider box)
        {
            var s = box.transform.lossyScale;
            var material = Unity.Physics.Material.Default;
            if (Get(box, "isTrigger", false)) material.CollisionResponse = CollisionResponsePolicy.RaiseTriggerEvents;
            var collider = Unity.Physics.BoxCollider.Create(new BoxGeometry
            {
                Center = UnityEngine.Vector3.Scale(box.center, s), Size = math.abs((float3)UnityEngine.Vector3.Scale(box.size, s)), Orientation = quaternion.identity,
            }, Filter(box.gameObject), material);
            em.AddComponentData(e, new PhysicsCollider { Value = collider });
            if (!em.HasComponent<PhysicsWorldIndex>(e)) em.AddSharedComponentData(e, new PhysicsWorldIndex());
        }

        public static void Body(EntityManager em, Entity e, Rigidbody body)
        {
            bool kinematic = Get(body, "isKinematic", false);
            float mass = Get(body, "mass", 1f);
            em.AddComponentData(e, new PhysicsVelocity { Linear = body.velocity });
            em.AddComponentData(e, kinematic ? PhysicsMass.CreateKinematic() : PhysicsMass.CreateDynamic(mass));
            em.AddComponentData(e, new PhysicsDamping { Linear = Get(body, "drag", 0f), Angular = Get(body, "angularDrag", 0.05f) });
            if (!Get(body, "useGravity", true)) em.AddComponentData(e, new PhysicsGravityFactor { Value = 0f });
            if (!em.HasComponent<PhysicsWorldIndex>(e)) em.AddSharedComponentData(e, new PhysicsWorldIndex());
        }

        // Unity's PhysicsBodyConversionSystem: a static body stays a plain collider; a gravity factor other than 1 is stored.
        public static void Body(EntityManager em, Entity e, Unity.Physics.Authoring.PhysicsBodyAuthoring body)
        {
            if (body.MotionType == Unity.Physics.Authoring.BodyMotionType.Static) return;
            bool kinematic = body.MotionType == Unity.Physics.Authoring.BodyMotionType.Kinematic;
            em.AddComponentData(e, new PhysicsVelocity());
            em.AddComponentData(e, kinematic ? PhysicsMass.CreateKinematic() : PhysicsMass.CreateDynamic(body.Mass));
            if (kinematic || body.GravityFactor != 1f) em.AddComponentData(e, new PhysicsGravityFactor { Value = kinematic ? 0f : body.GravityFactor });
            if (!em.HasComponent<PhysicsWorldIndex>(e)) em.AddSharedComponentData(e, new PhysicsWorldIndex());
        }
    }
}
