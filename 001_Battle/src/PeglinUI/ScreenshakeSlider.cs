/*
 * A settings slider for screenshake intensity: it loads the saved value on enable, saves each
 * change and shows the value as a whole percentage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class ScreenshakeSlider: SettingsSlider
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateValue(SettingsManager.Instance.ScreenshakeInstensity);
            _slider.onValueChanged.AddListener(OnValueChange);
        }

        private void OnValueChange(float value)
        {
            SettingsManager.Instance.ScreenshakeInstensity = value;
            // For example, a value of 0.456 is shown as 46%.
            CurrentValueText.text = $"{Mathf.RoundToInt(_slider.value * 100)}%";
        }

        private void OnDisable()
        {
            _slider.onValueChanged.RemoveAllListeners();
        }
    }
}
