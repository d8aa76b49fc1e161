/*
 * Base for weapon presentation controllers. It stores the weapon passed to Setup and supplies
 * no-op state hooks, flags that report no overrides, and null tweens for subclasses to replace.
 */
using UnityEngine;
using DG.Tweening;

namespace NORDEVEX
{
    public class RangedWeaponControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Assigned only in Setup, so subclasses that read it need base.Setup to run first, as
        /// AdvancedCrossbowController does.
        /// </summary>
        protected StandardRangedWeapon _rangedWeapon;
        public virtual Transform ProjectileMountingTransform { get; }

        public virtual void SetAttackState()
        {
        }

        public virtual void SetReadyState()
        {
        }
        
        public virtual void ResetState()
        {
        }

        public virtual bool HasAppearOverride => false;
        public virtual bool HasDisappearOverride => false;
        public virtual bool IgnorePersistentAnchor => false;
        public virtual bool HasRotationOverride => false;
        public virtual float RotationModifier => 1;

        public virtual Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            return null;
        }

        public virtual Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            return null;
        }

        public virtual void Setup(StandardRangedWeapon standardRangedWeapon)
        {
            _rangedWeapon = standardRangedWeapon;
        }
    }
}
