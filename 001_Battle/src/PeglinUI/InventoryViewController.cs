/*
 * Opens and closes the orb inventory overlay. Depending on its mode, it turns orb clicks into
 * inspect, upgrade, remove or duplicate confirmations, which are applied through DeckManager.
 * Opening saves the current selection and the playfield detector state, and sets the static isOpen
 * and wasOpenThisFrame flags and raises onInventoryViewToggled; closing restores all of these. In
 * a non-viewing mode, the outcome is reported to the dialogue system through Lua variables and a
 * MenuClosed sequencer message, and the mode returns to Viewing.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using Rewired.Integration.UnityUI;
using LORVENEX.Scenarios;
using UI.PostBattle;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class InventoryViewController : MonoBehaviour
    {
        /// <summary>
        /// Records whether the playfield mouse detector was active before opening, so that Close
        /// can restore it. It defaults to true and is forced true when the dialogue curtain is
        /// removed.
        /// </summary>
        private bool _wasPlayfieldDetectorActive = true;

        void Awake()
        {
            // Requires upgradeConfirmationPanel to be assigned; the cached connection has its
            // setActiveOnReturn set before each panel opens.
            _subMenuControllerConnection = upgradeConfirmationPanel.GetComponent<SubMenuControllerConnection>();
            _state = InventoryViewState.Viewing;
        }

        void OnEnable()
        {
            DialogueSystemScenario.DialogueCurtainRemoved += SetCurtainInactive;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
        }

        void OnDisable()
        {
            isOpen = false;
            wasOpenThisFrame = false;
            DialogueSystemScenario.DialogueCurtainRemoved -= SetCurtainInactive;
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // Only inspect clicks made while the view is open are handled here; the confirmation
            // types are handled by ConfirmationButtonClicked.
            if (isOpen && type == UpgradeOption.UpgradeType.INSPECT_ORB)
            {
                // Falls back to the grid's first object when no event system has been cached yet,
                // which means ShowInventory has never run.
                var currentSelectedObject = _rewiredEventSystem != null ? _rewiredEventSystem.currentSelectedGameObject : inventoryGridPopulator.firstObject;

                _subMenuControllerConnection.setActiveOnReturn = currentSelectedObject;

                upgradeConfirmationPanel.gameObject.SetActive(true);
                switch (_state)
                {
                    case InventoryViewState.Viewing:
                        upgradeConfirmationPanel.PopulateDataForInspectOrb(chosen);
                        break;
                    case InventoryViewState.Upgrading:
                        upgradeConfirmationPanel.PopulateDataForOrbUpgrade(chosen);
                        // ConfirmationButtonClicked is added for a single callback: it removes
                        // itself on the next click of any type.
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                    case InventoryViewState.Removing:
                        upgradeConfirmationPanel.PopulateDataForRemoveOrb(chosen);
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                    case InventoryViewState.Duplicating:
                        upgradeConfirmationPanel.PopulateDataForDuplication(chosen);
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                }
            }
        }

        private void ConfirmationButtonClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            UpgradeOption.OnUpgradeOptionClicked -= ConfirmationButtonClicked;
            // Types other than the three confirmations change nothing beyond the unsubscribe.
            switch (type)
            {
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                    GameObject upgradedOrb = deckManager.UpgradeSpecificOrb(chosen);
                    // Passes the original orb's name with level and the upgraded orb's name;
                    // OrbSelected stores these as chosenOrb and upgradedOrb.
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel(), upgradedOrb.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                    deckManager.RemoveSpecifiedOrbFromDeck(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
                case UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED:
                    deckManager.AddOrbToDeck(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
            }
        }

        /// <summary>
        /// Toggle entry point: it is ignored while paused or pause-blocked. The isOpen check must
        /// come before GameBlockingWindow.windowOpen, because windowOpen includes this view's own
        /// isOpen and would otherwise block closing.
        /// </summary>
        public void DeckButtonPressed()
        {
            if (PauseMenu.Paused)
            {
                return;
            }
            if (PauseMenu.PauseBlock)
            {
                return;
            }
            if (isOpen)
            {
                HideInventory();
                return;
            }
            if (GameBlockingWindow.windowOpen)
            {
                return;
            }
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
        }

        public void ShowAllInventory()
        {
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
        }

        public void ShowInventoryUpgradeOnly()
        {
            inventoryGridPopulator.onlyShowUpgrades = true;
            ShowInventory();
        }

        public void ShowInventory()
        {
            // Expects an object tagged InputSystem that carries a RewiredEventSystem; it is looked
            // up again on every open.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            // The prior selection is saved and then cleared, so that Close can restore it.
            _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
            _rewiredEventSystem.SetSelectedGameObject(null);
            if (playfieldMouseDetector != null)
            {
                _wasPlayfieldDetectorActive = playfieldMouseDetector.activeSelf;
                playfieldMouseDetector.SetActive(false);
            }
            isOpen = true;
            // wasOpenThisFrame stays true until the end of the frame in which the view closes.
            wasOpenThisFrame = true;

            onInventoryViewToggled(true);
            _mainContainer.SetActive(true);
            // The confirmation panel starts hidden on every open.
            upgradeConfirmationPanel.gameObject.SetActive(false);
        }

        public void HideInventory()
        {
            // Closing without a choice in a non-viewing mode reports chosenOrb as the string "nil"
            // before returning to Viewing.
            if (_state != InventoryViewState.Viewing)
            {
                DialogueLua.SetVariable("chosenOrb", "nil");
                DialogueManager.UpdateResponses();
                Sequencer.Message("MenuClosed");
                _state = InventoryViewState.Viewing;
            }

            Close();
        }

        /// <summary>
        /// Only in a non-viewing mode does this report the chosen name and the upgraded name (empty
        /// unless it is an upgrade), refresh dialogue responses and send MenuClosed; every call
        /// closes the view.
        /// </summary>
        public void OrbSelected(string chosenOrb, string upgradedOrb = "")
        {
            if (_state != InventoryViewState.Viewing)
            {
                DialogueLua.SetVariable("chosenOrb", chosenOrb);
                DialogueLua.SetVariable("upgradedOrb", upgradedOrb);
                DialogueManager.UpdateResponses();
                Sequencer.Message("MenuClosed");
                _state = InventoryViewState.Viewing;
            }
            Close();
        }

        /// <summary>
        /// Shared by both close paths; the null checks let it run when these references are
        /// unassigned or destroyed.
        /// </summary>
        private void Close()
        {
            isOpen = false;
            // The coroutine clears wasOpenThisFrame only after the frame ends, so code that runs
            // later in the same frame still sees the view as just open. StartCoroutine needs this
            // object to be active.
            StartCoroutine(MarkClosedAtEndOfFrame());
            onInventoryViewToggled(false);
            if (_mainContainer != null)
            {
                _mainContainer.SetActive(false);
            }
            if (upgradeConfirmationPanel != null)
            {
                upgradeConfirmationPanel.gameObject.SetActive(false);
            }
            if (playfieldMouseDetector != null)
            {
                playfieldMouseDetector.SetActive(_wasPlayfieldDetectorActive);
            }
            if (_previouslySelected != null)
            {
                // _rewiredEventSystem is always set when _previouslySelected is non-null, since
                // ShowInventory assigns both.
                _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
            }
        }

        private IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            wasOpenThisFrame = false;
        }

        /// <summary>
        /// Each mode-specific opener sets _state before ShowInventory; skippable decides whether
        /// the back button is shown.
        /// </summary>
        public void ShowInventoryForOrbRemoval(bool skippable = true)
        {
            _state = InventoryViewState.Removing;
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ShowInventoryForOrbUpgrade(bool skippable = true)
        {
            _state = InventoryViewState.Upgrading;
            // Upgrade mode limits the grid to upgradeable orbs.
            inventoryGridPopulator.onlyShowUpgrades = true;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ShowInventoryForOrbDuplication(bool skippable = true)
        {
            _state = InventoryViewState.Duplicating;
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ToggleBackButton(bool showButton)
        {
            backButton.gameObject.SetActive(showButton);
        }

        private void SetCurtainInactive()
        {
            // After the dialogue curtain is removed, the playfield detector is re-enabled on close
            // whatever its earlier state was.
            _wasPlayfieldDetectorActive = true;
        }

        /// <summary>
        /// Starts as a no-op, so the event can be invoked without a null check.
        /// </summary>
        public static InventoryViewToggle onInventoryViewToggled = (open) => { return; };

        /// <summary>
        /// Static flags read by GameBlockingWindow; OnDisable resets both.
        /// </summary>
        public static bool isOpen = false;

        public static bool wasOpenThisFrame = false;

        public DeckManager deckManager;

        [Header("Internal References")]
        [SerializeField]
        private GameObject _mainContainer;

        public InventoryGridPopulator inventoryGridPopulator;

        public UpgradeConfirmationPanel upgradeConfirmationPanel;
        public Button backButton;

        private SubMenuControllerConnection _subMenuControllerConnection;

        public delegate void InventoryViewToggle(bool open);

        [Header("External References")]
        public GameObject playfieldMouseDetector;

        private RewiredEventSystem _rewiredEventSystem;

        private GameObject _previouslySelected;

        /// <summary>
        /// Set to Viewing in Awake and after each reported outcome; the other values last only from
        /// a mode-specific opener until close.
        /// </summary>
        private InventoryViewState _state;

        private enum InventoryViewState
        {
            Viewing,
            Upgrading,
            Removing,
            Duplicating
        }
    }
}
