/*
 * Each frame, while a controller is the primary input and nothing is selected, selects this
 * object. It also records the object with the ControllerMenuHookup on the "InputSystem"-tagged
 * object, which must carry both components.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.ControllerSupport
{
    public class EnsureButtonSelectable : MonoBehaviour
    {
        private RewiredEventSystem _rewiredEventSystem;

        private ControllerMenuHookup _controllerMenuHookup;

        private void Awake()
        {
            GameObject inputSystem = GameObject.FindWithTag("InputSystem");
            _rewiredEventSystem = inputSystem.GetComponent<RewiredEventSystem>();
            _controllerMenuHookup = inputSystem.GetComponent<ControllerMenuHookup>();
        }

        private void Update()
        {
            if (_rewiredEventSystem != null && _rewiredEventSystem.currentSelectedGameObject == null && ControllerInputManager.primaryInputType == InputType.Controller)
            {
                _rewiredEventSystem.SetSelectedGameObject(gameObject);
                // Setting LastSelected makes the hookup skip its next LateUpdate, so this choice
                // is not overwritten.
                _controllerMenuHookup.LastSelected = gameObject;
            }
        }
    }
}
