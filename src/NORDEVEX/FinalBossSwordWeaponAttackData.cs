/*
 * Serializable attack data for one weapon: direction, radius, a gyrate radius cap and growth per
 * delta time, height and angle, plus the setup structs for four attack kinds.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct FinalBossSwordWeaponAttackData
    {
        public Vector3       direction;
        public float         radius;
        
        public float maxRadiusGyrateWeapon;
        public float radiusAddPerDeltaTime;

        public float yPosition;
        public float angle;
        public FinalBossSwordAttack1Setup swordThrustData;
        public FinalBossSwordAttack2Setup swordWaveConfigure;
        public FinalBossSwordAttack3TimingProfile gyrateTimingProfile;
        public FinalBossAttack4ChargeData attackChargeData;
    }
}
