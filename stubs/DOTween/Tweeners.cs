// Stand-in for DOTween's value tweeners (what DOTween.To and the shortcuts create) and its shake tweener.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tweens a value read and written through a getter and a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<T, T, T> _add;
        private readonly float _duration;
        private T _start;
        private T _end;
        private bool _hasFrom;

        internal ValueTweener(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
            : base(Ease.OutQuad)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _duration = duration;
            _lerp = lerp;
            _add = add;
        }

        /// <summary>Adjusts the end once the start is known (rotations take the shortest way).</summary>
        internal Func<T, T, T> EndFromStart;

        internal override float Length => _duration;

        protected override void Startup()
        {
            if (_hasFrom) return;
            _start = _getter();
            if (IsRelative) _end = _add(_start, _end);
            if (EndFromStart != null) _end = EndFromStart(_start, _end);
        }

        protected override void Apply(float eased, int loop)
        {
            // Incremental loops continue from where the previous loop ended.
            float t = LoopType == LoopType.Incremental ? loop + eased : eased;
            _setter(_lerp(_start, _end, t));
        }

        internal override void SetFrom(object value, bool setImmediately, bool isRelative)
        {
            T current = _getter();
            T from = Convert(value, current);
            _start = isRelative ? _add(current, from) : from;
            if (IsRelative) _end = _add(current, _end);
            _hasFrom = true;
            if (setImmediately) _setter(_start);
        }

        internal override void SwapFrom(bool isRelative)
        {
            T current = _getter();
            _start = isRelative || IsRelative ? _add(current, _end) : _end;
            _end = current;
            _hasFrom = true;
            _setter(_start);
        }

        private static T Convert(object value, T current)
        {
            switch (value)
            {
                case T same:
                    return same;
                case float f when current is Vector3:
                    return (T)(object)new Vector3(f, f, f);
                case float f when current is Color c:
                    return (T)(object)new Color(c.r, c.g, c.b, f);
                // A value that does not fit the tweened type throws at run time here; DOTween's
                // typed From overloads reject such a call when compiling.
                default:
                    throw new ArgumentException($"Cannot tween a {typeof(T).Name} from a {value?.GetType().Name}");
            }
        }
    }

    internal static class Lerps
    {
        internal static float Float(float a, float b, float t) => a + (b - a) * t;
        internal static float Add(float a, float b) => a + b;
        internal static Vector3 Vector(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
        internal static Vector3 Add(Vector3 a, Vector3 b) => a + b;
        internal static Color Color(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        internal static Color Add(Color a, Color b) => a + b;
    }

    /// <summary>Shakes a position around its start: random offsets that decay (with fadeOut) and end back at the start.</summary>
    internal sealed class ShakeTweener : Tweener
    {
        private readonly Func<Vector3> _getter;
        private readonly Action<Vector3> _setter;
        private readonly float _duration;
        private readonly Vector3 _strength;
        private readonly int _vibrato;
        private readonly float _randomness;
        private readonly bool _fadeOut;
        private Vector3 _start;
        private Vector3[] _points;

        internal ShakeTweener(Func<Vector3> getter, Action<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
            : base(Ease.Linear)
        {
            _getter = getter;
            _setter = setter;
            _duration = duration;
            _strength = strength;
            _vibrato = vibrato;
            _randomness = randomness;
            _fadeOut = fadeOut;
        }

        internal override float Length => _duration;

        protected override void Startup()
        {
            _start = _getter();
            int segments = Math.Max(2, Mathf.RoundToInt(_vibrato * _duration));
            _points = new Vector3[segments + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < segments; i++)
            {
                // Each point swings roughly opposite the previous one, turned by up to +-randomness degrees.
                float decay = _fadeOut ? (segments - i) / (float)segments : 1f;
                float rad = angle * Mathf.Deg2Rad;
                _points[i] = Vector3.Scale(new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f), _strength) * decay;
                angle += 180f + UnityEngine.Random.Range(-_randomness, _randomness);
            }
        }

        protected override void Apply(float eased, int loop)
        {
            // Piecewise linear through the points; the first and last points are the start position.
            float p = Mathf.Clamp01(eased) * (_points.Length - 1);
            int i = Math.Min((int)p, _points.Length - 2);
            _setter(_start + Vector3.LerpUnclamped(_points[i], _points[i + 1], p - i));
        }

        // A shake has no end value, so From(...) leaves it as it is.
        internal override void SetFrom(object value, bool setImmediately, bool isRelative)
        {
        }

        internal override void SwapFrom(bool isRelative)
        {
        }
    }
}
