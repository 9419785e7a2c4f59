/*
 * Holds editor-assigned references to debug menu controls and three scene index numbers, and
 * switches its own GameObject off each time it is enabled.
 */
using UnityEngine;
using Button = UnityEngine.UI.Button;
using Toggle = UnityEngine.UI.Toggle;

namespace Peglin.Demo
{
	public class DebugMenu : MonoBehaviour
	{
		public Button SkipBattleButton;
		
		public Toggle SkipToMapToggle;

		public TMPro.TMP_Dropdown MapDropdown;

		public GameObject RootPanel;

		private readonly int FOREST_SCENE_INDEX = 3;

		private readonly int CASTLE_SCENE_INDEX = 5;

		private readonly int MINES_SCENE_INDEX = 7;

		/// <summary>
		/// Unity calls this on every activation, so the object goes inactive again at once.
		/// </summary>
		private void OnEnable()
		{
			gameObject.SetActive(false);
		}
	}
}
