/*
 * Chooses the icon a button shows for the current input type and, when a pressed sprite exists,
 * switches between the normal and pressed sprites on a timer. While enabled it listens to
 * ControllerInputManager.OnInputTypeChanged. Each change runs UpdateInputType, which takes a
 * sprite pair from the ControllerIconMapping asset (through SetButtonsForController for
 * controllers) and resets the animation. It then shows either the Image or the optional mouse text
 * and mouse icon. Update swaps the pair every _animationFrameTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
    public class ButtonGraphicMapper : MonoBehaviour
    {
        /// <summary>
        /// Seconds each sprite stays on screen before the swap. Zero or a negative value stops
        /// Update from animating, which is why the tooltip suggests -1.
        /// </summary>
        [Tooltip("How long to toggle the up & down state for anim. -1 for no anim.")] [SerializeField]
        private float _animationFrameTime = 0.65f;

        [Tooltip("If we want to have text in place of this button")] [SerializeField]
        private TMP_Text _mouseText;

        [Tooltip("Is there a Mouse graphic we want to hide if this is controller?")] [SerializeField]
        private Image _mouseIcon;

        [Tooltip("Effectively what type of button this is. Accept, Back, etc.")] [SerializeField]
        private ControllerIconMapping _controllerIconMapping;

        /// <summary>
        /// Taken from this GameObject in OnEnable, so an Image component must be present.
        /// </summary>
        private Image _image;
        private Sprite _primarySprite;
        private Sprite _secondarySprite;
        /// <summary>
        /// Counts down in Update. When it goes below zero the sprite swaps and the timer refills.
        /// With 0.65 the sprite changes about every 0.65 seconds.
        /// </summary>
        private float _toggleTimer;
        private bool _isPrimary = true;

        private void OnEnable()
        {
            ControllerInputManager.OnInputTypeChanged += UpdateInputType;
            // Must be fetched before UpdateInputType, which writes to the Image straight away.
            _image = GetComponent<Image>();
            UpdateInputType();
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= UpdateInputType;
        }

        private void Start()
        {
            // Start runs after every object in the loaded scene has had Awake. This second pass
            // therefore sees the type that ControllerInputManager.Awake sets, even if this
            // OnEnable ran first.
            UpdateInputType();
        }

        private void Update()
        {
            // Animation needs three things: a visible image, a positive frame time and a pressed
            // sprite. Touch mode disables the image, so no swapping happens there.
            if (_image.enabled && _animationFrameTime > 0 && _secondarySprite != null)
            {
                _toggleTimer -= Time.deltaTime;
                if (_toggleTimer < 0)
                {
                    if (_isPrimary)
                    {
                        _image.sprite = _secondarySprite;
                    }
                    else
                    {
                        _image.sprite = _primarySprite;
                    }

                    _isPrimary = !_isPrimary;
                    _toggleTimer = _animationFrameTime;
                }
            }
        }

        private void UpdateInputType()
        {
            // Show different things based on the input type.
            switch (ControllerInputManager.primaryInputType)
            {
                case InputType.Controller:
                    SetButtonsForController();
                    _image.enabled = true;
                    break;
                case InputType.Mouse:
                case InputType.Keyboard:
                    _primarySprite = _controllerIconMapping.keyboardIcon;
                    _secondarySprite = _controllerIconMapping.keyboardIconPressed;
                    _image.enabled = true;
                    break;
                // Touch leaves both sprite fields unchanged. The assignment after the switch then
                // puts whatever pair the previous input type chose onto the hidden Image.
                case InputType.Touch:
                    _image.enabled = false;
                    break;
                default:
                    break;
            }

            // Each input change restarts the animation on the primary sprite with a full timer.
            _image.sprite = _primarySprite;
            _isPrimary = true;
            _toggleTimer = _animationFrameTime;
            if (_mouseText != null)
            {
                // A text label replaces the icon for mouse; keyboard and controller keep the icon.
                _image.enabled = ControllerInputManager.primaryInputType != InputType.Mouse && _image.enabled;
                // The text label is visible only in mouse mode.
                _mouseText.gameObject.SetActive(ControllerInputManager.primaryInputType == InputType.Mouse);
            }

            if (_mouseIcon != null)
            {
                // The mouse icon is visible only in mouse mode. SetButtonsForController also turns
                // it off.
                _mouseIcon.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
            }
        }

        /// <summary>
        /// The running platform picks the controller sprite pair. Any platform not listed,
        /// including desktop, falls back to the Xbox pair.
        /// </summary>
        private void SetButtonsForController()
        {
            // There is no worthwhile way to check if an Xbox controller is even plugged in, so we go off Platform
            switch (Application.platform)
            {
                case RuntimePlatform.PS4:
                    _primarySprite = _controllerIconMapping.psIcon;
                    _secondarySprite = _controllerIconMapping.psIconPressed;
                    break;
                case RuntimePlatform.XboxOne:
                    _primarySprite = _controllerIconMapping.xboxIcon;
                    _secondarySprite = _controllerIconMapping.xboxIconPressed;
                    break;
                case RuntimePlatform.Switch:
                    _primarySprite = _controllerIconMapping.switchIcon;
                    _secondarySprite = _controllerIconMapping.switchIconPressed;
                    break;
                default:
                    _primarySprite = _controllerIconMapping.xboxIcon;
                    _secondarySprite = _controllerIconMapping.xboxIconPressed;
                    break;
            }
            
            if (_mouseIcon != null)
            {
                _mouseIcon.enabled = false;
            }
        }
    }
}
