/*
 * Syncs state between boss entities and managed per-entity objects each frame. A static registry
 * maps each Entity to its BossSyncData. The update loop passes each bound entity's transform,
 * stats, flash, seek and movement fields by ref to the matching Sync method on that object.
 * Entities with no binding are skipped.
 */
using NORDEVEX.Rendering;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer.Unity;

namespace NORDEVEX
{
    [UpdateBefore(typeof(UCCleanSystem))]
    public class SyncDataSystem : SystemBase
    {
        /// <summary>
        /// Registry of managed objects keyed by Entity. Entries are added and removed explicitly,
        /// and null values are cleared out when they are looked up.
        /// </summary>
        public class BindingGroup<T> where T : class
        {
            private readonly Dictionary<Entity, T> bindings = new Dictionary<Entity, T>();

            public bool TryGetBinding(Entity entity, out T value)
            {
                if (bindings.TryGetValue(entity, out value))
                {
                    // A binding whose value is null is dropped here, so the entity counts as
                    // unbound from then on.
                    if (value == null)
                    {
                        bindings.Remove(entity);
                        return false;
                    }
                    return true;
                }
                return false;
            }

            public bool Bind(Entity key, T value)
            {
                // Returns false and keeps the existing object when the entity is already bound;
                // call Unbind first to replace it.
                return bindings.TryAdd(key, value);
            }

            public void Unbind(Entity key)
            {
                // Removing an entity that is not bound does nothing.
                bindings.Remove(key);
            }
        }

        public static BindingGroup<BossSyncData> BossBindings { get; } = new BindingGroup<BossSyncData>();

        protected override void OnUpdate()
        {
            // Matches only entities that have BossTag and all six components. WithoutBurst and Run
            // are needed because the lambda reads a static managed dictionary and class objects,
            // which Burst cannot compile, so the loop runs on the main thread.
            Entities.ForEach((Entity entity, ref Translation trans, ref Rotation rots, ref Flash flash, ref SeekTarget st, ref UnitStatComponent us, ref UnitMoveComponent um) =>
            {
                if (!BossBindings.TryGetBinding(entity, out var tb)) { return; }

                tb.entityPosition.Sync(ref trans.Value);
                tb.entityRotation.Sync(ref rots.Value);
                tb.health.Sync(ref us.health);
                tb.maxHealth.Sync(ref us.maxHealth);
                tb.damage.Sync(ref us.damage);
                tb.damageProjectile.Sync(ref us.damageProjectile);
                tb.damageMod.Sync(ref us.damageMod);
                tb.flashValue.Sync(ref flash.Value);                
                tb.die.Sync(ref um.die);
                tb.keepAlive.Sync(ref um.keepAlive);
                tb.knockBackForce.Sync(ref um.knockbackForce);
                tb.seekTargetSpeed.Sync(ref st.speed);
                tb.invulnerable.Sync(ref um.invulnerable);
                tb.untargetable.Sync(ref um.untargetable);
                tb.charging.Sync(ref um.charging);
                tb.chargeSystem.Sync(ref um.chargeSystem);
            }).WithAll<BossTag>().WithoutBurst().Run();
        }
    }
}
