// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: chained settings and control of a tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// A null tween throws here, unlike DOTween, whose setting methods hand a null or killed
        /// tween back unchanged; in this stub a killed tween's fields are still written.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            t.EaseCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.EaseCurve = animCurve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // As in DOTween, zero becomes one loop, but a count below -1 is kept as given rather
            // than turned into -1; the timing code reads any negative count as infinite.
            t.Loops = loops == 0 ? 1 : loops;
            t.LoopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.IsIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.IsRelative = isRelative;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Plays from the given end value back to the current value.</summary>
        public static T From<T>(this T t) where T : Tweener => t.From(false);

        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            t.SwapFrom(isRelative);
            return t;
        }

        /// <summary>Starts from the given value; a float is a uniform scale for Vector3 tweens.</summary>
        public static T From<T>(this T t, float fromValue, bool setImmediately = true, bool isRelative = false) where T : Tweener
        {
            t.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        public static T From<T>(this T t, Vector3 fromValue, bool setImmediately = true, bool isRelative = false) where T : Tweener
        {
            t.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.Playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.Playing = false;
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (complete && t.Parent == null) t.Finish();
            else DOTween.Remove(t);
        }

        public static void Complete(this Tween t)
        {
            if (t.active && t.Parent == null) t.Finish();
        }

        /// <summary>
        /// A null tween throws here, unlike DOTween, which returns false for it.
        /// </summary>
        public static bool IsActive(this Tween t) => t.active;

        public static bool IsPlaying(this Tween t) => t.active && t.Playing && !t.IsComplete;

        /// <summary>A yield instruction that a coroutine waits on until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => !t.active || t.IsComplete);
    }
}
