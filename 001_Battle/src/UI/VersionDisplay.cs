using TMPro;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class VersionDisplay : MonoBehaviour
    {
        /// <summary>
        /// Static, so the last F6 choice is shared across every label instance.
        /// </summary>
        private static bool shouldDisplay;
        
        TMP_Text text;

        void Start()
        {
            text = GetComponent<TMP_Text>();
            // Starts from the label's enabled state as set in the scene.
            shouldDisplay = text.enabled;
            string version = "v" + Application.version;
            text.text = version;
        }

        private void Update()
        {
            // F6 toggles the label at runtime; every label sees the same press, so each flips its
            // own state.
            if (Input.GetKeyDown(KeyCode.F6))
            {
                shouldDisplay = !text.enabled;
                text.enabled = shouldDisplay;
            }
        }
        
    }
}
