/*
 * Serializable charge-attack tuning: anchor data, target lead time before the charge, charge
 * distance with a DOTween Ease, rotate speed, indicator settings and a timing profile.
 */
using System;
using DG.Tweening;

namespace NORDEVEX
{
    [Serializable]
    public struct FinalBossSwordAttack4Data
    {
        public FinalBossSwordAttack4AnchorData anchorData;
        public float offsetTimeGetTargetBeforeCharge;
        public float chargeDistance;
        public Ease  chargeEase;
        public float rotateSpeed;
        public FinalBossIndicatorSetting indicatorSetting;
        public TimingProfile             timingProfile;
    }
}
