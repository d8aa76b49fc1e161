/*
 * Gives pooled GameObjects, ECS entities, GameObject-entity hybrids and URP decals one lifecycle.
 * Init runs a per-type setup hook, and Clean marks the object as cleaned and then frees its
 * resource: it returns the object to a pool, destroys the entity, or restores and frees a
 * material. An outside owner reads and drives the birth, tag and clean-timer fields. Setters
 * return this so calls chain: the entity setters read, change and write back ECS components, and
 * the decal setters edit a per-object material copy and the decal's size and pivot.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace NORDEVEX
{
    public abstract class SSObject
    {
        /// <summary>
        /// The owner clears this on its first update after a spawn, so a delayed-clean timer starts
        /// counting down only from the next frame.
        /// </summary>
        public bool birth = true;    // 생성됨을 알림

        public uint uid;
        public int tag;
        /// <summary>
        /// Set before OnClean runs; the owner uses it to skip an object queued more than once, and
        /// the decal setters use it to ignore calls after release.
        /// </summary>
        public bool isClean;
        public bool isAutoClean;
        /// <summary>
        /// Seconds left before automatic cleaning; the owner counts it down only when isAutoClean
        /// is set.
        /// </summary>
        public float cleanTimer;

        public void Init()
        {
            OnInit();
        }

        public void Clean()
        {
            // Set first, so the flag is already true while the subclass cleanup runs.
            isClean = true;
            OnClean();
        }

        protected virtual void OnInit()
        {
        }

        protected abstract void OnClean();
    }

    public class SSGameObject : SSObject
    {
        public int poolID;
        public GameObject value;

        protected override void OnClean()
        {
            // Returns the GameObject to the pool it came from, found by pool ID, instead of
            // destroying it.
            PoolManager.GetPool(poolID).ReleaseObject(value);
        }
    }

    public class SSGameObjectHybrid : SSObject
    {
        public SSGameObject gameObject;
        public SSEntityObject entityObject;

        protected override void OnClean()
        {
            // Frees both halves: the pooled GameObject and the entity converted from it.
            gameObject.Clean();
            entityObject.Clean();
        }
    }

    public class SSEntityObject : SSObject
    {
        public EntityManager entityManager;
        public Entity value;

        protected override void OnClean()
        {
            entityManager.DestroyEntity(value);
        }


        public SSEntityObject SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            // LocalToWorld is written with Translation and Rotation so the world matrix matches at
            // once, with scale fixed at one; the entity must already have all three components.
            entityManager.SetComponentData(value, new Translation { Value = position });
            entityManager.SetComponentData(value, new Rotation { Value = rotation });
            entityManager.SetComponentData(value,
                new LocalToWorld { Value = Matrix4x4.TRS(position, rotation, Vector3.one) });
            return this;
        }

        public SSEntityObject SetPosition(Vector3 position)
        {
            entityManager.SetComponentData(value, new Translation { Value = position });
            return this;
        }

        public SSEntityObject SetRotation(Quaternion rotation)
        {
            entityManager.SetComponentData(value, new Rotation { Value = rotation });
            return this;
        }

        public SSEntityObject SetScale(float scale)
        {
            // Uses the safe path because Scale may be missing, for example on entities created
            // with only Translation, Rotation and LocalToWorld.
            return SafeSetComponentData((ref Scale data) => { data.Value = scale; });
        }

        public SSEntityObject SafeSetComponentData<T>(SetComponentAction<T> changeProperties) where T : struct, IComponentData
        {
            // If the entity no longer exists, nothing happens and the delegate is never called;
            // otherwise a missing T is added with default values before the change.
            if(!entityManager.Exists(value))
                return this;
            
            if (!entityManager.HasComponent<T>(value))
                entityManager.AddComponent(value, typeof(T));

            SetComponentData(changeProperties);
            return this;
        }

        public SSEntityObject SetComponentData<T>(SetComponentAction<T> changeProperties) where T : struct, IComponentData
        {
            // Components are structs, so the value is copied out, changed through the ref delegate
            // and written back; without the final write the change would be lost.
            T temp = entityManager.GetComponentData<T>(value);
            changeProperties(ref temp);
            entityManager.SetComponentData(value, temp);
            return this;
        }
    }

    public class SSDecalObject : SSObject
    {
        private static readonly int HybridVector4ID = Shader.PropertyToID("_HybridVector4");
        public SSGameObject gameObject;
        public DecalProjector decal;

        private Vector3 anchor;
        private Material _material;

        // x: transparent, y: darken, z: not use, w: not use
        private Vector4 _hybridVector4;
        private Material _originalMaterial;
        private Vector3 ratioSizePivotPosition = new Vector3(float.NaN, float.NaN, float.NaN);


        protected override void OnInit()
        {
            base.OnInit();
            // Each object gets its own material copy, so per-object shader values do not alter the
            // shared prefab material; the original is kept so it can be restored on clean.
            _material = Object.Instantiate(decal.material);
            _originalMaterial = decal.material;
            decal.material = _material;
        }


        protected override void OnClean()
        {
            // Restores the original before the copy is destroyed and the object goes back to the
            // pool, so a reused decal never points at a destroyed material.
            decal.material = _originalMaterial;
            Object.Destroy(_material);
            gameObject.Clean();
        }
        public SSDecalObject SetWidth(float width)
        {
            UpdateSize(0, width);
            return this;
        }

        public SSDecalObject SetLength(float length)
        {
            UpdateSize(1, length);
            return this;
        }

        public SSDecalObject SetDepth(float depth)
        {
            UpdateSize(2, depth);
            return this;
        }
        public SSDecalObject SetTransparent(float value)
        {
            // The copy is destroyed on clean, and a caller's tween may outlast the clean.
            if (isClean) return this;
            _hybridVector4.x = value;
            _material.SetVector(HybridVector4ID, _hybridVector4);
            return this;
        }

        public SSDecalObject SetDarken(float value)
        {
            if (isClean) return this;
            // Same guard as for transparency; darken is stored in the vector's y component.
            _hybridVector4.y = value;
            _material.SetVector(HybridVector4ID, _hybridVector4);
            return this;
        }

        // NOTE : 사이즈와 피벗도 1대 1 비례 관계이므로, 비율을 캐싱해 일괄 처리
        private void UpdateSize(int axis, float newSize)
        {
            // Holds pivot/size per axis, computed once from the decal's starting values. Example:
            // size 2 and pivot 1 give ratio 0.5, so SetWidth(4) sets width 4 and pivot 2. A
            // starting size near zero gives ratio 0, which pins that pivot at 0.
            Vector3 ratio = ratioSizePivotPosition;

            if (float.IsNaN(ratio[axis])) // NaN이라면 최초 1회 계산
            {
                var size = decal.size[axis];
                ratio[axis] = Mathf.Abs(size) <= Mathf.Epsilon ? 0 : decal.pivot[axis] / size; // 0 나누기 방지
                ratioSizePivotPosition = ratio; // 캐싱
            }

            // Vector3 is a value type, so size and pivot are copied, edited and assigned back
            // whole.
            var currentSize = decal.size;
            var currentPivot = decal.pivot;
            currentSize[axis] = newSize;
            currentPivot[axis] = ratio[axis] * newSize;
            decal.size = currentSize;
            decal.pivot = currentPivot;
        }
    }
}
