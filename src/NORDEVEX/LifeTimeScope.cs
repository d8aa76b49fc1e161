using VContainer;
using VContainer.Unity;
using UnityEngine;
using System;

namespace NORDEVEX
{
    /// <summary>
    /// Used to mark a class for auto-registration. This can be used for use
    /// with a DI that doesn't inherently have auto-registration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AutoContainerRegisterAttribute : Attribute
    {
    }

    /// <summary>
    /// The static accessors dereference _Instance and _RootInstance, so they fail until those
    /// fields are set.
    /// </summary>
    public class CoreLifetimeScope : LifetimeScope
    {
        protected static CoreLifetimeScope _Instance;
        protected static CoreLifetimeScope _RootInstance;
        
        public LifetimeScope LevelScope { get; set; }

        public static IObjectResolver SharedContainer => _Instance.Container;
        
        public static IObjectResolver RootContainer => _RootInstance.Container;

        /// <summary>
        /// Also requires LevelScope to be assigned on the shared instance.
        /// </summary>
        public static IObjectResolver LevelSetupContainer => _Instance.LevelScope.Container;

        public static CoreLifetimeScope Instance => _Instance;
    }
}
