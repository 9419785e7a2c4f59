// Helpers for Animator parameters.
using UnityEngine;

public static class AnimatorUtils
{
    /// <summary>
    /// True when the animator's controller has a parameter of this name, of any type.
    /// </summary>
    public static bool HasParameter(Animator animator, string name)
    {
        if (animator == null)
        {
            return false;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.name == name)
            {
                return true;
            }
        }

        return false;
    }
}
