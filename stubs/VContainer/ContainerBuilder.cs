// Stand-in for VContainer's IContainerBuilder, ContainerBuilder, RegistrationBuilder and ContainerBuilderExtensions (VContainer package).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VContainer
{
    public interface IContainerBuilder
    {
        T Register<T>(T registrationBuilder) where T : RegistrationBuilder;
    }

    public class ContainerBuilder : IContainerBuilder
    {
        readonly List<RegistrationBuilder> builders = new List<RegistrationBuilder>();

        public T Register<T>(T registrationBuilder) where T : RegistrationBuilder
        {
            builders.Add(registrationBuilder);
            return registrationBuilder;
        }

        /// <summary>
        /// Build constructs nothing and validates nothing here, unlike VContainer, which checks the
        /// registrations for circular dependencies at this point; a cycle surfaces here only at
        /// Resolve.
        /// </summary>
        public IObjectResolver Build() => new Container(builders.Select(b => b.Build()));
    }

    // One registration: what is made (an instance given, or a type built through its constructor), how long it lives,
    // and the types it is resolved as. With no As..., it is resolved as its own type.
    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly object Instance;
        internal readonly List<Type> InterfaceTypes = new List<Type>();

        public RegistrationBuilder(Type implementationType, Lifetime lifetime)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
        }

        internal RegistrationBuilder(object instance, Type declaredType)
        {
            Instance = instance;
            ImplementationType = instance.GetType();   // a null instance throws, as in VContainer
            Lifetime = Lifetime.Singleton;
            AddInterfaceType(declaredType);
        }

        public RegistrationBuilder As<TInterface>() => As(typeof(TInterface));
        public RegistrationBuilder As<TInterface1, TInterface2>() => As(typeof(TInterface1), typeof(TInterface2));
        public RegistrationBuilder As<TInterface1, TInterface2, TInterface3>() => As(typeof(TInterface1), typeof(TInterface2), typeof(TInterface3));
        public RegistrationBuilder As(params Type[] interfaceTypes)
        {
            foreach (var t in interfaceTypes) AddInterfaceType(t);
            return this;
        }
        public RegistrationBuilder AsSelf() { AddInterfaceType(ImplementationType); return this; }
        public RegistrationBuilder AsImplementedInterfaces()
        {
            foreach (var t in ImplementationType.GetInterfaces()) AddInterfaceType(t);
            return this;
        }

        void AddInterfaceType(Type t)
        {
            if (!t.IsAssignableFrom(ImplementationType))
                throw new VContainerException(t, $"{ImplementationType} is not assignable from {t}");
            if (!InterfaceTypes.Contains(t)) InterfaceTypes.Add(t);
        }

        internal Registration Build() => new Registration(ImplementationType, Lifetime, Instance,
            InterfaceTypes.Count > 0 ? InterfaceTypes.ToList() : new List<Type> { ImplementationType });
    }

    public static class ContainerBuilderExtensions
    {
        public static RegistrationBuilder Register<T>(this IContainerBuilder builder, Lifetime lifetime)
            => builder.Register(new RegistrationBuilder(typeof(T), lifetime));

        public static RegistrationBuilder RegisterInstance<TInterface>(this IContainerBuilder builder, TInterface instance)
            => builder.Register(new RegistrationBuilder(instance, typeof(TInterface)));
    }
}
