/*
 * Turns clicks on the attached Button into static events for UIAudioManager. Each click sends
 * either the button's ButtonSfx kind or, when it is set, sfxOverride.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class UIButtonClickEventDispatcher : MonoBehaviour
    {
        public delegate void UIButtonClicked(ButtonSfx bSfx);
        public delegate void UIButtonCustomSFX(AudioClip clip);
        
        /// <summary>
        /// Both start as empty lambdas so HandleButtonClick can call them with no subscribers.
        /// </summary>
        public static UIButtonClicked OnUIButtonClicked = (_) => {  };
        public static UIButtonCustomSFX OnUIButtonCustomSfx = (_) => {  };

        public ButtonSfx buttonSfx;
        
        private Button button;

        public AudioClip sfxOverride;

        private void Start()
        {
            button = GetComponent<Button>();

            // Added once in Start and never removed, so the listener stays through disable and
            // re-enable.
            button.onClick.AddListener(HandleButtonClick);
        }

        void HandleButtonClick()
        {
            if (sfxOverride == null)
            {
                OnUIButtonClicked(buttonSfx);   
            }
            else
            {
                OnUIButtonCustomSfx(sfxOverride);
            }
        }
    }
}
