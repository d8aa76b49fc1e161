// Stand-in for DG.Tweening.DOTweenAnimation (DOTween Pro): a component that makes its tween from its fields in Awake.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation, PunchScale,
            ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize,
            CameraPixelRect, CameraRect, UIWidthHeight, FillAmount
        }

        public AnimationType animationType;
        public float delay, duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public LoopType loopType = LoopType.Restart;
        public int loops = 1;
        public string id = "";
        public bool isRelative, isFrom, isIndependentUpdate, autoKill = true, autoPlay = true, autoGenerate = true, isActive = true;
        public bool optionalBool0;   // Scale: uniform, to endValueFloat
        public float endValueFloat;
        public Vector3 endValueV3;
        [NonSerialized] public Tween tween;

        void Awake()
        {
            if (isActive && autoGenerate) CreateTween();
        }

        void OnDestroy()
        {
            if (tween != null && tween.IsActive()) tween.Kill();
            tween = null;
        }

        // Transform animations move the Transform; the others (colors, fades, texts, cameras) only take their time here.
        public void CreateTween()
        {
            var tr = transform;
            switch (animationType)
            {
                case AnimationType.Move: tween = Make(() => tr.position, x => tr.position = x, endValueV3); break;
                case AnimationType.LocalMove: tween = Make(() => tr.localPosition, x => tr.localPosition = x, endValueV3); break;
                // Euler angles are lerped one component at a time from the current angles, without
                // the rotation modes that DOTween Pro offers for this animation.
                case AnimationType.Rotate: tween = Make(() => tr.eulerAngles, x => tr.rotation = Quaternion.Euler(x), endValueV3); break;
                case AnimationType.LocalRotate: tween = Make(() => tr.localEulerAngles, x => tr.localRotation = Quaternion.Euler(x), endValueV3); break;
                case AnimationType.Scale:
                    tween = Make(() => tr.localScale, x => tr.localScale = x, optionalBool0 ? new Vector3(endValueFloat, endValueFloat, endValueFloat) : endValueV3);
                    break;
                // Punch and shake types also land here, so in this stub they move nothing. DOTween
                // Pro moves the Transform for them.
                default: tween = DOTween.To(() => 0f, _ => { }, 1f, duration); break;
            }
            tween.SetTarget(gameObject).SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill)
                .OnKill(() => tween = null).SetEase(easeType).SetUpdate(isIndependentUpdate);
            if (!string.IsNullOrEmpty(id)) tween.id = id;
            if (!autoPlay) tween.Pause();
        }

        Tween Make(Core.DOGetter<Vector3> get, Core.DOSetter<Vector3> set, Vector3 value)
        {
            var current = get();
            var end = isRelative ? current + value : value;
            if (isFrom) { set(end); end = current; }
            return ShortcutExtensions.To(get, set, end, duration, null);
        }

        public void DOPlay() => tween?.Play();
        public void DOPause() => tween?.Pause();
        public void DORewind() => tween?.Rewind();
    }
}
