// Stand-in for DOTween (DG.Tweening): the tween manager and the tween setting/control extensions.
using System.Collections;
using System.Collections.Generic;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>
        /// Only tweens whose target is this exact object match here, while DOTween also kills
        /// tweens whose id equals targetOrId.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && !t.sequenced && ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        /// <summary>Called once per frame by the engine loop.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            // Tweens advance only through this call. DOTween advances tweens on its own each frame
            // and uses ManualUpdate only for tweens set to manual updates.
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.sequenced) continue;
                if (t.TargetGone) t.DoKill();
                else if (t.playing) t.Advance(deltaTime);
            }
            tweens.RemoveAll(t => !t.active || t.sequenced);
        }

        // For the host and tests: running top-level tweens (of one target, if given).
        internal static int TweenCount(object target = null) => tweens.FindAll(t => t.active && !t.sequenced && (target == null || ReferenceEquals(t.target, target))).Count;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        { if (t != null) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete && t.loops >= 0) t.GoTo(t.FullDuration);
            t.DoKill();
        }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
        public static void TogglePause(this Tween t) { if (t != null && t.active) t.playing = !t.playing; }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active && !t.completed) t.playing = true; return t; }
        /// <summary>Yield it in a coroutine: runs (as a nested coroutine) until the tween completes or is killed.</summary>
        public static IEnumerator WaitForCompletion(this Tween t) { while (t != null && t.active && !t.completed) yield return null; }
    }
}
