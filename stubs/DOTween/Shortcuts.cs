// Stand-in for DOTween (DG.Tweening): the shortcut tweens (DO...) on Unity components that the game uses.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float LF(float a, float b, float t) => a + (b - a) * t;
        static Vector3 LV(Vector3 a, Vector3 b, float t) => new Vector3(LF(a.x, b.x, t), LF(a.y, b.y, t), LF(a.z, b.z, t));
        static Vector2 LV2(Vector2 a, Vector2 b, float t) => new Vector2(LF(a.x, b.x, t), LF(a.y, b.y, t));
        static Color LC(Color a, Color b, float t) => new Color(LF(a.r, b.r, t), LF(a.g, b.g, t), LF(a.b, b.b, t), LF(a.a, b.a, t));
        static float Delta(float a, float b) { float d = (b - a) % 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

        static Tweener To<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            return DOTween.Add(new DelegateTweener { target = target, duration = duration, startup = () => start = get(), apply = k => set(lerp(start, end, k)) });
        }

        static Tweener Rotate(Transform tr, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, RotateMode mode)
        {
            Vector3 s = default, e = end;
            return DOTween.Add(new DelegateTweener
            {
                target = tr, duration = duration, apply = k => set(LV(s, e, k)),
                startup = () => { s = get(); if (mode == RotateMode.Fast) e = new Vector3(s.x + Delta(s.x, end.x), s.y + Delta(s.y, end.y), s.z + Delta(s.z, end.z)); }
            });
        }

        static Tweener Shake(Transform tr, Func<Vector3> get, Action<Vector3> set, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            Vector3 s = default; Vector3[] pts = null;
            return DOTween.Add(new DelegateTweener
            {
                target = tr, duration = duration,
                startup = () =>
                {
                    s = get();
                    // The offsets come from a System.Random seeded with the point count and
                    // vibrato, so equal calls always shake the same way, and the randomness
                    // argument is ignored. DOTween picks new random directions on each shake, with
                    // randomness setting their spread.
                    int n = Math.Max(2, (int)(vibrato * duration));
                    var rnd = new System.Random(n * 7919 + vibrato);
                    float R() => (float)(rnd.NextDouble() * 2 - 1);
                    pts = new Vector3[n + 1];
                    for (int i = 1; i < n; i++) { float f = fadeOut ? 1f - (float)i / n : 1f; pts[i] = new Vector3(R() * strength.x * f, R() * strength.y * f, R() * strength.z * f); }
                },
                apply = k =>
                {
                    int n = pts.Length - 1; float x = Math.Clamp(k, 0f, 1f) * n; int i = Math.Min((int)x, n - 1);
                    var o = LV(pts[i], pts[i + 1], x - i);
                    set(new Vector3(s.x + o.x, s.y + o.y, s.z + o.z));
                }
            });
        }

        // Transform
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => To(t, () => t.position, v => t.position = v, endValue, duration, LV);
        /// <summary>
        /// These shortcuts ignore the snapping argument, while in DOTween true rounds the tweened
        /// values to whole numbers.
        /// </summary>
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) => To(t, () => t.position.x, x => { var p = t.position; p.x = x; t.position = p; }, endValue, duration, LF);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => To(t, () => t.position.y, y => { var p = t.position; p.y = y; t.position = p; }, endValue, duration, LF);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => To(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, LV);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) => To(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration, LF);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => To(t, () => t.localScale, v => t.localScale = v, endValue, duration, LV);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) => To(t, () => t.localScale.x, x => { var s = t.localScale; s.x = x; t.localScale = s; }, endValue, duration, LF);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, mode);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) => To(t, () => t.rotation, q => t.rotation = q, endValue, duration, Quaternion.Lerp);
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => t.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => Shake(t, () => t.localPosition, v => t.localPosition = v, duration, strength, vibrato, fadeOut);
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => Shake(t, () => t.localScale, v => t.localScale = v, duration, new Vector3(strength, strength, 0f), vibrato, fadeOut);

        /// <summary>Swings around the start scale towards punch and back, fading out over the duration.</summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 s = default;
            return DOTween.Add(new DelegateTweener
            {
                target = t, duration = duration, ease = Ease.Linear, startup = () => s = t.localScale,
                apply = k => { float o = (float)Math.Sin(Math.Clamp(k, 0f, 1f) * Math.PI * Math.Max(1, vibrato)) * (1f - Math.Clamp(k, 0f, 1f)); if (o < 0f) o *= elasticity; t.localScale = LV(s, s + punch, o); }
            });
        }

        /// <summary>Jumps in numJumps parabolic arcs of height jumpPower to the world position endValue.</summary>
        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 s = default; int jumps = Math.Max(1, numJumps);
            var jump = new DelegateTweener
            {
                target = t, duration = duration, ease = Ease.Linear, startup = () => s = t.position,
                apply = k => { var p = LV(s, endValue, k); float f = k >= 1f ? 0f : k * jumps % 1f; p.y += jumpPower * 4f * f * (1f - f); t.position = p; }
            };
            return DOTween.Sequence().SetTarget(t).Append(jump);
        }

        // RectTransform, Rigidbody2D
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
            => To(t, () => t.anchoredPosition.y, y => { var p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, endValue, duration, LF);
        public static Tweener DOMove(this Rigidbody2D rb, Vector2 endValue, float duration, bool snapping = false) => To(rb, () => rb.position, v => rb.MovePosition(v), endValue, duration, LV2);
        public static Tweener DOMoveY(this Rigidbody2D rb, float endValue, float duration, bool snapping = false)
            => To(rb, () => rb.position.y, y => rb.MovePosition(new Vector2(rb.position.x, y)), endValue, duration, LF);

        // Colours and alpha
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) => To(r, () => r.color, c => r.color = c, endValue, duration, LC);
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) => To(r, () => r.color.a, a => { var c = r.color; c.a = a; r.color = c; }, endValue, duration, LF);
        public static Tweener DOFade(this Image g, float endValue, float duration) => To(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration, LF);
        public static Tweener DOColor(this TMP_Text x, Color endValue, float duration) => To(x, () => x.color, c => x.color = c, endValue, duration, LC);
        public static Tweener DOFade(this TMP_Text x, float endValue, float duration) => To(x, () => x.color.a, a => { var c = x.color; c.a = a; x.color = c; }, endValue, duration, LF);
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) => To(g, () => g.alpha, a => g.alpha = a, endValue, duration, LF);

        /// <summary>Kills the tweens whose target is this component.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
