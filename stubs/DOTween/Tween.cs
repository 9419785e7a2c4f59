// Stand-in for DOTween's core tween types: Tween (timing, delay, loops, easing, completion), Tweener and the enums.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InBack,
        OutElastic
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object Target;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease EaseType;
        internal AnimationCurve EaseCurve;
        internal bool IsIndependentUpdate;
        internal bool IsRelative;
        internal bool Playing = true;
        internal bool IsComplete;
        internal Sequence Parent;
        internal readonly int CreatedFrame;
        private float _delayElapsed;
        private float _local;
        private int _loop;
        private bool _started;

        protected Tween(Ease defaultEase)
        {
            EaseType = defaultEase;
            CreatedFrame = Time.frameCount;
            DOTween.Register(this);
        }

        public bool active { get; internal set; } = true;

        /// <summary>Length of one loop, without delay.</summary>
        internal abstract float Length { get; }

        /// <summary>Time this tween takes inside a sequence: delay plus every loop (an infinite loop counts once).</summary>
        internal float FullLength => Delay + Length * Math.Max(1, Loops);

        /// <summary>Reads the start values; called once, when the tween first plays after its delay.</summary>
        protected abstract void Startup();

        /// <summary>Applies the eased position of the given loop (0 = start, 1 = end; may overshoot).</summary>
        protected abstract void Apply(float eased, int loop);

        internal virtual bool TargetDestroyed => Target is UnityEngine.Object o && o == null;

        internal virtual void Deactivate()
        {
            active = false;
        }

        private void EnsureStarted()
        {
            if (_started) return;
            _started = true;
            Startup();
        }

        private void Render(int loop, float local)
        {
            float position = LoopType == LoopType.Yoyo && loop % 2 == 1 ? Length - local : local;
            float t = Length > 0f ? position / Length : 1f;
            Apply(Evaluate(Mathf.Clamp01(t)), loop);
        }

        private float Evaluate(float t)
        {
            if (EaseCurve != null) return EaseCurve.Evaluate(t);
            switch (EaseType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InBack:
                    return 2.70158f * t * t * t - 1.70158f * t * t;
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }

        /// <summary>Advances a top-level tween by one frame (delay first, then its loops).</summary>
        internal void Advance(float dt)
        {
            if (_delayElapsed < Delay)
            {
                _delayElapsed += dt;
                if (_delayElapsed < Delay) return;
                dt = _delayElapsed - Delay;
            }
            EnsureStarted();
            _local += dt;
            while (_local >= Length)
            {
                if (Length <= 0f || (Loops >= 0 && _loop + 1 >= Loops))
                {
                    Finish();
                    return;
                }
                Render(_loop, Length);
                _local -= Length;
                _loop++;
            }
            Render(_loop, _local);
        }

        /// <summary>Moves a tween nested in a sequence to the given time (delay included) of its span.</summary>
        internal void Goto(float time)
        {
            float elapsed = time - Delay;
            if (elapsed < 0f && !_started) return;
            EnsureStarted();
            int loops = Math.Max(1, Loops);
            if (Length <= 0f)
            {
                Render(loops - 1, 0f);
                return;
            }
            elapsed = Mathf.Clamp(elapsed, 0f, Length * loops);
            int loop = Math.Min((int)(elapsed / Length), loops - 1);
            Render(loop, elapsed - loop * Length);
        }

        /// <summary>Puts the tween at its end, then kills it and raises onComplete.</summary>
        internal void Finish()
        {
            if (!active) return;
            if (!IsComplete)
            {
                EnsureStarted();
                Render(Loops > 0 ? Loops - 1 : _loop, Length);
            }
            IsComplete = true;
            // Killed before the callback, so the callback sees this tween as gone (TweensByTarget, IsActive).
            DOTween.Remove(this);
            DOTween.SafeCall(onComplete);
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(Ease defaultEase) : base(defaultEase)
        {
        }

        /// <summary>Sets the start value for From(...): a float, a Vector3 or a Color, converted to the tweened type.</summary>
        internal abstract void SetFrom(object value, bool setImmediately, bool isRelative);

        /// <summary>From(): the current value becomes the end and the given end value the start.</summary>
        internal abstract void SwapFrom(bool isRelative);
    }
}
