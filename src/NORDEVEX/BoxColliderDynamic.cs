using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using BoxCollider = Unity.Physics.BoxCollider;

namespace NORDEVEX
{
    /// <summary>
    /// Resizes the box colliders of attack entities from a default geometry read once from their
    /// prefab entity. Instances share their prefab's collider blob, so they get a new blob of
    /// their own; the Native method writes into the entity's own blob instead.
    /// </summary>
    public class BoxColliderDynamic
    {
        public enum Dimension
        {
            Z,
            // The longest side of the default box.
            Large
        }

        private BoxGeometry _defaultGeometry;

        /// <summary>
        /// Reads the box of the entity, or of the first entity of its group that has one. The
        /// entity is taken to be at the given scale, so the stored geometry is the box at scale 1.
        /// </summary>
        public unsafe BoxGeometry GetDefaultBoxGeometry(EntityManager entityManager, Entity entity, float scale = 1f)
        {
            var boxEntity = FindBoxEntity(entityManager, entity);
            if (boxEntity == Entity.Null)
            {
                UnityEngine.Debug.LogWarning($"No box collider on {entity}");
                return _defaultGeometry;
            }

            var box = (BoxCollider*)entityManager.GetComponentData<PhysicsCollider>(boxEntity).ColliderPtr;
            var geometry = box->Geometry;
            if (scale > 0f)
            {
                geometry.Center /= scale;
                geometry.Size /= scale;
            }

            _defaultGeometry = geometry;
            return _defaultGeometry;
        }

        /// <summary>
        /// Gives the entity the default box scaled by scale on every axis.
        /// </summary>
        public void UpdateColliderEntity(EntityManager entityManager, Entity entity, float scale)
        {
            SetBox(entityManager, entity, Scaled(new float3(scale)));
        }

        /// <summary>
        /// Scales the boxes of the entity and of its group, from firstIndex on, by writing into
        /// their own blobs; meant for an entity that owns its collider, such as a converted
        /// weapon.
        /// </summary>
        public unsafe void UpdateNativeColliderEntities(EntityManager entityManager, Entity entity, float scale, int firstIndex = 0)
        {
            var geometry = Scaled(new float3(scale));
            foreach (var target in GroupOf(entityManager, entity, firstIndex))
            {
                if (IsBox(entityManager, target))
                {
                    var box = (BoxCollider*)entityManager.GetComponentData<PhysicsCollider>(target).ColliderPtr;
                    box->Geometry = geometry;
                }
            }
        }

        /// <summary>
        /// Gives the entity the default box with one side multiplied by ratio. The centre moves
        /// along that side too, so a box that starts at the entity's origin still starts there.
        /// </summary>
        public void ChangeOneDimensionEntityCollider(EntityManager entityManager, Entity entity, Dimension dimension, float ratio)
        {
            SetBox(entityManager, entity, Scaled(AxisScale(dimension, ratio)));
        }

        /// <summary>
        /// As ChangeOneDimensionEntityCollider, for every box of the entity's group.
        /// </summary>
        public void ChangeOneDimensionEntityColliderMany(EntityManager entityManager, Entity entity, Dimension dimension, float ratio)
        {
            var geometry = Scaled(AxisScale(dimension, ratio));
            foreach (var target in GroupOf(entityManager, entity, 0))
            {
                if (IsBox(entityManager, target))
                {
                    SetBox(entityManager, target, geometry);
                }
            }
        }

        private float3 AxisScale(Dimension dimension, float ratio)
        {
            var scale = new float3(1f);
            var size = _defaultGeometry.Size;
            var axis = dimension == Dimension.Z ? 2 : size.x >= size.y && size.x >= size.z ? 0 : size.y >= size.z ? 1 : 2;
            scale[axis] = ratio;
            return scale;
        }

        private BoxGeometry Scaled(float3 scale)
        {
            var geometry = _defaultGeometry;
            geometry.Center *= scale;
            geometry.Size *= scale;
            // The bevel must stay within half of the smallest side.
            geometry.BevelRadius = math.min(geometry.BevelRadius, math.min(geometry.Size.x, math.min(geometry.Size.y, geometry.Size.z)) * 0.5f);
            return geometry;
        }

        private static unsafe void SetBox(EntityManager entityManager, Entity entity, BoxGeometry geometry)
        {
            var boxEntity = FindBoxEntity(entityManager, entity);
            if (boxEntity == Entity.Null)
            {
                return;
            }

            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(boxEntity);
            var box = (BoxCollider*)physicsCollider.ColliderPtr;
            physicsCollider.Value = BoxCollider.Create(geometry, box->Filter, box->Material);
            entityManager.SetComponentData(boxEntity, physicsCollider);
        }

        private static bool IsBox(EntityManager entityManager, Entity entity)
        {
            if (!entityManager.HasComponent<PhysicsCollider>(entity))
            {
                return false;
            }

            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            return physicsCollider.IsValid && physicsCollider.Value.Value.Type == ColliderType.Box;
        }

        private static Entity FindBoxEntity(EntityManager entityManager, Entity entity)
        {
            foreach (var target in GroupOf(entityManager, entity, 0))
            {
                if (IsBox(entityManager, target))
                {
                    return target;
                }
            }

            return Entity.Null;
        }

        // The entity followed by the rest of its linked group, from firstIndex on.
        private static Entity[] GroupOf(EntityManager entityManager, Entity entity, int firstIndex)
        {
            if (!entityManager.HasComponent<LinkedEntityGroup>(entity))
            {
                return firstIndex <= 0 ? new[] { entity } : new Entity[0];
            }

            var group = entityManager.GetBuffer<LinkedEntityGroup>(entity);
            var result = new Entity[math.max(0, group.Length - math.max(0, firstIndex))];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = group[i + math.max(0, firstIndex)].Value;
            }

            return result;
        }
    }
}
