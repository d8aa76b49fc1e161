/*
 * Serializable timing settings for the phases of a slash attack, plus a ScriptableObject wrapper
 * so a profile can be created as an asset from the Database menu. Each TimingMode chooses whether
 * a phase is driven by a DOTween ease or by the matching AnimationCurve. The speed fields act as
 * durations: WhirlwindAttackBehavior passes attackSpeed to DOTween as seconds and sums the
 * anticipate, attack and disappear speeds into a total attack time.
 */
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public class TimingProfile
    {
        public enum EffectType
        {
            Scale,
            Dissolve,
            ScaleDissolve,
            BlendBack,
            Setup,
        }

        public enum TimingMode
        {
            Tween,
            AnimationCurve
        }

        public TimingMode anticipateMode = TimingMode.Tween;
        public TimingMode blendMode = TimingMode.Tween;
        public TimingMode attackMode = TimingMode.Tween;
        public EffectType disappearType;

        public bool hasAppearFadeTime = false;

        public float anticipateStart = .1f;
        public float anticipateSpeed = .2f;
        public float appearFadeSpeed = .2f;
        public float anticipateDistance = .5f;

        public float appearSpeed = .2f;
        public float attackSpeed = .2f;
        public float disappearSpeed = .2f;

        public Ease anticipateEase;
        public Ease appearEase;
        public Ease attackEase;
        public Ease disappearEase;

        public AnimationCurve anticipateCurve;
        public AnimationCurve blendCurve;
        public AnimationCurve attackCurve;
    }
    
    [CreateAssetMenu(menuName = "Database/AttackTimingProfile")]
    public class AttackTimingProfile : ScriptableObject
    {
        [Header("Timing")]
        public TimingProfile tween;
    }
}
