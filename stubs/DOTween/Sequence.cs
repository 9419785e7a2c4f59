// Stand-in for DOTween's Sequence: a timeline of nested tweens and intervals that it drives itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> _children = new List<(float, Tween)>();
        private readonly List<(float at, TweenCallback callback)> _callbacks = new List<(float, TweenCallback)>();
        private int _nextCallback;
        private float _duration;
        private float _lastStart;
        private float _time;

        internal Sequence() : base(Ease.Linear)
        {
        }

        internal override float Length => _duration;

        internal override bool TargetDestroyed => base.TargetDestroyed || _children.Exists(c => c.tween.TargetDestroyed);

        public Sequence Append(Tween t) => Insert(_duration, t);

        public Sequence Join(Tween t) => Insert(_lastStart, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            // A null, killed or already nested tween is not added (DOTween refuses it too).
            if (t == null || !t.active || t.Parent != null || t == this) return this;
            DOTween.Detach(t);
            t.Parent = this;
            _children.Add((atPosition, t));
            _lastStart = atPosition;
            _duration = Math.Max(_duration, atPosition + t.FullLength);
            return this;
        }

        /// <summary>A callback at the current end of the sequence, called when the sequence reaches it.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            _callbacks.Add((_duration, callback));
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _duration += interval;
            return this;
        }

        protected override void Startup()
        {
        }

        protected override void Apply(float eased, int loop)
        {
            float time = Mathf.Clamp01(eased) * _duration;
            float low = Math.Min(_time, time), high = Math.Max(_time, time);
            // Only the children whose span the sequence crossed since the last frame are moved, so a finished
            // child is not pinned to its end value afterwards.
            foreach ((float start, Tween tween) in _children.ToArray())
            {
                float end = start + tween.FullLength;
                if (!tween.active || start > high || end < low) continue;
                tween.Goto(time - start);
                if (_time < end && time >= end) DOTween.SafeCall(tween.onComplete);
            }
            _time = time;
            while (_nextCallback < _callbacks.Count && _callbacks[_nextCallback].at <= time) DOTween.SafeCall(_callbacks[_nextCallback++].callback);
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach ((float _, Tween tween) in _children) tween.Deactivate();
        }
    }
}
