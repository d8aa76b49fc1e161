using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Root of an item's mounted visual (InventoryItemData.mountedPrefab) hanging from a bag bone.
    /// itemTransform is the model that is hidden while the item acts; the material of the first
    /// renderer under it is instanced so dissolve and emission changes stay on this copy.
    /// </summary>
    public class MountedItem : MonoBehaviour
    {
        private static readonly int EmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");

        [SerializeField] private Transform itemTransform;

        private InstancedMaterialHelper _materialHelper;
        private float _readyEmission = -1f;

        public Transform ItemTransform => itemTransform;

        public Material InstancedMaterial
        {
            get
            {
                if (_materialHelper == null)
                {
                    var itemRenderer = (itemTransform != null ? itemTransform : transform).GetComponentInChildren<Renderer>(true);
                    if (itemRenderer == null) return null;
                    _materialHelper = new InstancedMaterialHelper(itemRenderer);
                }

                return _materialHelper.InstancedMaterial;
            }
        }

        /// <summary>
        /// Height of the meshes' top above this object's pivot, in world units, as it stands now;
        /// 0 when there is no mesh or the meshes lie below the pivot.
        /// </summary>
        public float MeasureHeight()
        {
            var top = float.MinValue;
            foreach (var meshFilter in GetComponentsInChildren<MeshFilter>(true))
            {
                if (meshFilter.sharedMesh == null) continue;
                var bounds = meshFilter.sharedMesh.bounds;
                for (var i = 0; i < 8; i++)
                {
                    var corner = bounds.center + Vector3.Scale(bounds.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    top = Mathf.Max(top, meshFilter.transform.TransformPoint(corner).y);
                }
            }

            return top == float.MinValue ? 0f : Mathf.Max(0f, top - transform.position.y);
        }

        /// <summary>
        /// The item glows with its material's own emission while ready and goes dark otherwise.
        /// </summary>
        public void SetStatus(ItemPlayStatus status)
        {
            var material = InstancedMaterial;
            if (material == null || !material.HasFloat(EmissionIntensityID)) return;

            if (_readyEmission < 0f) _readyEmission = material.GetFloat(EmissionIntensityID);
            material.SetFloat(EmissionIntensityID, status == ItemPlayStatus.Ready ? _readyEmission : 0f);
        }

        private void OnDestroy()
        {
            _materialHelper?.Dispose();
            _materialHelper = null;
        }
    }
}
