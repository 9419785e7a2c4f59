/*
 * Lets the player cycle through the localization system's languages with buttons or the
 * controller's horizontal axis. Each step is applied immediately to LocalizationManager and saved
 * in SettingsManager. A warning is shown for any language not listed in completedLanguages, and
 * the wishlist text is hidden on the first change. The language list and the starting index are
 * built in OnEnable from the current localization language.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Rewired;
using Rewired.Integration.UnityUI;

namespace PeglinUI
{
    public class LanguageSelect : MonoBehaviour
    {
        public TMP_Text warningText;
        public TMP_Text languageText;

        /// <summary>
        /// Holds only "English" by default; entries must match language names exactly to suppress
        /// the warning.
        /// </summary>
        public List<string> completedLanguages = new List<string>() { "English" };

        [Tooltip("This gets really mangled while flipping through languages. Let's just hide it for now.(It's permanently hidden as soon as the player clicks the Steam link)")]
        [SerializeField] GameObject _wishlistText;

        private List<string> _languages;
        /// <summary>
        /// Index into _languages; it wraps around at both ends.
        /// </summary>
        private int _currentLanguage;
        /// <summary>
        /// Makes a held stick move one language per push. It is set after a step and cleared once
        /// the axis returns within the 0.05 dead zone or focus moves away from this object.
        /// </summary>
        private bool _inputLock = false;
        private EventSystem _eventSystem;
        private Player _player;

        void OnEnable()
        {
            if (_eventSystem == null)
            {
                _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            }

            if (_player == null)
            {
                _player = ReInput.players.GetPlayer(0);
            }
            if(_languages == null)
            {
                // The list is fetched once and reused on later enables.
                _languages = LocalizationManager.GetAllLanguages();
            }
            _currentLanguage = _languages.IndexOf(LocalizationManager.CurrentLanguage);
            UpdateLanguage();
        }

        void Update()
        {
            float h = _player.GetAxis("UIHorizontal");
            // Acts only while this object is selected. For example, holding h = 0.3 steps forward
            // once and holding h = -0.3 steps back once, each until released.
            if (Mathf.Abs(h) > 0.05f && _eventSystem.currentSelectedGameObject == gameObject)
            {
                if (!_inputLock)
                {
                    if (h > 0.05f)
                    {
                        NextLanguage();
                    }
                    else
                    {
                        PrevLanguage();
                    }
                    _inputLock = true;
                }
            }
            else
            {
                _inputLock = false;
            }
        }

        public void NextLanguage()
        {
            _currentLanguage++;
            // Wraps past the end; with 5 languages, index 4 goes to 0.
            if (_currentLanguage >= _languages.Count)
            {
                _currentLanguage = 0;
            }
            UpdateLanguage();
            if (_wishlistText != null)
            {
                _wishlistText.SetActive(false);
            }
        }
        public void PrevLanguage()
        {
            _currentLanguage--;
            if (_currentLanguage < 0)
            {
                // Wraps before the start; with 5 languages, index 0 goes to 4.
                _currentLanguage = _languages.Count - 1;
            }
            UpdateLanguage();
            if (_wishlistText != null)
            {
                _wishlistText.SetActive(false);
            }
        }

        public void UpdateLanguage()
        {
            languageText.text = _languages[_currentLanguage];
            // Applies the language together with the code looked up from the same name, then saves
            // the name in settings.
            LocalizationManager.SetLanguageAndCode(_languages[_currentLanguage], LocalizationManager.GetLanguageCode(_languages[_currentLanguage]));
            SettingsManager.Instance.Language = _languages[_currentLanguage];
            // The warning shows for any language missing from completedLanguages.
            warningText.gameObject.SetActive(!completedLanguages.Contains(_languages[_currentLanguage]));
        }
    }
}
