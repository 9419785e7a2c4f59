// The resolution picker of the settings: steps through the screen resolutions valid for the screen mode
// and writes the chosen one to the settings.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUtils
{
    public class ResolutionModeEnumerator : MonoBehaviour
    {
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;

        private readonly List<Resolution> _options = new List<Resolution>();
        private int _current;

        private void Awake()
        {
            if (_previousButton != null)
            {
                _previousButton.onClick.AddListener(Previous);
            }

            if (_nextButton != null)
            {
                _nextButton.onClick.AddListener(Next);
            }
        }

        private void OnEnable()
        {
            if (SettingsManager.Instance != null)
            {
                SetAvailableResolutionOptions(SettingsManager.Instance.ScreenMode);
            }
        }

        /// <summary>
        /// Lists each screen size once, smallest first; a window cannot take the whole display, so
        /// Windowed leaves out the largest size. Keeps the current setting when it is listed,
        /// otherwise picks the largest listed size and writes it.
        /// </summary>
        public void SetAvailableResolutionOptions(FullScreenMode mode)
        {
            _options.Clear();
            Resolution[] all = Screen.resolutions;
            int maxWidth = 0, maxHeight = 0;
            foreach (Resolution r in all)
            {
                maxWidth = Mathf.Max(maxWidth, r.width);
                maxHeight = Mathf.Max(maxHeight, r.height);
            }

            foreach (Resolution r in all)
            {
                bool fillsDisplay = r.width >= maxWidth && r.height >= maxHeight;
                if ((mode == FullScreenMode.Windowed && fillsDisplay && all.Length > 1) || IndexOf(r) >= 0)
                {
                    continue;
                }

                Resolution option = r;
                // Same refresh rate rule as SettingsManager uses when it loads a saved size.
                option.refreshRate = mode == FullScreenMode.FullScreenWindow ? SettingsManager.GetMaxRefreshRateForResolution(r, true) : Screen.currentResolution.refreshRate;
                _options.Add(option);
            }

            _options.Sort((a, b) => (a.width * a.height).CompareTo(b.width * b.height));
            if (_options.Count == 0)
            {
                return;
            }

            Resolution setting = SettingsManager.Instance.Resolution;
            _current = IndexOf(setting);
            if (_current < 0)
            {
                Select(_options.Count - 1);
            }
            else
            {
                UpdateLabel();
            }
        }

        public void Next()
        {
            if (_options.Count > 0)
            {
                Select((_current + 1) % _options.Count);
            }
        }

        public void Previous()
        {
            if (_options.Count > 0)
            {
                Select((_current + _options.Count - 1) % _options.Count);
            }
        }

        private void Select(int index)
        {
            _current = index;
            SettingsManager.Instance.Resolution = _options[index];
            UpdateLabel();
        }

        private int IndexOf(Resolution r)
        {
            return _options.FindIndex(o => o.width == r.width && o.height == r.height);
        }

        private void UpdateLabel()
        {
            if (_label != null)
            {
                _label.text = $"{_options[_current].width} x {_options[_current].height}";
            }
        }
    }
}
