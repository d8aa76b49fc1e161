// Stand-in for VContainer.Unity's LifetimeScope and ObjectResolverUnityExtensions (VContainer package): a scene scope that builds its container in Awake.
using System.Collections.Generic;
using UnityEngine;

namespace VContainer.Unity
{
    [DefaultExecutionOrder(-5000)]
    public class LifetimeScope : MonoBehaviour
    {
        public bool autoRun = true;
        public List<GameObject> autoInjectGameObjects;

        public IObjectResolver Container { get; private set; }

        protected virtual void Awake()
        {
            if (autoRun) Build();
        }

        protected virtual void OnDestroy() => Container = null;

        // Configure, then the container, then [Inject] into every component under autoInjectGameObjects.
        public void Build()
        {
            if (Container != null) return;
            var builder = new ContainerBuilder();
            Configure(builder);
            Container = builder.Build();
            if (autoInjectGameObjects != null)
                foreach (var go in autoInjectGameObjects)
                    if (go != null) Container.InjectGameObject(go);
        }

        protected virtual void Configure(IContainerBuilder builder) { }
    }

    public static class ObjectResolverUnityExtensions
    {
        // Every MonoBehaviour of the object and of all its children, active or not.
        public static void InjectGameObject(this IObjectResolver resolver, GameObject gameObject)
        {
            if (gameObject == null) return;
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>()) resolver.Inject(mb);
            var t = gameObject.transform;
            for (int i = 0; i < t.childCount; i++) InjectGameObject(resolver, t.GetChild(i).gameObject);
        }
    }
}
