/*
 * Turns Unity Physics simulation on or off for one entity by setting its PhysicsWorldIndex shared
 * component. Enabling sets it to 0, the default world that the built-in physics systems simulate.
 * Disabling sets it to 10.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using DG.Tweening;
using Unity.Physics;

namespace NORDEVEX
{
    public static class ECSUtils
    {
        public static void EnablePhysics(EntityManager entityManager, Entity targetEntity)
        {
            // Without this check, reading the shared component would throw for a destroyed entity
            // or one with no physics.
            if (entityManager.Exists(targetEntity) && entityManager.HasComponent<PhysicsWorldIndex>(targetEntity))
            {
                var physicsWorldIndex = entityManager.GetSharedComponentData<PhysicsWorldIndex>(targetEntity);
                physicsWorldIndex.Value = 0;
                // Changing a shared component value moves the entity to another chunk, a
                // structural change. So these helpers must not run while a query over that entity
                // is being iterated.
                entityManager.SetSharedComponentData(targetEntity, physicsWorldIndex);
            }
        }

        public static void DisablePhysics(EntityManager entityManager, Entity targetEntity)
        {
            if (entityManager.Exists(targetEntity) && entityManager.HasComponent<PhysicsWorldIndex>(targetEntity))
            {
                var physicsWorldIndex = entityManager.GetSharedComponentData<PhysicsWorldIndex>(targetEntity);
                physicsWorldIndex.Value = 10;
                entityManager.SetSharedComponentData(targetEntity, physicsWorldIndex);
            }
        }
    }
}
