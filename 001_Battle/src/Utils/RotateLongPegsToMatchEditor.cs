/*
 * On start, rotates about local z by the current z angle, so 30° becomes 60°.
 */
using UnityEngine;

namespace Utils
{
	public class RotateLongPegsToMatchEditor : MonoBehaviour
	{
		private void Start()
		{
			float z = transform.rotation.eulerAngles.z;
			transform.Rotate(Vector3.forward, z);
		}
	}
}
