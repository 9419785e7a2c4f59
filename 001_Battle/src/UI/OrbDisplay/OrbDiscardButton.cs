/*
 * Drives the orb discard button. It shows used/max discards from the BattleController, animates
 * hover, toggles a gamepad prompt and raises a static click event from a mouse click or the "Back"
 * action. A discard needs _orbActive, which turns on when the active orb finishes scaling in and
 * off when a shot is fired, and needs discards left. Battle and input events are subscribed in
 * OnEnable and removed in OnDisable, so the handlers run only while the button is enabled.
 */
using TMPro;
using DG.Tweening;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace UI.OrbDisplay
{
    public class OrbDiscardButton : MonoBehaviour
    {
        private static readonly int HoveringParam = Animator.StringToHash("Hovering");

        private static readonly int OrbDiscardedParam = Animator.StringToHash("OrbDiscarded");

        [SerializeField]
        private BattleController _battleController;

        [SerializeField]
        private GameObject gamepadPrompt;

        private Animator _anim;

        private TMP_Text _text;

        /// <summary>
        /// Starts as an empty delegate, so invoking it with no subscribers does not throw.
        /// </summary>
        public static OrbDiscardEvent OnOrbDiscardButtonClicked = delegate
        {
        };

        private Player _player;

        private bool _orbActive;

        private bool _hovering;

        private bool _cachedCanDiscard;

        public delegate void OrbDiscardEvent();

        private void Start()
        {
            _anim = GetComponent<Animator>();
            _text = GetComponentInChildren<TMP_Text>();
            // Rewired player 0, the same player ControllerMenuHookup reads.
            _player = ReInput.players.GetPlayer(0);
            UpdateDiscardCount();
        }

        private void OnEnable()
        {
            BattleController.OnAttackStarted += UpdateDiscardCount;
            BattleController.OnReloadStarted += UpdateDiscardCount;
            BattleController.OnOrbDiscarded += OrbDiscarded;
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
            DeckInfoManager.onActiveOrbScaleCompleted += ActiveOrbReady;
            PachinkoBall.OnShotFired += ShotFired;
        }

        private void OnDisable()
        {
            BattleController.OnAttackStarted -= UpdateDiscardCount;
            BattleController.OnReloadStarted -= UpdateDiscardCount;
            BattleController.OnOrbDiscarded -= OrbDiscarded;
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
            DeckInfoManager.onActiveOrbScaleCompleted -= ActiveOrbReady;
            PachinkoBall.OnShotFired -= ShotFired;
        }

        private void OrbDiscarded()
        {
            _anim.SetTrigger(OrbDiscardedParam);
            UpdateDiscardCount();
            // Once the last allowed discard is used, the hover highlight is dropped even if the
            // pointer is still over the button.
            if (!CanDiscard())
            {
                _anim.SetBool(HoveringParam, value: false);
            }
        }

        private void ActiveOrbReady()
        {
            _orbActive = true;
            // Brings the highlight back if the pointer stayed over the button while no orb was
            // ready.
            if (CanDiscard() && _hovering)
            {
                _anim.SetBool(HoveringParam, value: true);
            }
        }

        private void ShotFired(Vector2 aimVector)
        {
            _orbActive = false;
        }

        private void Update()
        {
            // Raised without checking CanDiscard; only the pause menu and a blocking window hold
            // it back.
            if (_player.GetButtonDown("Back") && !PauseMenu.Paused && !PeglinUI.GameBlockingWindow.windowOpen)
            {
                OnOrbDiscardButtonClicked();
            }
            // The cached value means the prompt is toggled only on the frame the result changes,
            // not every frame.
            if (_cachedCanDiscard != CanDiscard())
            {
                _cachedCanDiscard = CanDiscard();
                gamepadPrompt.SetActive(_cachedCanDiscard);
            }
        }

        public void OnMouseEnter()
        {
            _hovering = true;
            if (CanDiscard())
            {
                _anim.SetBool(HoveringParam, value: true);
            }
        }

        public void OnMouseExit()
        {
            _hovering = false;
            _anim.SetBool(HoveringParam, value: false);
        }

        private void OnMouseDown()
        {
            OnOrbDiscardButtonClicked();
        }

        private void UpdateDiscardCount()
        {
            // For example, one discard used out of two shows "1/2".
            _text.text = _battleController.NumShotsDiscarded + "/" + _battleController.MaxDiscardedShots;
        }

        private bool CanDiscard()
        {
            return _orbActive && _battleController.NumShotsDiscarded < _battleController.MaxDiscardedShots;
        }

        private void InputTypeChanged()
        {
            // Only non-pointer input updates the prompt here; switching to pointer input leaves it
            // as it was.
            if (!ControllerInputManager.IsPointerBased)
            {
                if (gamepadPrompt != null)
                {
                    gamepadPrompt.SetActive(CanDiscard());
                }
            }
        }
    }
}
