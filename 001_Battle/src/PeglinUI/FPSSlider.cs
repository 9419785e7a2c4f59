/*
 * Drives a frame-rate cap slider bounded below at 30 and above by the display's reported refresh
 * rate, with a label for the upper bound and one for the current value. A vsync toggle makes the
 * slider non-interactable while it is on. UpdateTargetFramerate and ToggleVsync write values to
 * SettingsManager. Display changes rebuild the range through an event subscribed in OnEnable and
 * removed in OnDisable. Update adds controller hold-to-repeat on the horizontal axis while the
 * slider is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using UnityEngine.EventSystems;

namespace PeglinUI
{
    public class FPSSlider : MonoBehaviour
    {
        public TextMeshProUGUI MaxFPSText;
        public TextMeshProUGUI CurrentFPSText;
        public Toggle VsyncToggle;

        private Slider _slider;
        /// <summary>
        /// Seconds the horizontal axis has been held; repeating steps begin once this reaches one
        /// second.
        /// </summary>
        private float _slidingTimer;
        /// <summary>
        /// Time since the last repeated step, which spaces steps at least 0.1 seconds apart.
        /// </summary>
        private float _slidingSkipTimer;
        private Player _player;

        void OnEnable()
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }
            _slider.minValue = 30;
            _slider.maxValue = SettingsManager.GetReportedRefreshRate(Screen.currentResolution);
            _slider.value = SettingsManager.Instance.TargetFramerate;
            MaxFPSText.text = _slider.maxValue.ToString();
            CurrentFPSText.text = _slider.value.ToString();
            VsyncToggle.isOn = SettingsManager.Instance.Vsync;
            // The slider is locked while vsync is on, because vsync governs the frame rate
            // instead.
            _slider.interactable = !VsyncToggle.isOn;
            _player = ReInput.players.GetPlayer(0);
            DisplayManager.OnDisplayChanged += UpdateSlider;
        }

        void OnDisable()
        {
            DisplayManager.OnDisplayChanged -= UpdateSlider;
        }

        void Update()
        {
            if (EventSystem.current.currentSelectedGameObject != _slider.gameObject)
            {
                return;
            }
            float h = _player.GetAxis("UIHorizontal");
            if (h != 0.0f)
            {
                // While the axis is held, the first second only accumulates time; after that a
                // step fires every 0.1 seconds and moves the value by 5 * h. For example, h = 1
                // adds 5 per step, which is about 50 per second.
                if (_slidingTimer >= 1.0f && _slidingSkipTimer >= 0.1f)
                {
                    _slidingTimer += Time.unscaledDeltaTime;
                    _slider.value += 5 * h;
                    _slidingSkipTimer = 0;
                }
                else if (_slidingTimer >= 1.0f && _slidingSkipTimer < 0.1f)
                {
                    _slidingSkipTimer += Time.unscaledDeltaTime;
                }
                else
                {
                    _slidingTimer += Time.unscaledDeltaTime;
                }
            }
            else
            {
                // Releasing the axis restarts the one-second delay before repeating.
                _slidingTimer = 0;
            }
        }

        public void UpdateTargetFramerate()
        {
            // The (int) cast truncates fractional slider values before they are clamped into 30 up
            // to the refresh rate.
            SettingsManager.Instance.TargetFramerate = Mathf.Clamp((int)_slider.value, 30, SettingsManager.GetReportedRefreshRate(Screen.currentResolution));
            CurrentFPSText.text = _slider.value.ToString();
        }

        public void ToggleVsync()
        {
            SettingsManager.Instance.Vsync = VsyncToggle.isOn;
            _slider.interactable = !VsyncToggle.isOn;
        }

        public void UpdateMaxFramerate(int framerate)
        {
            _slider.maxValue = framerate;
            MaxFPSText.text = framerate.ToString();
        }

        void UpdateSlider()
        {
            // The target is re-clamped against the new refresh rate first, then the slider maximum
            // and its label follow.
            UpdateTargetFramerate();
            UpdateMaxFramerate(SettingsManager.GetReportedRefreshRate(Screen.currentResolution));
        }
    }
}
