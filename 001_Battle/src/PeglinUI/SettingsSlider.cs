// Base of the settings sliders: finds its Slider and shows the value as a percentage.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class SettingsSlider : MonoBehaviour
    {
        [SerializeField] protected TMP_Text CurrentValueText;

        protected Slider _slider;

        protected virtual void OnEnable()
        {
            if (_slider == null)
            {
                _slider = GetComponentInChildren<Slider>(true);
            }
        }

        /// <summary>
        /// Sets the slider without raising its listeners and shows the value, e.g. 0.35 as "35%".
        /// </summary>
        public void UpdateValue(float value)
        {
            if (_slider != null)
            {
                _slider.SetValueWithoutNotify(value);
            }

            if (CurrentValueText != null)
            {
                CurrentValueText.text = $"{Mathf.RoundToInt(value * 100)}%";
            }
        }
    }
}
