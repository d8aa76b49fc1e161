// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween): tween settings, callbacks and Sequence building.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.active && !t.creationLocked) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// DOTween also clears any custom ease curve here and, for Flash eases, rounds the
        /// overshoot value; this stub sets only easeType.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.delay = delay;
            t.elapsedDelay = 0f;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onKill = action; return t; }

        // ---- Sequence building: only before the Sequence's first update, with tweens not yet started nor nested.
        public static Sequence Append(this Sequence s, Tween t) => CanInsert(s, t) ? Insert(s, t, s.duration) : s;
        public static Sequence Join(this Sequence s, Tween t) => CanInsert(s, t) ? Insert(s, t, s.lastTweenInsertTime) : s;
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => CanInsert(s, t) ? Insert(s, t, atPosition) : s;

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s == null || !s.active || s.creationLocked) return s;
            s.lastTweenInsertTime = s.duration;
            s.duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s == null ? s : s.InsertCallback(s.duration, callback);

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s == null || !s.active || s.creationLocked || callback == null) return s;
            s.lastTweenInsertTime = atPosition;
            s.sequencedObjs.Add(new SequenceCallback(atPosition, callback));
            if (atPosition > s.duration) s.duration = atPosition;
            return s;
        }

        static bool CanInsert(Sequence s, Tween t)
        {
            if (s == null || !s.active || s.creationLocked) return false;
            if (t == null || !t.active || t.isSequenced || t.creationLocked || t == s)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween that is killed, nested or already started cannot be added to a Sequence");
                return false;
            }
            return true;
        }

        // As DOTween: a nested tween's delay becomes part of its position, and it is no longer ticked on its own.
        static Sequence Insert(Sequence s, Tween t, float atPosition)
        {
            TweenManager.Remove(t);
            atPosition += t.delay;
            s.lastTweenInsertTime = atPosition;
            t.isSequenced = t.creationLocked = true;
            if (t.loops == -1) t.loops = 1;
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0f;
            t.delayComplete = true;
            t.sequencedPosition = atPosition;
            t.sequencedEndPosition = atPosition + t.duration * t.loops;
            if (t.sequencedEndPosition > s.duration) s.duration = t.sequencedEndPosition;
            s.sequencedObjs.Add(t);
            return s;
        }
    }
}
