/*
 * Highlights a UI button while the pointer is over it or the event system selects it. The
 * highlight swaps the text colour, shows toggle objects, runs a DOTween scale and plays a child
 * Animator that stays frozen otherwise. Both entry points raise the static OnUIButtonHover event
 * with noteOffset, and UIAudioManager turns it into a pitched hover sound. _hovering stops a
 * selection that arrives during a pointer hover from highlighting and raising the event again.
 * OnDisable snaps everything back to rest.
 */
using DG.Tweening;
using UI.UIUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using Rewired.Integration.UnityUI;

namespace UI
{
    public class ButtonHandleHover : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        public delegate void UIButtonHover(int noteOffset);
        /// <summary>
        /// Starts as an empty lambda so Invoke works with no subscribers.
        /// </summary>
        public static UIButtonHover OnUIButtonHover = (_) => {  };

        [Tooltip("Change the text colour of the button")]
        public bool changeStyle = true;

        /// <summary>
        /// Semitone offset passed to hover listeners. UIAudioManager adds it to its transpose to
        /// pick the pitch.
        /// </summary>
        public int noteOffset;
        private TMPro.TMP_Text _text;
        private Animator _animator;
        /// <summary>
        /// The Animator's own speed, saved in Awake before it is set to zero, and put back by
        /// Highlight.
        /// </summary>
        private float _cachedAnimSpeed;
        public GameObject[] toggleObjects;
        public bool controlAnimation = true;

        private bool _hovering;
        private RewiredEventSystem _eventSystem;
        private StandardUIResponseButton _dialogueResponse;

        public Vector2 hoverScale = Vector2.one;
        private Vector2 initialScale = Vector2.one;
        public Color swapColor = Color.white;
        private Color _origTextColor = Color.black;


        public void Awake()
        {
            _dialogueResponse = GetComponent<StandardUIResponseButton>();
            // Needs a GameObject tagged InputSystem that carries a RewiredEventSystem. Highlight
            // uses it to select dialogue response buttons.
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _animator = GetComponentInChildren<Animator>();
            // The rest scale UnHighlight returns to, read before any hover tween.
            initialScale = transform.localScale;
            if (_animator != null && controlAnimation)
            {
                _cachedAnimSpeed = _animator.speed;
                // Freezes the child animation until Highlight restores the cached speed.
                _animator.speed = 0f;
            }

            // Records the text's resting colour, which UnHighlight restores. If no text is found
            // here, the colour stays black.
            if (_text == null)
            {
                _text = GetComponentInChildren<TMPro.TMP_Text>();
                if (_text != null)
                {
                    _origTextColor = _text.color;
                }
            }
        }

        public void OnDisable()
        {
            // Passes false so the scale is set at once instead of starting a tween as the object
            // goes inactive.
            UnHighlight(false);
        }
        
        public void OnSelect(BaseEventData eventData)
        {
            // Skipped during pointer hover, so a hover that also selects the button highlights and
            // raises the event only once.
            if (!_hovering)
            {
                Highlight();
                OnUIButtonHover.Invoke(noteOffset);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // Reset the color when the mouse leaves
            UnHighlight();
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            // Set first: a dialogue response button selects itself in Highlight, and OnSelect
            // must see the hover.
            _hovering = true;
            Highlight();
            OnUIButtonHover.Invoke(noteOffset);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Reset the color when the mouse leaves
            UnHighlight();
            _hovering = false;
        }

        /// <summary>
        /// Public, so other code can call it directly. Unlike the event handlers, it does not raise
        /// OnUIButtonHover.
        /// </summary>
        public void Highlight()
        {
            // Change the color when the mouse hovers over the object
            if (changeStyle)
            {
                if (_text == null)
                {
                    _text = GetComponentInChildren<TMPro.TMP_Text>();
                }

                if (_text != null)
                {
                    _text.color = swapColor;
                }
            }

            if (toggleObjects != null && toggleObjects.Length > 0)
            {
                foreach (var toggleObject in toggleObjects)
                {
                    toggleObject.SetActive(true);
                }
            }

            // Only buttons with a StandardUIResponseButton do this, and only when they are not
            // already selected. As a result, the OnSelect this triggers cannot come back here and
            // select again.
            if (_dialogueResponse != null && _eventSystem.currentSelectedGameObject != gameObject)
            {
                // This is a control hook for Dialogue System Buttons
                _eventSystem.SetSelectedGameObject(this.gameObject);
            }

            if (hoverScale != Vector2.one)
            {
                // Tweens over 0.2 seconds. UnHighlight tweens back to initialScale over the same
                // time.
                transform.DOScale(hoverScale, 0.2f);
            }

            if (_animator != null && controlAnimation)
            {
                _animator.speed = _cachedAnimSpeed;
            }
        }

        /// <summary>
        /// Undoes each change Highlight makes. With tween set to false the scale is assigned
        /// directly.
        /// </summary>
        private void UnHighlight(bool tween = true)
        {
            if (changeStyle && _text != null)
            {
                _text.color = _origTextColor;
            }

            if (toggleObjects != null && toggleObjects.Length > 0)
            {
                foreach (var toggleObject in toggleObjects)
                {
                    toggleObject.SetActive(false);
                }
            }

            if (hoverScale != Vector2.one)
            {
                if (tween)
                {
                    transform.DOScale(initialScale, 0.2f);
                }
                else
                {
                    transform.localScale = initialScale;
                }
            }

            if (_animator != null && controlAnimation)
            {
                // A speed of zero pauses the Animator on its current frame rather than resetting
                // it.
                _animator.speed = 0f;
            }
        }
    }
}
