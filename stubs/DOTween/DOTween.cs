// Stand-in for DOTween's static DOTween class: the list of running tweens, advanced once per engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        internal static void Register(Tween t)
        {
            if (!_hooked)
            {
                _hooked = true;
                Runtime.AfterUpdate += Update;
            }
            _tweens.Add(t);
        }

        /// <summary>Takes a tween out of the update list because a sequence drives it from now on.</summary>
        internal static void Detach(Tween t) => _tweens.Remove(t);

        internal static void Remove(Tween t)
        {
            _tweens.Remove(t);
            t.Deactivate();
        }

        internal static void SafeCall(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (!t.active || t.Parent != null) continue;
                // Safe mode: a tween whose target was destroyed is killed quietly.
                if (t.TargetDestroyed)
                {
                    Remove(t);
                    continue;
                }
                // A tween starts playing on the frame after the one that created it.
                if (!t.Playing || t.CreatedFrame == Time.frameCount) continue;
                try
                {
                    t.Advance(t.IsIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Remove(t);
                }
            }
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
            => new ValueTweener<float>(getter, setter, endValue, duration, Lerps.Float, Lerps.Add);

        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
            => new ValueTweener<Color>(getter, setter, endValue, duration, Lerps.Color, Lerps.Add);

        public static int Kill(object targetOrId, bool complete = false) => KillWhere(t => Equals(t.Target, targetOrId), complete);

        public static int KillAll(bool complete = false) => KillWhere(t => true, complete);

        public static void Clear(bool destroy = false)
        {
            KillWhere(t => true, false);
        }

        /// <summary>The running tweens on the target, or null when there is none.</summary>
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            List<Tween> found = _tweens.FindAll(t => t.active && Equals(t.Target, target) && (!playingOnly || t.Playing));
            return found.Count > 0 ? found : null;
        }

        internal static int KillWhere(Predicate<Tween> match, bool complete)
        {
            List<Tween> found = _tweens.FindAll(match);
            foreach (Tween t in found)
            {
                if (complete) t.Finish();
                else Remove(t);
            }
            return found.Count;
        }
    }
}
