/*
 * Remembers the last UI selection on the Rewired event system so that controller input can bring
 * it back after it has been cleared. Start drops the first selection for players who are not using
 * a controller. LateUpdate tracks the current selection and reselects the remembered object when
 * the UI axes move.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.ControllerSupport
{
    public class ControllerMenuHookup : MonoBehaviour
    {
        private const int REWIRED_PLAYER_ID = 0;

        public bool firstSelectedWithMouse = false;

        private Player _player;

        private RewiredEventSystem _rewired;

        private GameObject _lastSelected;

        private bool _lastSelectedChangedThisTurn;

        public GameObject LastSelected
        {
            set
            {
                _lastSelected = value;
                // Makes the next LateUpdate skip one frame, so the value just set is not replaced
                // by the current selection.
                _lastSelectedChangedThisTurn = true;
            }
        }

        private void Start()
        {
            _rewired = GetComponent<RewiredEventSystem>();
            _player = ReInput.players.GetPlayer(REWIRED_PLAYER_ID);
            // The first object is kept in _lastSelected, so the first stick or d-pad input can
            // still select it.
            if (ControllerInputManager.primaryInputType != InputType.Controller && !firstSelectedWithMouse)
            {
                _lastSelected = _rewired.firstSelectedGameObject;
                _rewired.firstSelectedGameObject = null;
                _rewired.SetSelectedGameObject(null);
            }
        }

        private void LateUpdate()
        {
            if (_lastSelectedChangedThisTurn)
            {
                _lastSelectedChangedThisTurn = false;
                return;
            }
            if (_rewired.currentSelectedGameObject != null)
            {
                _lastSelected = _rewired.currentSelectedGameObject;
            }
            // Horizontal input reselects even when something is already selected; _lastSelected
            // was just updated to that object, so it is simply reselected. Vertical input restores
            // the selection only when nothing is selected.
            if (!Mathf.Approximately(_player.GetAxis("UIHorizontal"), 0f) || (!Mathf.Approximately(_player.GetAxis("UIVertical"), 0f) && _rewired.currentSelectedGameObject == null))
            {
                _rewired.SetSelectedGameObject(_lastSelected);
            }
        }
    }
}
