/*
 * Serializable thrown-weapon settings with no logic. Each field matches a WeaponShot field in
 * name, type and default value, under the same inspector headers.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class WeaponThrownConfiguration
    {
        /// <summary>
        /// Having no header, this shows above the Spinning group.
        /// </summary>
        public ProjectileOrbitType projectileOrbitType;

        [Header("Spinning")]
        public bool enableSpinning;
        public float spinSpeed;

        [Header("Setup Transform")]
        public float weaponScale = 1f;
        public float weaponScaleForwardDistance = 0.75f;
        public Quaternion weaponOffsetRotate = Quaternion.identity;

        [Header("Setup Appear")]
        public float weaponAppearSpeed = 0.3f;
        public Ease weaponAppearEase = Ease.OutCubic;
    }
}
