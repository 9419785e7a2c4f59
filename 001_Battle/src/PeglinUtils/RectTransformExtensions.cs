/*
 * Tests whether a point lies inside a RectTransform's rect, taken as centred on its
 * anchoredPosition, with the edges counted as inside.
 */
using UnityEngine;

namespace PeglinUtils
{
    public static class RectTransformExtensions
    {
        public static bool ContainsPoint(this RectTransform rt, Vector2 point)
        {
            var rect = rt.rect;
            // For example, with anchoredPosition (10, 0) and width 4, left is 8 and right is 12.
            var left = rt.anchoredPosition.x - rect.width / 2;
            var right = rt.anchoredPosition.x + rect.width / 2;
            var upper = rt.anchoredPosition.y + rect.height / 2;
            var lower = rt.anchoredPosition.y - rect.height / 2;

            if(point.x >= left && point.x <= right && point.y >= lower && point.y <= upper)
            {
                return true;
            }

            return false;
        }
    }
}
