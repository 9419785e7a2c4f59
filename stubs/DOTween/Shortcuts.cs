// Stand-in for DOTween's shortcut extension methods (DOMove, DOScale, DOFade...): tweens bound to a component's property.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener Float(object target, Func<float> getter, Action<float> setter, float endValue, float duration, bool snapping = false)
        {
            Action<float> set = snapping ? v => setter(Mathf.Round(v)) : setter;
            return new ValueTweener<float>(getter, set, endValue, duration, Lerps.Float, Lerps.Add) { Target = target };
        }

        internal static ValueTweener<Vector3> Vector(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool snapping = false)
        {
            Action<Vector3> set = snapping ? v => setter(Snap(v)) : setter;
            return new ValueTweener<Vector3>(getter, set, endValue, duration, Lerps.Vector, Lerps.Add) { Target = target };
        }

        internal static Tweener Color(object target, Func<Color> getter, Action<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, Lerps.Color, Lerps.Add) { Target = target };
        }

        internal static Color WithAlpha(Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);

        private static Vector3 Snap(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, snapping);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>Fast turns each axis the short way to the end angles; FastBeyond360 tweens the angles as given.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            ValueTweener<Vector3> t = Vector(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
            // Modes other than Fast tween the angles as given, so WorldAxisAdd and LocalAxisAdd
            // act as FastBeyond360 here, unlike DOTween, which applies them as a relative
            // rotation.
            if (mode == RotateMode.Fast) t.EndFromStart = (s, e) => s + new Vector3(ShortAngle(s.x, e.x), ShortAngle(s.y, e.y), ShortAngle(s.z, e.z));
            return t;
        }

        private static float ShortAngle(float from, float to)
        {
            float d = Mathf.Repeat(to - from, 360f);
            return d > 180f ? d - 360f : d;
        }

        /// <summary>A sequence that moves to endValue while hopping numJumps parabolic jumps of height jumpPower.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = default;
            int jumps = Math.Max(1, numJumps);
            Tweener jump = Float(target, () =>
            {
                start = target.position;
                return 0f;
            }, t =>
            {
                float f = t * jumps - Mathf.Floor(t * jumps);
                Vector3 p = Vector3.LerpUnclamped(start, endValue, t) + Vector3.up * (jumpPower * 4f * f * (1f - f));
                target.position = snapping ? Snap(p) : p;
            }, 1f, duration).SetEase(Ease.Linear);
            Sequence s = DOTween.Sequence().Append(jump);
            s.Target = target;
            return s;
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Action<Vector3> set = snapping ? v => target.localPosition = Snap(v) : v => target.localPosition = v;
            return new ShakeTweener(() => target.localPosition, set, duration, strength, vibrato, randomness, fadeOut) { Target = target };
        }

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);

        /// <summary>Shakes the camera's local position in its x/y plane.</summary>
        public static Tweener DOShakePosition(this Camera target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Transform tr = target.transform;
            return new ShakeTweener(() => tr.localPosition, v => tr.localPosition = v, duration, strength, vibrato, randomness, fadeOut) { Target = target };
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => Float(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);

        public static Tweener DOFade(this Material target, float endValue, float duration)
            => Float(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.color.a, a => target.color = ShortcutExtensions.WithAlpha(target.color, a), endValue, duration);

        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => ShortcutExtensions.Color(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => ShortcutExtensions.Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => ShortcutExtensions.Float(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, snapping);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.color.a, a => target.color = ShortcutExtensions.WithAlpha(target.color, a), endValue, duration);

        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
            => ShortcutExtensions.Color(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
