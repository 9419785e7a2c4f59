// Stand-in for DOTween Pro's DOTweenTMPAnimator: per-character offsets of a TMP text, kept as state and tweened.
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenTMPAnimator
    {
        private static readonly Regex _tags = new Regex("<[^<>]*>");
        private Vector3[] _offsets = new Vector3[0];

        public DOTweenTMPAnimator(TMP_Text target)
        {
            this.target = target;
            Refresh();
        }

        public TMP_Text target { get; }

        /// <summary>Re-reads the characters (rich-text tags are not characters) and resets every offset.</summary>
        public void Refresh()
        {
            string text = target == null ? null : target.text;
            _offsets = new Vector3[text == null ? 0 : _tags.Replace(text, "").Length];
        }

        internal Vector3 GetCharOffset(int charIndex) => _offsets[charIndex];

        /// <summary>Tweens the offset of one character; null for an index past the characters (a sequence ignores it).</summary>
        public Tweener DOOffsetChar(int charIndex, Vector3 endValue, float duration)
        {
            if (charIndex < 0 || charIndex >= _offsets.Length) return null;
            Vector3[] offsets = _offsets;
            return ShortcutExtensions.Vector(target, () => offsets[charIndex], v => offsets[charIndex] = v, endValue, duration);
        }
    }
}
