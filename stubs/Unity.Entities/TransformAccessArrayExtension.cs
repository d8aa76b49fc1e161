// Stand-in for Unity.Entities.EntityQueryExtensionsForTransformAccessArray (Unity Entities 0.51 hybrid): the Transform component
// objects of a query's entities, in the query's order.
using System.Linq;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Entities
{
    public static class EntityQueryExtensionsForTransformAccessArray
    {
        public static TransformAccessArray GetTransformAccessArray(this EntityQuery query)
        {
            var em = new EntityManager(query.store);
            return new TransformAccessArray(query.Entities().Select(e => em.GetComponentObject<Transform>(e)).ToArray());
        }
    }
}
