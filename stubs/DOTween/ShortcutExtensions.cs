// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): the Transform and Material shortcuts the game calls.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target) =>
            TweenManager.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e)).SetTarget(target);

        static TweenerCore<Vector4, Vector4, VectorOptions> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration, object target) =>
            TweenManager.Add(new TweenerCore<Vector4, Vector4, VectorOptions>(getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e)).SetTarget(target);

        // ---- Transform
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(() => target.position, x => target.position = x, endValue, duration, target);

        /// <summary>
        /// The snapping argument is ignored by these move shortcuts. DOTween rounds the tweened
        /// values to whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            To(() => target.position, x => { var p = target.position; p.y = x.y; target.position = p; }, new Vector3(0f, endValue, 0f), duration, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(() => target.localPosition, x => target.localPosition = x, endValue, duration, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(() => target.localScale, x => target.localScale = x, endValue, duration, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut, randomnessMode);

        /// <summary>
        /// Randomness and randomnessMode are ignored: every offset is an independent random point
        /// in the unit sphere. DOTween uses randomness to limit how far the direction changes
        /// between steps.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            TweenManager.Add(new ShakeTweener(() => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, fadeOut)).SetTarget(target);

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            TweenManager.Add(new ShakeTweener(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration,
                new Vector3(strength, strength, strength), vibrato, fadeOut)).SetTarget(target);

        // ---- Material
        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration) =>
            DOTween.To(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration).SetTarget(target);

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration) =>
            DOTween.To(() => target.GetFloat(propertyID), x => target.SetFloat(propertyID, x), endValue, duration).SetTarget(target);

        public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, string property, float duration) =>
            To(() => target.GetVector(property), x => target.SetVector(property, x), endValue, duration, target);
    }

    // A shake: random offsets from the start value, one every 1/vibrato s, weaker towards the end when fadeOut, back to the start at the end.
    internal sealed class ShakeTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Vector3 strength;
        readonly int vibrato;
        readonly bool fadeOut;
        Vector3 start;
        Vector3[] offsets;

        internal ShakeTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.fadeOut = fadeOut;
        }

        internal override void Startup()
        {
            start = getter();
            int count = Mathf.Max(2, (int)(vibrato * duration));
            offsets = new Vector3[count + 1];
            for (int i = 1; i < count; i++)
            {
                float k = fadeOut ? 1f - (float)(i - 1) / count : 1f;
                var d = Random.insideUnitSphere;
                offsets[i] = new Vector3(d.x * strength.x, d.y * strength.y, d.z * strength.z) * k;
            }
        }

        internal override void ApplyEased(float eased)
        {
            float f = Mathf.Clamp01(eased) * (offsets.Length - 1);
            int i = Mathf.Min((int)f, offsets.Length - 2);
            setter(start + Vector3.Lerp(offsets[i], offsets[i + 1], f - i));
        }
    }
}
