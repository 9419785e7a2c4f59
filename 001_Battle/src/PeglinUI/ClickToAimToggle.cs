/*
 * Mirrors the global click-to-aim setting onto a sibling Toggle each time the object is enabled,
 * and writes any chosen value back through ToggleClickToAim.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class ClickToAimToggle : MonoBehaviour
    {
        private Toggle _toggle;

        void OnEnable()
        {
            // The Toggle is looked up once and cached for later enables.
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            _toggle.isOn = SettingsManager.Instance.ClickToAim;
        }

        public void ToggleClickToAim(bool value)
        {
            SettingsManager.Instance.ClickToAim = value;
        }
    }
}
