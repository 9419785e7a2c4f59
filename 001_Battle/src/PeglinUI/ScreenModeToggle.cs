/*
 * Binds one Toggle to one FullScreenMode. On enable, the toggle is checked only if that mode is
 * the saved screen mode. When it turns on, it saves the mode and asks ResolutionModeEnumerator to
 * refresh the resolution options for that mode.
 */
using UnityEngine;
using UnityEngine.UI;
using PeglinUtils;

namespace PeglinUI
{
    public class ScreenModeToggle : MonoBehaviour
    {
        public FullScreenMode ScreenMode;
        public ResolutionModeEnumerator ResolutionModeEnumerator;

        private Toggle _toggle;

        void OnEnable()
        {
            if(_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            if (SettingsManager.Instance.ScreenMode == ScreenMode)
            {
                _toggle.isOn = true;
            }
            else
            {
                _toggle.isOn = false;
            }

            // The listener is added after isOn is set, so setting the initial state does not call
            // SetFullscreenMode.
            _toggle.onValueChanged.AddListener(SetFullscreenMode);
        }

        void SetFullscreenMode(bool status)
        {
            // Turning the toggle off changes nothing.
            if (status)
            {
                SettingsManager.Instance.ScreenMode = ScreenMode;
                ResolutionModeEnumerator.SetAvailableResolutionOptions(SettingsManager.Instance.ScreenMode);
            }
        }

        void OnDisable()
        {
            _toggle.onValueChanged.RemoveAllListeners();
        }
    }
}
