/*
 * Plays UI sounds from a UISfx asset in response to static events. Clicks from
 * UIButtonClickEventDispatcher play a clip chosen by ButtonSfx kind, or an override clip. Hovers
 * from ButtonHandleHover play the hover clip at a pitch set by the button's note offset. Handlers
 * are attached only while enabled, and hover sounds stay silent until one frame after Start.
 */
using System.Collections;
using Saving;
using UI.UIUtils;
using UnityEngine;

namespace UI
{
    // Helps play .wav sfx on UI events
    
    [RequireComponent(typeof(AudioSource))]
    public class UIAudioManager : MonoBehaviour
    {
        [SerializeField] private UISfx uiSfx;

        [SerializeField] private AudioSource _uiAudioSource;

        // This one gets pitch shifted when enabled
        [SerializeField] private AudioSource _pitchableAudioSource;

        /// <summary>
        /// Stays false for the first frame, so hover events raised while the scene starts play no
        /// sound.
        /// </summary>
        private bool _hoverSoundEnabled = false;

        /// <summary>
        /// Semitones added to every note offset before conversion to pitch.
        /// </summary>
        private const float TRANSPOSE = -4f;

        private void Start()
        {
            StartCoroutine(EnableHoverSound());
        }

        private IEnumerator EnableHoverSound()
        {
            yield return null;
            _hoverSoundEnabled = true;
        }

        private void OnEnable()
        {
            if (_uiAudioSource == null)
            {
                _uiAudioSource = GetComponent<AudioSource>();
            }

            UIButtonClickEventDispatcher.OnUIButtonClicked += PlayClickSound;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx += PlayCustomSound;
            ButtonHandleHover.OnUIButtonHover += PlayHoverSound;
        }

        void PlayClickSound(ButtonSfx buttonSfx)
        {
            // Clip used for any ButtonSfx kind not matched below.
            var sfx = uiSfx.ButtonClickSound;
            switch (buttonSfx)
            {
                case ButtonSfx.Confirm:
                    sfx = uiSfx.ConfirmButtonClickSound;
                    break;
                case ButtonSfx.Back:
                    sfx = uiSfx.BackButtonClickSound;
                    break;
                case ButtonSfx.Open:
                    sfx = uiSfx.WindowOpenSound;
                    break;
                case ButtonSfx.Close:
                    sfx = uiSfx.WindowCloseSound;
                    break;
                default:
                    break;
            }

            // A clip left empty in the asset plays nothing.
            if (sfx != null)
            {
                _uiAudioSource.PlayOneShot(sfx);
            }
        }

        void PlayHoverSound(int noteOffset = 0)
        {
            // Converts semitones to a playback rate as 2^(n/12). Offset 0 gives 2^(-4/12), about
            // 0.79; offset 4 gives 1.0; offset 12 gives about 1.59. The pitch is set even while
            // hover sound is still off.
            _pitchableAudioSource.pitch = Mathf.Pow(2, (noteOffset + TRANSPOSE) / 12.0f);
            if (_hoverSoundEnabled)
            {
                _pitchableAudioSource.PlayOneShot(uiSfx.HoverSound);
            }
        }

        void PlayCustomSound(AudioClip customSfx)
        {
            _uiAudioSource.PlayOneShot(customSfx);
        }

        void OnDisable()
        {
            UIButtonClickEventDispatcher.OnUIButtonClicked -= PlayClickSound;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx -= PlayCustomSound;
            ButtonHandleHover.OnUIButtonHover -= PlayHoverSound;
        }
    }
}
