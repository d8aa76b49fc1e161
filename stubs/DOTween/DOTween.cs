// Stand-in for DG.Tweening.DOTween and DOVirtual (DOTween): tween creation, and the manager ticking tweens from the host loop.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e));

        // As DOTween's int plugin: the value is rounded at each step.
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            TweenManager.Add(new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, (a, b, e) => (int)Math.Round(a + (b - a) * e)));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Alive().Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList())
            {
                if (!t.active) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = TweenManager.Alive().ToList();
            foreach (var t in all) t.Kill(complete);
            return all.Count;
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            DOTween.To(() => from, x => { from = x; onVirtualUpdate(x); }, to, duration);

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Sequence().AppendInterval(delay).OnStepComplete(callback).SetUpdate(ignoreTimeScale).SetAutoKill(true);
    }

    // The top-level tweens, ticked once a frame before the ECS world's update (the first of Host.AfterCoroutines).
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        static TweenManager() => Host.ResetHooks.Add(Clear);

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked) { hooked = true; Host.AfterCoroutines.Insert(0, Update); }
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);
        internal static IEnumerable<Tween> Alive() => tweens.Where(t => t.active);

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.isPlaying) continue;
                if (t.TargetDestroyed) { t.Despawn(); continue; }
                t.creationLocked = true;
                // Only the tween's own timeScale scales this step. DOTween also multiplies it by
                // its global DOTween.timeScale, which is not applied here.
                float dt = (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay) continue;
                    dt = t.elapsedDelay - t.delay;
                    t.elapsedDelay = t.delay;
                    t.delayComplete = true;
                }
                t.Goto(t.fullPosition + dt, true);
                if (t.active && t.isComplete && t.autoKill) t.Despawn();
            }
            tweens.RemoveAll(t => !t.active);
        }

        static void Clear()
        {
            foreach (var t in tweens) t.active = t.isPlaying = false;
            tweens.Clear();
        }
    }
}
