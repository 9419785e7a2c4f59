/*
 * Tracks the kind of input the player last used in the static primaryInputType and raises the
 * static OnInputTypeChanged event whenever it changes. UI components use that event to swap icons
 * and behaviour. Awake sets the starting type from the platform and loads the confirm-to-fire
 * preference from PlayerPrefs. Update then checks touches and Rewired player 0's last active
 * controller every frame.
 */
using Rewired;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// This manager is a general hub for global information about the Player's active input type.
    /// </summary>
    public class ControllerInputManager : MonoBehaviour
    {
        public delegate void InputTypeChanged();

        /// <summary>
        /// Starts as an empty lambda so Update can call it with no subscribers.
        /// </summary>
        public static InputTypeChanged OnInputTypeChanged = () => { };

        private Rewired.Player _player;

        /// <summary>
        /// Static and readable from anywhere. Awake replaces this default.
        /// </summary>
        public static InputType primaryInputType = InputType.Controller;

        public static bool IsPointerBased => primaryInputType == InputType.Mouse || primaryInputType == InputType.Touch;

        private static bool _requireConfirmationToFireSetting = false;

        /// <summary>
        /// The setter also saves the value to PlayerPrefs as 1 or 0. Awake reads the same key with
        /// a default of 0.
        /// </summary>
        public static bool RequireConfirmationToFireSetting
        {
            get => _requireConfirmationToFireSetting;
            set
            {
                _requireConfirmationToFireSetting = value;
                PlayerPrefs.SetInt(CONFIRM_TO_FIRE_SETTING_STRING, value ? 1 : 0);
            }
        }

        const string CONFIRM_TO_FIRE_SETTING_STRING = "ConfirmToFireSetting";

        /// <summary>
        /// Touch always requires confirmation, mouse only when the setting is on, and keyboard and
        /// controller never do.
        /// </summary>
        public static bool RequireConfirmationToFire =>
            primaryInputType == InputType.Touch ||
            (primaryInputType == InputType.Mouse && _requireConfirmationToFireSetting);
        

        private void Awake()
        {
            // Any stored value other than 1 reads as off.
            _requireConfirmationToFireSetting = PlayerPrefs.GetInt("ConfirmToFireSetting", 0) == 1;
            _player = ReInput.players.GetPlayer(0);

            if (Application.isConsolePlatform)
            {
                primaryInputType = InputType.Controller;
            }
            else
            {
                // Desktop starts in Mouse mode and mobile starts in Touch mode.
                primaryInputType = Application.isMobilePlatform ? InputType.Touch : InputType.Mouse;
            }
        }

        private void Update()
        {
            // Touch is checked first. While a finger is down, the Rewired controller check is
            // skipped.
            if (Input.touchCount > 0 && primaryInputType != InputType.Touch)
            {
                primaryInputType = InputType.Touch;
                OnInputTypeChanged();
            }
            else
            {
                // Can be null before the player has used any controller, which the check below
                // handles.
                Controller lastActiveController = _player.controllers.GetLastActiveController();
                
                if (lastActiveController != null)
                {
                    if (lastActiveController.type == ControllerType.Joystick && primaryInputType != InputType.Controller)
                    {
                        primaryInputType = InputType.Controller;
                        OnInputTypeChanged();
                    }
                    else if (lastActiveController.type == ControllerType.Keyboard && primaryInputType != InputType.Keyboard)
                    {
                        primaryInputType = InputType.Keyboard;
                        OnInputTypeChanged();
                    }
                    else
                    {
                        // A mouse never replaces Touch. After a touch, the mode stays Touch until
                        // a joystick or keyboard is used.
                        if (lastActiveController.type == ControllerType.Mouse && primaryInputType != InputType.Mouse && primaryInputType != InputType.Touch)
                        {
                            primaryInputType = InputType.Mouse;
                            OnInputTypeChanged();
                        }
                    }
                }
            }
        }
    }
}
