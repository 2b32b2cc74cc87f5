// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DO... methods that tween a
// Transform, Material, UI Graphic, CanvasGroup or RectTransform, with that object as the tween's
// target, and DOKill, which stops the tweens of a target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Transform.

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.localPosition.x, x => target.localPosition = new Vector3(Snap(x, snapping), target.localPosition.y, target.localPosition.z), endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => Float(target, () => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration);

        // Fast: the shortest way round to the end rotation.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration);

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Rotation(target, () => target.localRotation, q => target.localRotation = q, endValue, duration);

        // A punch swings the value towards start + punch and back, vibrato times, dying away to the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity, false);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity, snapping);

        // Moves through the waypoints, from where the transform is when the tween starts.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            var points = (Vector3[])path.Clone();
            return DOTween.Add(new ValueTweener<Vector3>(() => target.localPosition, v => target.localPosition = v, Vector3.zero, duration,
                (from, _, t) => PointOnPath(from, points, pathType, t)), target);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // Material.

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
            => Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
            => Color(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration);

        public static Tweener DOVector(this Material target, Vector4 endValue, string property, float duration)
            => DOTween.Add(new ValueTweener<Vector4>(() => target.GetVector(property), v => target.SetVector(property, v), endValue, duration,
                (a, b, t) => new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t)), target);

        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);

        // The UI module.

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Float(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => Color(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);

        // Helpers.

        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
            => DOTween.Add(new ValueTweener<float>(get, set, end, duration, Mathf.LerpUnclamped), target);

        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping)
            => DOTween.Add(new ValueTweener<Vector3>(get, v => set(snapping ? Snap(v) : v), end, duration, (a, b, t) => a + (b - a) * t), target);

        /// <summary>
        /// Quaternion.Slerp clamps its position to 0..1, so an overshooting ease such as OutBack
        /// stops at the end rotation instead of swinging past it as DOTween's rotation tweens do;
        /// the other value tweens here interpolate unclamped.
        /// </summary>
        static Tweener Rotation(object target, Func<Quaternion> get, Action<Quaternion> set, Quaternion end, float duration)
            => DOTween.Add(new ValueTweener<Quaternion>(get, set, end, duration, Quaternion.Slerp), target);

        static Tweener Color(object target, Func<Color> get, Action<Color> set, Color end, float duration)
            => DOTween.Add(new ValueTweener<Color>(get, set, end, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)), target);

        static Tweener Punch(object target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping)
        {
            return DOTween.Add(new ValueTweener<Vector3>(get, v => set(snapping ? Snap(v) : v), punch, duration, (from, amount, t) =>
            {
                float wave = Mathf.Sin(Mathf.PI * Mathf.Max(vibrato, 1) * t) * (1f - t);
                return from + amount * (wave < 0f ? wave * elasticity : wave);
            }), target);
        }

        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;

        static Vector3 Snap(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        static Vector3 PointOnPath(Vector3 start, Vector3[] waypoints, PathType type, float t)
        {
            var p = new Vector3[waypoints.Length + 1];
            p[0] = start;
            waypoints.CopyTo(p, 1);
            int segments = p.Length - 1;
            if (segments == 0)
                return start;
            // Each segment gets an equal share of the time whatever its length, so the speed
            // changes from segment to segment, whereas DOTween moves along a path at constant
            // speed; resolution, pathMode and gizmoColor are ignored. Example: waypoints (10,0,0)
            // and (11,0,0) from the origin make two segments, so at t = 0.5 the point is already
            // (10,0,0).
            float s = Mathf.Clamp(t, 0f, 1f) * segments;
            int i = Mathf.Min((int)s, segments - 1);
            float u = s - i;
            Vector3 p1 = p[i], p2 = p[i + 1];
            if (type == PathType.Linear)
                return p1 + (p2 - p1) * u;
            // Catmull-Rom through the points; the ends repeat their neighbours.
            Vector3 p0 = p[Mathf.Max(i - 1, 0)], p3 = p[Mathf.Min(i + 2, segments)];
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }
    }
}
