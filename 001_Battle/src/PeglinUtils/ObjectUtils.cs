/*
 * Provides two helpers: a walk up the transform hierarchy that tests ancestry, and a Rect
 * extension that tests whether one rectangle lies wholly inside another.
 */
using System;
using UnityEngine;

namespace PeglinUtils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Returns true for any ancestor, not only the direct parent; a transform is never counted
        /// as its own child.
        /// </summary>
        public static bool IsTransformAChildOfTransformRecursive(Transform child, Transform parent)
        {
            if (child.parent == null)
                return false;
            if (child.parent == parent)
                return true;
            return IsTransformAChildOfTransformRecursive(child.parent, parent);
        }

        public static bool Contains(this Rect rect, Rect targetRect)
        {
            // Checking both corners is enough for axis-aligned rects, but a point on the max edge
            // is outside, so a target sharing the right or top edge returns false.
            return rect.Contains(targetRect.max) && rect.Contains(targetRect.min);
        }
    }
}
