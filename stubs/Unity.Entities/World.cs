// Stand-in for Unity.Entities.World, TimeData and DefaultWorldInitialization (Unity Entities 0.51).
// The default World is made on first use (World.DefaultGameObjectInjectionWorld) with the root groups and the stand-in's own
// systems (transforms, physics, command buffers), not the game's: those are made by whoever asks for them. A system made in a
// World that has the root groups is put into the group its [UpdateInGroup] names (SimulationSystemGroup by default).
// The default World updates once a frame from UnityEngine.Host.AfterCoroutines and is disposed by Host.Reset().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace Unity.Entities
{
    [Flags]
    public enum WorldFlags { None = 0, Live = 1, Editor = 3, Conversion = 4, Simulation = 9, Shadow = 16, Staging = 32, Streaming = 64 }

    public readonly struct TimeData
    {
        public readonly double ElapsedTime;
        public readonly float DeltaTime;
        public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
    }

    public class World : IDisposable
    {
        static readonly List<World> all = new List<World>();
        static World defaultWorld;
        static Action hostUpdate;

        readonly List<ComponentSystemBase> systems = new List<ComponentSystemBase>();
        readonly Dictionary<Type, ComponentSystemBase> byType = new Dictionary<Type, ComponentSystemBase>();
        internal EntityStore store;
        TimeData time;

        public static IReadOnlyList<World> All => all;

        /// <summary>Made on first use with the root groups; updated by the host loop each frame.</summary>
        public static World DefaultGameObjectInjectionWorld
        {
            get
            {
                // Reading the property makes a new default World whenever none is live, while in
                // Unity it is a plain static that stays null until it is set.
                if (defaultWorld == null || !defaultWorld.IsCreated) DefaultWorldInitialization.Initialize("Default World");
                return defaultWorld;
            }
            set
            {
                defaultWorld = value;
                if (value != null && hostUpdate == null)
                {
                    hostUpdate = () => { if (defaultWorld != null && defaultWorld.IsCreated) defaultWorld.Update(); };
                    UnityEngine.Host.AfterCoroutines.Add(hostUpdate);
                    UnityEngine.Host.ResetHooks.Add(ResetDefault);
                }
            }
        }
        static void ResetDefault()
        {
            if (defaultWorld != null && defaultWorld.IsCreated) defaultWorld.Dispose();
            defaultWorld = null;
            UnityEngine.Host.AfterCoroutines.Remove(hostUpdate);
            UnityEngine.Host.ResetHooks.Remove(ResetDefault);
            hostUpdate = null;
        }

        public World(string name, WorldFlags flags = WorldFlags.Simulation)
        {
            Name = name;
            Flags = flags;
            store = new EntityStore(this);
            all.Add(this);
        }

        public string Name { get; }
        public WorldFlags Flags { get; }
        public override string ToString() => Name;
        public bool IsCreated => store != null;
        public EntityManager EntityManager => new EntityManager(store);
        public ref TimeData Time => ref time;
        public void SetTime(TimeData newTimeData) => time = newTimeData;
        public IReadOnlyList<ComponentSystemBase> Systems => systems;

        // Systems
        public T CreateSystem<T>() where T : ComponentSystemBase => (T)CreateSystem(typeof(T));
        public ComponentSystemBase CreateSystem(Type type)
        {
            var system = (ComponentSystemBase)Activator.CreateInstance(type, true);
            return AddSystem(system);
        }
        public T AddSystem<T>(T system) where T : ComponentSystemBase
        {
            systems.Add(system);
            if (!byType.ContainsKey(system.GetType())) byType[system.GetType()] = system;
            system.CreateInstance(this);
            // Every created or added system joins a group here, while Unity's CreateSystem and
            // AddSystem leave group membership to DefaultWorldInitialization or the caller.
            PlaceInGroup(system);
            return system;
        }
        public T GetOrCreateSystem<T>() where T : ComponentSystemBase => (T)GetOrCreateSystem(typeof(T));
        public ComponentSystemBase GetOrCreateSystem(Type type) => GetExistingSystem(type) ?? CreateSystem(type);
        public T GetExistingSystem<T>() where T : ComponentSystemBase => (T)GetExistingSystem(typeof(T));
        public ComponentSystemBase GetExistingSystem(Type type)
        {
            if (byType.TryGetValue(type, out var s)) return s;
            return systems.FirstOrDefault(type.IsInstanceOfType);
        }
        public void DestroySystem(ComponentSystemBase system)
        {
            if (!systems.Remove(system)) return;
            if (byType.TryGetValue(system.GetType(), out var s) && s == system) byType.Remove(system.GetType());
            foreach (var g in systems.OfType<ComponentSystemGroup>()) g.RemoveSystemFromUpdateList(system);
            system.DestroyInstance();
        }
        public void DestroyAllSystemsAndLogException()
        {
            foreach (var s in systems.ToArray().Reverse())
                try { DestroySystem(s); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        internal static readonly Type[] RootGroups = { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };
        bool HasRootGroups => byType.ContainsKey(typeof(SimulationSystemGroup));

        /// <summary>In a World with the root groups a new system joins the group its attributes name.</summary>
        void PlaceInGroup(ComponentSystemBase system)
        {
            var type = system.GetType();
            if (Array.IndexOf(RootGroups, type) >= 0 || !HasRootGroups) return;
            var groupType = type.GetCustomAttribute<UpdateInGroupAttribute>(true)?.GroupType ?? typeof(SimulationSystemGroup);
            if (!typeof(ComponentSystemGroup).IsAssignableFrom(groupType)) groupType = typeof(SimulationSystemGroup);
            var group = (ComponentSystemGroup)GetOrCreateSystem(groupType);
            if (group != system) group.AddSystemToUpdateList(system);
        }

        /// <summary>Updates the root groups: initialization, simulation, presentation.</summary>
        public void Update()
        {
            foreach (var t in RootGroups)
                if (byType.TryGetValue(t, out var g)) g.Update();
        }

        public void Dispose()
        {
            // A second Dispose returns quietly here, while Unity throws because the World has
            // already been disposed.
            if (!IsCreated) return;
            DestroyAllSystemsAndLogException();
            all.Remove(this);
            store = null;
            if (defaultWorld == this) defaultWorld = null;
        }
    }

    [Flags]
    public enum WorldSystemFilterFlags { Default = 1, Editor = 2, All = 0x7fffffff }

    public static class DefaultWorldInitialization
    {
        /// <summary>The stand-in's own systems that the default World starts with.</summary>
        static readonly Type[] builtIn =
        {
            typeof(UpdateWorldTimeSystem),
            typeof(BeginInitializationEntityCommandBufferSystem), typeof(EndInitializationEntityCommandBufferSystem),
            typeof(BeginSimulationEntityCommandBufferSystem), typeof(EndSimulationEntityCommandBufferSystem),
            typeof(FixedStepSimulationSystemGroup), typeof(LateSimulationSystemGroup),
            typeof(BeginPresentationEntityCommandBufferSystem),
            typeof(TransformSystemGroup), typeof(TRSToLocalToWorldSystem), typeof(ParentSystem), typeof(LocalToParentSystem),
            typeof(BuildPhysicsWorld), typeof(StepPhysicsWorld), typeof(ExportPhysicsWorld), typeof(EndFramePhysicsSystem),
        };

        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            var world = new World(defaultWorldName);
            World.DefaultGameObjectInjectionWorld = world;
            // editorWorld is ignored and only the builtIn list is created, while Unity creates
            // every type GetAllSystems returns and hooks the World into the player loop.
            AddSystemsToRootLevelSystemGroups(world, builtIn);
            return world;
        }

        /// <summary>Every concrete system type in the loaded assemblies without [DisableAutoCreation].</summary>
        public static IReadOnlyList<Type> GetAllSystems(WorldSystemFilterFlags filterFlags, bool requireExecuteAlways = false)
        {
            // filterFlags and requireExecuteAlways are ignored here, so systems that Unity would
            // drop for not matching their WorldSystemFilter are listed too.
            var result = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters &&
                        !typeof(GameObjectConversionSystem).IsAssignableFrom(t) &&
                        t.GetCustomAttribute<DisableAutoCreationAttribute>() == null && t.Assembly.GetCustomAttribute<DisableAutoCreationAttribute>() == null)
                        result.Add(t);
            }
            return result;
        }

        public static void AddSystemsToRootLevelSystemGroups(World world, IEnumerable<Type> systemTypes)
        {
            foreach (var t in World.RootGroups) world.GetOrCreateSystem(t);
            foreach (var t in systemTypes) world.GetOrCreateSystem(t);
        }
        public static void AddSystemsToRootLevelSystemGroups(World world, params Type[] systemTypes) =>
            AddSystemsToRootLevelSystemGroups(world, (IEnumerable<Type>)systemTypes);
    }
}
