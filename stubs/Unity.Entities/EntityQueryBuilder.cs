// Stand-in for Unity.Entities.EntityQueryBuilder (Unity Entities 0.51): ComponentSystem.Entities.ForEach over component objects;
// in a GameObjectConversionSystem it runs over the components of the GameObjects being converted.
using System.Linq;
using UnityEngine;

namespace Unity.Entities
{
    public delegate void F_C<T0>(T0 c0) where T0 : class;
    public delegate void F_EC<T0>(Entity entity, T0 c0) where T0 : class;

    public struct EntityQueryBuilder
    {
        readonly ComponentSystem system;
        internal EntityQueryBuilder(ComponentSystem system) { this.system = system; }

        public void ForEach<T0>(F_C<T0> action) where T0 : class => ForEach<T0>((e, c) => action(c));
        public void ForEach<T0>(F_EC<T0> action) where T0 : class
        {
            if (system is GameObjectConversionSystem conv)
            {
                foreach (var go in conv.ConvertingObjects)
                    foreach (var c in go.GetComponents<Component>().OfType<T0>().ToArray())
                        action(conv.GetPrimaryEntity(go), c);
                return;
            }
            var em = system.EntityManager;
            foreach (var e in em.CreateEntityQuery(typeof(T0)).Entities()) action(e, em.GetComponentObject<T0>(e));
        }
    }
}
