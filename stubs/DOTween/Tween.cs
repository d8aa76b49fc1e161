// Stand-in for DG.Tweening.Tween, Tweener, Sequence and DG.Tweening.Core.TweenerCore (DOTween): tweens that run over the host's frames.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween : ABSSequentiable
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        public float easeOvershootOrAmplitude = 1.70158f, easePeriod;

        internal Ease easeType = Ease.OutQuad;
        internal bool isIndependentUpdate, autoKill = true;
        internal float duration, delay, elapsedDelay;
        internal bool delayComplete = true;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool active = true, isPlaying = true, isComplete, startupDone, playedOnce, creationLocked, isSequenced, failed;
        internal int completedLoops;
        internal float fullPosition;   // from the start, loops included, delay excluded
        public float position { get; internal set; }   // within the current loop

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal virtual void Startup() { }
        internal abstract void ApplyAt(float time, bool update);   // a time within one loop (Yoyo already mirrored)
        internal abstract void ApplyStart();

        // Moves to 'to' (full position, delay excluded), applying values and firing callbacks. 'update' is a frame's
        // update (OnStart/OnPlay and a Sequence's own callbacks fire); otherwise a jump as Complete makes.
        internal void Goto(float to, bool update)
        {
            if (!active || isComplete && to >= FullDuration) return;
            if (!startupDone)
            {
                startupDone = true;
                try { Startup(); } catch (Exception e) { Fail(e); return; }
            }
            if (update && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart); if (!active) return;
                Fire(onPlay); if (!active) return;
            }
            if (duration <= 0f && loops < 0) loops = 1;
            to = Math.Max(0f, Math.Min(to, FullDuration));
            int reached = duration > 0f ? (int)(to / duration) : loops;
            if (loops >= 0) reached = Math.Min(reached, loops);
            while (completedLoops < reached)
            {
                if (!ApplyLoop(duration, update)) return;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) break;
                Fire(onStepComplete); if (!active) return;
                if (this is Sequence s) s.RewindChildren();
            }
            bool complete = loops >= 0 && completedLoops >= loops;
            position = complete ? duration : to - completedLoops * duration;
            fullPosition = to;
            if (!complete && !ApplyLoop(position, update)) return;
            Fire(onUpdate); if (!active) return;
            if (complete && !isComplete)
            {
                isComplete = true;
                isPlaying = false;
                Fire(onStepComplete); if (!active) return;
                Fire(onComplete);
            }
        }

        bool ApplyLoop(float time, bool update)
        {
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1) time = duration - time;
            try { ApplyAt(time, update); }
            catch (Exception e) { Fail(e); return false; }
            return active;
        }

        // DOTween's safe mode: a tween whose getter or setter throws is killed; a nested one is skipped by its Sequence.
        internal void Fail(Exception e)
        {
            UnityEngine.Debug.LogWarning($"DOTween: a tween failed and was {(isSequenced ? "skipped" : "killed")}: {e}");
            if (isSequenced) failed = true;
            else Despawn();
        }

        internal void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogWarning($"DOTween: an error inside a tween callback was taken care of: {e}"); }
        }

        // Back to the start: applied values set back, nested callbacks armed again.
        internal void ResetPosition()
        {
            if (startupDone && !failed)
                try { ApplyStart(); } catch (Exception e) { Fail(e); }
            completedLoops = 0;
            position = 0f;
            fullPosition = 0f;
            isComplete = false;
        }

        internal void Despawn()
        {
            if (!active) return;
            active = isPlaying = false;
            Fire(onKill);
            if (this is Sequence s)
                foreach (var t in s.sequencedObjs.OfType<Tween>()) t.Despawn();
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;
    }

    public abstract class Tweener : Tween
    {
        internal abstract void ApplyEased(float eased);
        internal override void ApplyAt(float time, bool update) =>
            ApplyEased(EaseManager.Evaluate(easeType, time, duration, easeOvershootOrAmplitude, easePeriod));
        internal override void ApplyStart() => ApplyEased(0f);
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<ABSSequentiable> sequencedObjs = new List<ABSSequentiable>();
        internal float lastTweenInsertTime;
        List<ABSSequentiable> sorted;

        internal Sequence() { easeType = Ease.Linear; }

        internal override void Startup() => sorted = sequencedObjs.OrderBy(o => o.sequencedPosition).ToList();

        // Nested tweens and callbacks up to 'time', in the order of their positions: what was passed is completed.
        internal override void ApplyAt(float time, bool update)
        {
            float to = time >= duration ? duration
                : easeType == Ease.Linear ? time : EaseManager.Evaluate(easeType, time, duration, easeOvershootOrAmplitude, easePeriod) * duration;
            // Nested tweens and callbacks are only ever moved forward here. A Yoyo Sequence's
            // mirrored time therefore does not play its children backwards, as DOTween does.
            foreach (var o in sorted)
            {
                if (o.sequencedPosition > to) break;
                if (o is SequenceCallback c)
                {
                    if (c.fired) continue;
                    c.fired = true;
                    if (update) Fire(c.onStart);
                }
                else if (o is Tween t && t.active && !t.failed && !t.isComplete)
                {
                    if (t.TargetDestroyed) { t.failed = true; continue; }
                    t.Goto(Math.Min(to - t.sequencedPosition, t.FullDuration), update);
                }
                if (!active) return;
            }
        }

        internal override void ApplyStart() => RewindChildren();

        internal void RewindChildren()
        {
            if (sorted == null) return;
            for (int i = sorted.Count - 1; i >= 0; i--)
            {
                if (sorted[i] is SequenceCallback c) c.fired = false;
                else if (sorted[i] is Tween t) t.ResetPosition();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class ABSSequentiable
    {
        internal float sequencedPosition, sequencedEndPosition;
        internal TweenCallback onStart;
    }

    internal sealed class SequenceCallback : ABSSequentiable
    {
        internal bool fired;
        internal SequenceCallback(float position, TweenCallback callback) { sequencedPosition = sequencedEndPosition = position; onStart = callback; }
    }

    // T1 is the type the getter and setter use, T2 the one stored; here they are always the same.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue, endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        readonly Func<T2, T2, float, T1> lerp;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T2, T2, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup() => startValue = (T2)(object)getter();
        internal override void ApplyEased(float eased) => setter(lerp(startValue, endValue, eased));
    }
}
