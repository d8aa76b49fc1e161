// Stand-in for VContainer's IObjectResolver, its container and IObjectResolverExtensions (VContainer package): resolves registrations and injects [Inject] members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VContainer
{
    public interface IObjectResolver
    {
        object Resolve(Type type);
        void Inject(object instance);
    }

    public static class IObjectResolverExtensions
    {
        public static T Resolve<T>(this IObjectResolver resolver) => (T)resolver.Resolve(typeof(T));
    }

    internal sealed class Registration
    {
        public readonly Type ImplementationType;
        public readonly Lifetime Lifetime;
        public readonly List<Type> InterfaceTypes;
        public object Instance;
        public Registration(Type implementationType, Lifetime lifetime, object instance, List<Type> interfaceTypes)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
            Instance = instance;
            InterfaceTypes = interfaceTypes;
        }
    }

    // One scope's container: a type registered more than once resolves to the last registration, as in VContainer.
    // IObjectResolver resolves to the container itself.
    internal sealed class Container : IObjectResolver
    {
        readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        readonly HashSet<Registration> building = new HashSet<Registration>();

        public Container(IEnumerable<Registration> list)
        {
            foreach (var r in list)
                foreach (var t in r.InterfaceTypes) registrations[t] = r;
        }

        public object Resolve(Type type)
        {
            if (type == typeof(IObjectResolver)) return this;
            // Only exactly registered types resolve here; VContainer also resolves IEnumerable<T>
            // and IReadOnlyList<T> to every registration of T, which throws in this stub.
            if (!registrations.TryGetValue(type, out var r))
                throw new VContainerException(type, $"No such registration of type: {type}");
            if (r.Instance != null) return r.Instance;
            // A cycle is found only when a registration is re-entered while it is being built,
            // unlike VContainer, which already rejects cycles when the container is built.
            if (!building.Add(r))
                throw new VContainerException(type, $"Circular dependency detected! type: {type}");
            try
            {
                var made = Injector.Create(r.ImplementationType, this);
                // Scoped is cached in the registration just like Singleton, so every later Resolve
                // of any of its types returns that same instance; Transient builds anew each time.
                if (r.Lifetime != Lifetime.Transient) r.Instance = made;
                return made;
            }
            finally { building.Remove(r); }
        }

        public void Inject(object instance) => Injector.Inject(instance, this);
    }

    // Constructor, field, property and method injection through the class hierarchy (fields, then properties, then methods).
    internal static class Injector
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Info
        {
            public ConstructorInfo Constructor;
            public readonly List<FieldInfo> Fields = new List<FieldInfo>();
            public readonly List<PropertyInfo> Properties = new List<PropertyInfo>();
            public readonly List<MethodInfo> Methods = new List<MethodInfo>();
        }
        static readonly Dictionary<Type, Info> infos = new Dictionary<Type, Info>();

        static Info InfoOf(Type type)
        {
            if (infos.TryGetValue(type, out var info)) return info;
            info = new Info();
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info.Constructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                info.Fields.AddRange(t.GetFields(Flags).Where(f => f.IsDefined(typeof(InjectAttribute), false)));
                info.Properties.AddRange(t.GetProperties(Flags).Where(p => p.IsDefined(typeof(InjectAttribute), false)));
                info.Methods.AddRange(t.GetMethods(Flags).Where(m => m.IsDefined(typeof(InjectAttribute), false)));
            }
            return infos[type] = info;
        }

        public static object Create(Type type, IObjectResolver resolver)
        {
            var info = InfoOf(type);
            if (info.Constructor == null)
                throw new VContainerException(type, $"Type does not found injectable constructor, type: {type.Name}");
            var instance = info.Constructor.Invoke(Arguments(info.Constructor, resolver));
            Inject(instance, resolver);
            return instance;
        }

        public static void Inject(object instance, IObjectResolver resolver)
        {
            if (instance == null) return;
            var info = InfoOf(instance.GetType());
            foreach (var f in info.Fields) f.SetValue(instance, resolver.Resolve(f.FieldType));
            foreach (var p in info.Properties) p.SetValue(instance, resolver.Resolve(p.PropertyType));
            foreach (var m in info.Methods) m.Invoke(instance, Arguments(m, resolver));
        }

        static object[] Arguments(MethodBase method, IObjectResolver resolver)
            => method.GetParameters().Select(p => resolver.Resolve(p.ParameterType)).ToArray();
    }
}
