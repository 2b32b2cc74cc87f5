// Stand-in for DOTween (DG.Tweening): tweens, their settings and callbacks, and the runner that
// plays them in the engine's frames (hooked on Engine.FrameUpdated). A tween waits its delay,
// then takes its value from where it is at that moment to its end value over its duration,
// shaped by its ease, calling OnStart, OnUpdate each frame, then OnComplete. SetUpdate(true) runs
// it on unscaled time. A Late tween runs with the others: the engine stand-in has no hook after LateUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        OutQuad,
        OutBack
    }

    public enum UpdateType
    {
        Normal,
        Late
    }

    public enum RotateMode
    {
        Fast
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Ignore,
        Full3D
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal UpdateType updateType;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal bool active = true;
        internal bool firstUpdateIsNow;
        float elapsed;
        bool started;

        internal abstract void Startup();
        internal abstract void Apply(float easedPosition);

        internal void Advance(float dt)
        {
            elapsed += dt;
            if (!started)
            {
                if (elapsed < delay)
                    return;
                started = true;
                Startup();
                onStart?.Invoke();
                if (!active)
                    return;
            }
            float position = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            Apply(Evaluate(ease, position));
            onUpdate?.Invoke();
            if (position >= 1f && active)
                Finish();
        }

        internal void Kill(bool complete)
        {
            if (!active)
                return;
            if (!complete)
            {
                active = false;
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            Apply(Evaluate(ease, 1f));
            Finish();
        }

        void Finish()
        {
            active = false;
            onComplete?.Invoke();
        }

        // The standard easing curves, over a position from 0 to 1.
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine:
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine:
                    return (1f - Mathf.Cos(Mathf.PI * t)) / 2f;
                case Ease.OutBack:
                    const float overshoot = 1.70158f;
                    float u = t - 1f;
                    return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween of any value: read at start, written each frame from the start and end values.
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> between;
        readonly T end;
        T start;

        internal ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> between)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.between = between;
        }

        internal override void Startup() => start = getter();
        internal override void Apply(float easedPosition) => setter(between(start, end, easedPosition));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // DOKill and DOTween.Kill on this object then stop the tween.
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        // True: the tween runs on unscaled time, so a paused game (timeScale 0) does not stop it.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Killed and completed tweens are no longer playing; one waiting on its delay is.
        public static bool IsPlaying(this Tween t) => t.active;
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static int updatedFrame;
        static bool newWorld = true;

        static DOTween()
        {
            Engine.FrameUpdated += Update;
            // Engine.Reset ends the old world: its tweens go with it.
            Engine.WorldReset += () =>
            {
                tweens.Clear();
                newWorld = true;
            };
        }

        public static Tweener To(DG.Tweening.Core.DOGetter<float> getter, DG.Tweening.Core.DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(() => getter(), v => setter(v), endValue, duration, Mathf.LerpUnclamped));
        }

        // Stops the tweens whose target is this object; with complete, they jump to their end first.
        public static int Kill(object targetOrId, bool complete = false)
        {
            CheckWorld();
            int count = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && t.target != null && ReferenceEquals(t.target, targetOrId))
                {
                    t.Kill(complete);
                    count++;
                }
            return count;
        }

        internal static Tweener Add(Tweener t, object target = null)
        {
            CheckWorld();
            t.target = target;
            // Made during a frame's updates, before the tweens ran: it starts in this frame.
            t.firstUpdateIsNow = Time.frameCount != updatedFrame;
            tweens.Add(t);
            return t;
        }

        // A new world (the first one, or one after Engine.Reset) counts its frames from where it is first used.
        static void CheckWorld()
        {
            if (!newWorld)
                return;
            newWorld = false;
            updatedFrame = Time.frameCount;
        }

        static void Update()
        {
            CheckWorld();
            updatedFrame = Time.frameCount;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active)
                    continue;
                // As DOTween's safe mode: a tween whose target was destroyed stops, without callbacks.
                if (t.target is Object o && !o)
                {
                    t.active = false;
                    continue;
                }
                float dt = t.firstUpdateIsNow ? 0f : t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                t.firstUpdateIsNow = false;
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    t.active = false;
                    Debug.LogUncaught(e);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
