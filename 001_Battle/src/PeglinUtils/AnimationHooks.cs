/*
 * Enables only the last Animator that GetComponentsInChildren returns under this object, and does
 * nothing when there are none.
 */
using UnityEngine;

namespace PeglinUtils
{
	public class AnimationHooks : MonoBehaviour
	{
		public void EnableChildAnimator()
		{
			Animator[] animators = GetComponentsInChildren<Animator>();
			if (animators.Length > 0)
			{
				animators[animators.Length - 1].enabled = true;
			}
		}
	}
}
