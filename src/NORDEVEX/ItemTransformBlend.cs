/*
 * Blends an item's visible transform from its resting pose toward a mount target's pose by a
 * weight. Each constructor picks a source transform and a target transform, and PrepareMatrix
 * takes a snapshot of both poses. Each weight call first restores the source's snapshot local pose
 * and then interpolates scale, rotation and position from there, so results never build up from
 * one call to the next. UpdateTarget chooses between following the live target and the snapshot.
 * DoBlendWeight and DoBlendWeightLateRotation drive the weight over time through DOTween.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public class ItemTransformBlend
    {
        private Transform _mntTransform;
        
        private Transform _atkTransform;
        private Transform _fromMainTransform;
        private Transform _toMainTransform;
        
        private Vector3 _fromScale;
        private Vector3 _fromLocalScale;
        private Vector3 _toLocalScale;
        private Vector3 _toScale;
        
        private Quaternion _rotationDiff;
        private Quaternion _fromRotation;
        private Quaternion _fromLocalRotation;
        private Quaternion _toRotation;

        private Vector3 _fromLocalOrigin;
        private Vector3 _toOrigin;

        private float _blendWeight;

        /// <summary>
        /// When true, weight calls read the target's current world position and rotation, so the
        /// blend follows a moving mount; when false they use the pose captured by the last
        /// PrepareMatrix.
        /// </summary>
        public bool UpdateTarget { get; set; }
        
        /// <summary>
        /// Invoked before the transform changes, with the previous and the new weight, for example
        /// (0.3, 0.5).
        /// </summary>
        public System.Action<float, float> OnApplyWeight; // from, to
        

        public ItemTransformBlend(Transform atkTransform, IMountingSlot mountingSlot)
        {
            _atkTransform = atkTransform;
            _mntTransform = mountingSlot.Transform;

            // The source is the first MeshRenderer's transform on atkTransform or its children;
            // failing that, it is the parent of the first SkinnedMeshRenderer, so one of the two
            // renderers must exist or the lookup below dereferences null.
            var mRenderer = _atkTransform.GetComponentInChildren<MeshRenderer>();
            
            if (mRenderer == null)
            {
                var sRenderer = _atkTransform.GetComponentInChildren<SkinnedMeshRenderer>();
                _fromMainTransform = sRenderer.transform.parent;
            }
            else
            {
                _fromMainTransform = mRenderer.transform;
            }
            
            _toMainTransform = mountingSlot.ItemTransform;

            PrepareMatrix();
        }
        
        /// <summary>
        /// Blends the weapon controller's own transform directly, without searching for a renderer.
        /// </summary>
        public ItemTransformBlend(MeleeWeaponController meleeWeaponController, IMountingSlot mountingSlot)
        {
            _atkTransform = meleeWeaponController.transform;
            _mntTransform = mountingSlot.Transform;
            _fromMainTransform = meleeWeaponController.transform;
            _toMainTransform = mountingSlot.ItemTransform;

            PrepareMatrix();
        }
        
        public ItemTransformBlend(Transform atkTransform, Transform mntTransform)
        {
            _atkTransform = atkTransform;
            _mntTransform = mntTransform;

            var mRenderer = _atkTransform.GetComponentInChildren<MeshRenderer>();
            
            if (mRenderer == null)
            {
                var sRenderer = _atkTransform.GetComponentInChildren<SkinnedMeshRenderer>();
                _fromMainTransform = sRenderer.transform.parent;
            }
            else
            {
                _fromMainTransform = mRenderer.transform;
            }
            
            // The target is the first MeshRenderer under mntTransform, so the mount hierarchy must
            // contain one.
            _toMainTransform = _mntTransform.GetComponentInChildren<MeshRenderer>().transform;

            PrepareMatrix();
        }

        /// <summary>
        /// Every weight call resets the source to these values, so this must run again through
        /// Rebuild whenever the source's rest pose or the snapshot target pose changes.
        /// </summary>
        private void PrepareMatrix()
        {
            // Pre calculate matrix
            _fromScale = _fromMainTransform.lossyScale;
            _toScale = _toMainTransform.lossyScale;
            
            _fromLocalScale = _fromMainTransform.localScale;
            // Keeps the source's parent scale and reaches the target's world scale: local (1,1,1),
            // lossy (2,2,2) and target lossy (1,1,1) give 1 * 1/2 = 0.5 per axis.
            _toLocalScale = (Vector3)((float3)_fromLocalScale * ((float3)_toScale / (float3)_fromScale));
            
            _fromLocalOrigin = _fromMainTransform.localPosition;

            // Only the target's world position is stored; the source's world position is
            // recomputed on each call from its restored local pose, so it follows the parent's
            // current movement.
            _toOrigin = _toMainTransform.position;
            
            _fromRotation = _fromMainTransform.rotation;
            _fromLocalRotation = _fromMainTransform.localRotation;
            _toRotation = _toMainTransform.rotation;
        }

        public void Rebuild()
        {
            PrepareMatrix();
        }

        public void ApplyWeight(float weight)
        {
            // Fires before the large-angle branch too, so listeners see every call in both modes.
            OnApplyWeight?.Invoke(_blendWeight, weight);
            if (EnableApplyWeightLargeAngle)
            {
                ApplyWeightLargeAngle(weight);
                return;
            }
            
            // Restoring the captured local pose first makes each call absolute: weight 0.5 gives
            // the same result whether the previous call used 0.2 or 0.9.
            _blendWeight = weight;

            // Reset origin to totally
            _fromMainTransform.localPosition = _fromLocalOrigin;
            _fromMainTransform.localScale = _fromLocalScale;
            _fromMainTransform.localRotation = _fromLocalRotation;

            var fromPos = _fromMainTransform.position;
            var fromRot = _fromMainTransform.rotation;
            
            // Lerp and Slerp clamp the weight to [0,1]: weight 0 leaves the rest pose and weight 1
            // lands on the target pose.
            _fromMainTransform.localScale = Vector3.Lerp(_fromLocalScale, _toLocalScale, weight);
            _fromMainTransform.rotation = Quaternion.Slerp(fromRot, UpdateTarget ? _toMainTransform.rotation : _toRotation, weight);
            _fromMainTransform.position = Vector3.Lerp(fromPos, UpdateTarget ? _toMainTransform.position : _toOrigin, weight);
        }
        
        public bool EnableApplyWeightLargeAngle { get; set; }
        
        /// <summary>
        /// After the first large-angle call, firstTime is true and the start values hold the world
        /// pose that call produced; no code in this class resets them, Rebuild included.
        /// </summary>
        private bool firstTime;
        private Vector3? startMainTransformPos;
        private Quaternion? startMainTransformRot;
    
        /// <summary>
        /// Follows the same reset-and-interpolate steps as ApplyWeight. With UpdateTarget set, the
        /// first call blends toward the live target and records the pose it produces, and every
        /// later call blends toward that recorded pose instead. Without UpdateTarget it uses the
        /// snapshot target.
        /// </summary>
        private void ApplyWeightLargeAngle(float weight)
        {
            var toPos = UpdateTarget ? _fromMainTransform.position : _toOrigin;
            var toRot = UpdateTarget ? _fromMainTransform.rotation : _toRotation;

            if (startMainTransformPos != null && startMainTransformRot != null)
            {
                toPos = startMainTransformPos.Value;
                toRot = startMainTransformRot.Value;
            }
            
            _blendWeight = weight;

            // Reset origin to totally
            _fromMainTransform.localPosition = _fromLocalOrigin;
            _fromMainTransform.localScale = _fromLocalScale;
            _fromMainTransform.localRotation = _fromLocalRotation;

            var fromPos = _fromMainTransform.position;
            var fromRot = _fromMainTransform.rotation;
            
            _fromMainTransform.localScale = Vector3.Lerp(_fromLocalScale, _toLocalScale, weight);
            _fromMainTransform.rotation = Quaternion.Slerp(fromRot, UpdateTarget ? (firstTime ? toRot : _toMainTransform.rotation) : _toRotation, weight);
            _fromMainTransform.position = Vector3.Lerp(fromPos, UpdateTarget ? (firstTime ? toPos : _toMainTransform.position) : _toOrigin, weight);

            if (!firstTime)
            {
                firstTime = true;
                startMainTransformPos = _fromMainTransform.position;
                startMainTransformRot = _fromMainTransform.rotation;

            }
        }

        public TweenerCore<float, float, FloatOptions> DoBlendWeight(float fromValue, float endValue, float duration)
        {
            // The getter always returns fromValue, so DOTween starts there and calls ApplyWeight
            // with each interpolated value up to endValue over duration seconds; the returned
            // tweener lets the caller set an ease or kill it.
            return DOTween.To(()=>fromValue, ApplyWeight, endValue, duration);
        }
        /// <summary>
        /// Works like ApplyWeight but ignores the large-angle mode and holds the rest rotation
        /// until the weight passes 0.6.
        /// </summary>
        public void DoBlendWeightLateRotation(float weight)
        {
            OnApplyWeight?.Invoke(_blendWeight, weight);
            _blendWeight = weight;

            // Reset origin to totally
            _fromMainTransform.localPosition = _fromLocalOrigin;
            _fromMainTransform.localScale = _fromLocalScale;
            _fromMainTransform.localRotation = _fromLocalRotation;

            var fromPos = _fromMainTransform.position;
            var fromRot = _fromMainTransform.rotation;
            
            _fromMainTransform.localScale = Vector3.Lerp(_fromLocalScale, _toLocalScale, weight);
            
            // At 0.6 or below the rotation stays at the restored rest rotation; just above that it
            // jumps partway, for example weight 0.61 rotates 61% of the way to the target.
            if(weight > 0.6f)
                _fromMainTransform.rotation = Quaternion.Slerp(fromRot, UpdateTarget ? _toMainTransform.rotation : _toRotation, weight);
            
            _fromMainTransform.position = Vector3.Lerp(fromPos, UpdateTarget ? _toMainTransform.position : _toOrigin, weight);
            
        }
        public TweenerCore<float, float, FloatOptions> DoBlendWeightLateRotation(float fromValue, float endValue, float duration)
        {
            // Tweens the weight the same way as DoBlendWeight but drives the late-rotation
            // variant.
            return DOTween.To(()=>fromValue, DoBlendWeightLateRotation, endValue, duration);
        }

    }
}
