// Stand-in for DOTween (DG.Tweening): tweens, sequences and eases, run by DOTween.ManualUpdate.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only Restart and Yoyo are declared in this stub, while DOTween's LoopType also has
    /// Incremental.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// Only Fast and FastBeyond360 are declared in this stub, while DOTween's RotateMode also has
    /// WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }
    // The game's eases, numbered as in DOTween: Easing.Eval reads the family and kind from the number.
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InCubic = 8, InOutCubic = 10, InOutExpo = 19, OutBounce = 30, InOutBounce, Flash }

    public abstract class Tween
    {
        internal float duration; internal int loops = 1; internal LoopType loopType; internal Ease ease;
        internal int completedLoops; internal float loopPos;
        internal bool active = true, playing = true, started, completed, sequenced;
        internal object target;
        internal TweenCallback onStart, onComplete, onKill;

        internal float Elapsed => completedLoops * duration + loopPos;
        internal float FullDuration => loops < 0 ? duration : duration * loops;
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal virtual void Startup() { }
        internal abstract void Apply(float eased, float raw);
        internal virtual void OnLoopRestart() { }

        void Render(int loop, float time)
        {
            float t = duration > 0 ? Math.Clamp(time / duration, 0f, 1f) : 1f;
            float e = loopType == LoopType.Yoyo && loop % 2 == 1 ? Easing.Eval(ease, 1f - t) : Easing.Eval(ease, t);
            Apply(e, t);
        }

        internal void Advance(float dt)
        {
            if (!active || completed) return;
            if (!started) { started = true; Startup(); onStart?.Invoke(); if (!active) return; }
            if (duration <= 0f)
            {
                Render(0, 0f);
                if (loops >= 0) { completedLoops = loops; Finish(); }
                return;
            }
            loopPos += dt;
            while (loopPos >= duration)
            {
                Render(completedLoops, duration);
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) { completedLoops = loops - 1; loopPos = duration; Finish(); return; }
                loopPos -= duration;
                OnLoopRestart();
                if (!active) return;
            }
            Render(completedLoops, loopPos);
        }

        internal void GoTo(float elapsed)
        {
            if (started && elapsed < Elapsed) Rewind();
            Advance(elapsed - (started ? Elapsed : 0f));
        }

        internal void Rewind()
        {
            if (!started) return;
            completedLoops = 0; loopPos = 0f; completed = false;
            OnLoopRestart();
            Render(0, 0f);
        }

        void Finish()
        {
            completed = true; playing = false;
            onComplete?.Invoke();
            if (!sequenced) DoKill();
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false; playing = false;
            onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween { }

    internal sealed class DelegateTweener : Tweener
    {
        internal Action startup; internal Action<float> apply;
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(float eased, float raw) { if (!TargetGone) apply(eased); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t)> items = new List<(float, Tween)>();
        float lastAt;
        internal Sequence() { ease = Ease.Linear; }

        internal Sequence Add(float at, Tween t)
        {
            if (t == null) return this;
            t.sequenced = true; t.playing = true;
            items.Add((at, t)); lastAt = at;
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }
        public Sequence Append(Tween t) => Add(duration, t);
        public Sequence Join(Tween t) => Add(lastAt, t);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        internal override void Apply(float eased, float raw)
        {
            float time = Math.Clamp(eased, 0f, 1f) * duration;
            foreach (var (at, t) in items.ToArray())
            {
                if (!t.active) continue;
                float local = time - at;
                if (local >= 0f) t.GoTo(Math.Min(local, t.FullDuration));
                else if (t.started && t.Elapsed > 0f) t.Rewind();
            }
        }

        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--) if (items[i].t.active) items[i].t.Rewind();
        }

        internal override void DoKill()
        {
            if (!active) return;
            foreach (var (_, t) in items) { t.active = false; t.playing = false; }
            base.DoKill();
        }
    }

    static class Easing
    {
        internal static float Eval(Ease e, float t)
        {
            if (e == Ease.Unset) e = Ease.OutQuad;
            // Flash is evaluated here exactly as Linear, returning t unchanged, unlike DOTween,
            // where Flash is its own ease that flashes back and forth over the tween.
            if (e == Ease.Linear || e == Ease.Flash) return t;
            int family = ((int)e - 2) / 3, kind = ((int)e - 2) % 3;
            if (family == 9)
                return kind == 1 ? OutBounce(t)
                    : t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
            return kind == 0 ? In(family, t) : kind == 1 ? 1f - In(family, 1f - t)
                : t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: return t * t;
                case 2: return t * t * t;
                default: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5 / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }
}
