// Stand-in for MoreMountains.Tools extension methods: destroying children, shuffling lists, probing animator parameters.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMTransformExtensions
    {
        /// <summary>Destroys every child GameObject (deferred to the end of the frame, as Destroy is).</summary>
        public static void MMDestroyAllChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    public static class MMListExtensions
    {
        /// <summary>Fisher–Yates shuffle in place, drawing from UnityEngine.Random.</summary>
        public static IList<T> MMShuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }
    }

    public static class MMAnimatorExtensions
    {
        public static bool MMHasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type)
        {
            if (self == null || string.IsNullOrEmpty(name)) return false;
            foreach (AnimatorControllerParameter p in self.parameters)
            {
                if (p.type == type && p.name == name) return true;
            }
            return false;
        }
    }
}
