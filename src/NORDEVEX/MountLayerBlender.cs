/*
 * Inspector helper that builds an ItemTransformBlend between the melee and mount transforms at
 * Start, then reapplies the serialized weight whenever a field is edited after Start has run.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class MountLayerBlender : MonoBehaviour
    {
        [SerializeField] private Transform mntTransform;
        [SerializeField] private Transform meleeTransform;
        [SerializeField] private float _blendWeight;

        private ItemTransformBlend _blender;

        void Start()
        {
            _blender = new ItemTransformBlend(meleeTransform, mntTransform);
        }

        void OnValidate()
        {
            if (_blender != null)
            {
                _blender.ApplyWeight(_blendWeight);
            }
        }
    }
}
