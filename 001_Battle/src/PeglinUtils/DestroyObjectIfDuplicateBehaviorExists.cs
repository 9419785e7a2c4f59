/*
 * On Awake, destroys this whole GameObject when another GameObject in the scene carries a
 * component of the same runtime type as TargetType.
 */
using UnityEngine;

namespace PeglinUtils
{
	public class DestroyObjectIfDuplicateBehaviorExists : MonoBehaviour
	{
		public MonoBehaviour TargetType;

		private void Awake()
		{
			// The search uses the assigned component's concrete type, so TargetType must be set;
			// by default FindObjectsOfType finds only active objects.
			Object[] objs = FindObjectsOfType(TargetType.GetType());
			foreach (var o in objs)
			{
				if (o == null) continue;

				MonoBehaviour mono = o as MonoBehaviour;

				if (mono != null && mono.gameObject != gameObject)
				{
					if (Debug.isDebugBuild)
						Debug.Log("Destroying " + this.gameObject.name + ", duplicate found...");
					Destroy(this.gameObject);
				}
			}
		}
	}
}
