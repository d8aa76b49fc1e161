/*
 * Serializable per-shot weapon settings with no methods, shown in the Unity inspector under
 * headers for the prototype shot, projectile, spinning, transform and appear groups. Ease fields
 * use DOTween easing types, and the nested enums define the curve and passthrough choices.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class WeaponShot
    {
        /// <summary>
        /// Fields of this type start at Default, the zero member, unless set.
        /// </summary>
        public enum ProjectileCurveType
        {
            Default,
            CurveTypeI,
            CurveTypeII
        }
        public ProjectileCurveType projectileCurveType;
        [Header("Prototype Shot")]
        public ProjectileOrbitType projectileOrbitType;
        public ImpactType projectileImpactType = ImpactType.Meele;
        public bool noSequenceTimeScale;
        public bool useSequenceTimeScaleMultiplier;

        public Vector2 angleAxis = new Vector2(-65f, 65f);
        public Vector2 angleOffset = new Vector2(-10f, 45f);
        public Vector2 distanceP2 = new Vector2(3f, 4f);
        /// <summary>
        /// Range limits the inspector slider to 0 to 1 here and 1 to 2 below; values assigned from
        /// code are not clamped by the attribute.
        /// </summary>
        [Range(0f, 1f)] public float scaleP3Relative_P2_P4 = 0.5f;
        [Range(1f, 2f)] public float p3PosYMultiplier = 1f;

        public float rangeDistanceMapping = 2f;

        /// <summary>
        /// passthroughMode starts at None, the zero member.
        /// </summary>
        public enum PassthroughMode
        {
            None,
            Always,
            Counting,
            OnCrit
        }
        [Header("Projectile Config")]
        public PassthroughMode passthroughMode;

        [Header("Spinning")]
        public bool enableSpinning;
        public float spinSpeed;
        public bool fixedSpinAxis;

        [Header("Setup Transform")]
        public float weaponScale = 1f;
        public float weaponOffsetY = 1f;
        public float projectileScale = 1f;
        /// <summary>
        /// Identity defaults here and below represent zero rotation.
        /// </summary>
        public Quaternion weaponOffsetRotate = Quaternion.identity;
        public Vector3 jitterWeaponRotateRandomAxis = Vector3.zero;
        public Quaternion projectileOffsetRotate = Quaternion.identity;
        public float weaponScaleForwardDistance = 0.75f;
        public float projectileScaleForwardDistance = 0.25f;

        [Header("Setup Appear")]
        public float weaponAppearDuration = 1f;

        [Tooltip("appearSpeed = the duration of the appear phrase")]
        public float weaponAppearSpeed = 0.3f;
        public Ease weaponAppearEase = Ease.OutCubic;
        public float weaponDisappearSpeed = 0.3f;
        public Ease weaponDisappearEase = Ease.InCubic;
        /// <summary>
        /// Declared after the Setup Appear header, so the inspector lists this field and
        /// passthroughCount in that group.
        /// </summary>
        public float sequenceTimeScaleMultiplier = 1f;
        public int passthroughCount = 1;
    }
}
