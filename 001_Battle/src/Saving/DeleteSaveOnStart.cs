/*
 * Asks SaveManager to delete the save when this component starts.
 */
using UnityEngine;

namespace Saving
{
	public class DeleteSaveOnStart : MonoBehaviour
	{
		private void Start()
		{
			SaveManager.RequestDelete();
		}
	}
}
