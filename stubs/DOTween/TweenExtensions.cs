// Stand-in for DG.Tweening.TweenExtensions (DOTween): controlling and querying a tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Nested tweens are controlled by their Sequence only, as in DOTween.
        static bool Controllable(Tween t) => t != null && t.active && !t.isSequenced;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete)
            {
                t.Complete();
                if (!t.active) return;
            }
            t.Despawn();
        }

        public static void Complete(this Tween t)
        {
            if (!Controllable(t) || t.loops < 0) return;
            t.delayComplete = true;
            t.Goto(t.FullDuration, false);
            if (t.active && t.isComplete && t.autoKill) t.Despawn();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!Controllable(t) || t.isPlaying || t.isComplete) return t;
            t.isPlaying = true;
            if (t.playedOnce && t.delayComplete) t.Fire(t.onPlay);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (!Controllable(t) || !t.isPlaying) return t;
            t.isPlaying = false;
            t.Fire(t.onPause);
            return t;
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (!Controllable(t)) return;
            bool wasPlaying = t.isPlaying;
            t.isPlaying = false;
            if (includeDelay) { t.elapsedDelay = 0f; t.delayComplete = t.delay <= 0f; }
            if (!t.startupDone) t.Goto(0f, false);
            if (!t.active) return;
            t.ResetPosition();
            if (wasPlaying) t.Fire(t.onPause);
            t.Fire(t.onRewind);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (!Controllable(t)) return;
            bool wasPaused = !t.isPlaying;
            if (changeDelayTo >= 0 && t is Tweener) t.delay = changeDelayTo;
            t.Rewind(includeDelay);
            if (!t.active) return;
            t.isPlaying = true;
            if (wasPaused && t.playedOnce && t.delayComplete) t.Fire(t.onPlay);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return -1f;
            return includeLoops ? t.FullDuration : t.duration;
        }
    }
}
