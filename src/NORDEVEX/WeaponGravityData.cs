/*
 * Serializable references to a weapon's Collider, Rigidbody and FinalBossSwordWeapon component.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct WeaponGravityData
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public FinalBossSwordWeapon finalBossSwordWeapon;
    }
}
