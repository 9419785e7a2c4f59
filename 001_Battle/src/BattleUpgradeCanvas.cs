/*
 * Runs the post-battle reward window. The player picks a heal, an orb upgrade, a new orb or a
 * skip, and may then be offered a relic before the window closes. Initialize must supply the deck
 * and health controllers before the object is enabled. OnEnable resets to the main panel and
 * subscribes to the static UpgradeOption click event, which HandleUpgradeOptionClicked routes by
 * upgrade type. Orb choices wait in _stagedUpgrade until the inspection panel sends a confirm.
 * FinishUpgradeStep uses StaticGameData to decide whether a relic pick follows, and CloseAndMoveOn
 * unsubscribes, hides the window and fires OnBattleUpgradeOver.
 */
using System.Globalization;
using MoreMountains.Feedbacks;
using PeglinUI;
using Relics;
using TMPro;
using UI;
using UI.PostBattle;
using UnityEngine;
using UnityEngine.UI;
using Worldmap;

public class BattleUpgradeCanvas : MonoBehaviour
{
    [Header("GameObjects")]
    [SerializeField] private GameObject _window;
    [SerializeField] private GameObject _upgradeOptionsPanel;
    [SerializeField] private GameObject _ballInventoryPanel;
    [SerializeField] private GameObject _relicPanel;
    [SerializeField] private Button _upgradeHealthButton;
    [SerializeField] private TMP_Text _healOrText;
    [SerializeField] private Button _skipButton;
    [SerializeField] private GameObject _orbInspectionPanel;
    
    [Header("Managers")]
    private DeckManager _deckManager;
    [SerializeField]
    private RelicManager _relicManager;
    private Battle.PlayerHealthController _playerHealthController;

    /// <summary>
    /// Holds the orb picked in an inspect step until the matching confirm arrives. It is not
    /// cleared after use, so a confirm applies the last orb inspected.
    /// </summary>
    private GameObject _stagedUpgrade; // used for orb upgrades
    /// <summary>
    /// MAIN while the upgrade options show, RELIC once FinishUpgradeStep has opened the relic
    /// panel; the ACCEPT_RELIC and SKIP branches depend on it.
    /// </summary>
    private State _state;

    public delegate void BattleUpgradeOver();
    /// <summary>
    /// Starts as an empty delegate, so handlers can be added with += without a null check. Being
    /// static, it keeps its subscribers apart from any one canvas instance.
    /// </summary>
    public static BattleUpgradeOver OnBattleUpgradeOver = () => { }; // Called by close and move on, used for map generation
    
    /// <summary>
    /// Must run before the window is enabled, because OnEnable turns the object off again while
    /// _deckManager is null.
    /// </summary>
    public void Initialize(DeckManager deckManager, Battle.PlayerHealthController playerHealthController)
    {
        _deckManager = deckManager;
        _playerHealthController = playerHealthController;
    }

    public void ShowInventory()
    {
        _upgradeOptionsPanel.SetActive(false);
        // The upgrade-only flag is set before the panel is activated, so it is already in place on
        // the populator when the panel becomes active.
        _ballInventoryPanel.GetComponentInChildren<InventoryGridPopulator>().onlyShowUpgrades = true;
        _ballInventoryPanel.SetActive(true);
    }

    public void BackFromInventory()
    {
        _upgradeOptionsPanel.SetActive(true);
        _ballInventoryPanel.SetActive(false);
    }

    /// <summary>
    /// Closes the sub-panels, then either shows a relic choice or closes the window. The rarity
    /// comes first from the one-shot relicRarityOverride, which is reset to NONE here so it applies
    /// to one reward only, and otherwise from the battle node's grantedRelicRarity. When both are
    /// NONE, or dataToLoad is null, it falls through to CloseAndMoveOn.
    /// </summary>
    public void FinishUpgradeStep()
    {
        _orbInspectionPanel.SetActive(false);
        _ballInventoryPanel.SetActive(false);
        if (StaticGameData.dataToLoad != null)
        {
            // The as-cast gives null when dataToLoad is not a MapDataBattle, and in that case only
            // the override can grant a relic.
            var mapData = StaticGameData.dataToLoad as MapDataBattle;
            RelicRarity raritiesToSearch = RelicRarity.NONE;

            if (StaticGameData.relicRarityOverride != RelicRarity.NONE)
            {
                raritiesToSearch = StaticGameData.relicRarityOverride;
                StaticGameData.relicRarityOverride = RelicRarity.NONE;
            }
            else if (mapData != null && mapData.grantedRelicRarity != RelicRarity.NONE)
            {
                raritiesToSearch = mapData.grantedRelicRarity;
            }
            if (raritiesToSearch != RelicRarity.NONE)
            {
                _state = State.RELIC;
                
                _upgradeOptionsPanel.SetActive(false);
                _relicPanel.SetActive(true);
            
                var relicIcons = _relicPanel.GetComponentsInChildren<RelicIcon>(true);
                
                // The number of offered relics follows the rarity: common 1, rare 2, boss 3. Any
                // other rarity keeps the default of 1.
                int numRelics = 1;
                switch(raritiesToSearch)
                {
                    case RelicRarity.COMMON:
                        numRelics = 1;
                        break;
                    case RelicRarity.RARE:
                        numRelics = 2;
                        break;
                    case RelicRarity.BOSS:
                        numRelics = 3;
                        break;
                }
                
                // If AttemptUseRelic returns true, one more option is offered; for example, a rare
                // reward then offers 3.
                numRelics = _relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS) ? ++numRelics : numRelics;
                // The loop below goes by relics.Length, not numRelics, so it copes with a result
                // shorter than requested.
                var relics = _relicManager.GetMultipleRelicsOfRarity(numRelics, raritiesToSearch, true);

                // Icon slots without a relic have their parent hidden, so fewer relics than slots
                // leaves no empty choices; slots hidden by an earlier reward are shown again.
                int i = 0;
                foreach (var relicIcon in relicIcons)
                {
                    if (i < relics.Length)
                    {
                        relicIcon.transform.parent.gameObject.SetActive(true);
                        relicIcon.SetRelic(relics[i]);
                    }
                    else
                    {
                        relicIcons[i].transform.parent.gameObject.SetActive(false);
                    }

                    i++;
                }

                // Returning here keeps the window open for the relic pick. AcceptRelic or a SKIP
                // click closes it later.
                return;
            }
        }

        CloseAndMoveOn();
    }

    /// <summary>
    /// Adds the chosen relic and ends the reward flow at once, so only one relic can be taken per
    /// reward.
    /// </summary>
    private void AcceptRelic(Relic relic)
    {
        _relicManager.AddRelic(relic);
        CloseAndMoveOn();
    }

    /// <summary>
    /// The handler is removed here and again in OnDisable. This is harmless, because removing a
    /// delegate that is not subscribed does nothing.
    /// </summary>
    private void CloseAndMoveOn()
    {
        UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        _window.SetActive(false);
        OnBattleUpgradeOver?.Invoke();
    }

    private enum State
    {
        MAIN,
        RELIC,
    }

    /// <summary>
    /// If no deck manager is set, the object logs a warning and turns itself off. If no health
    /// controller is set, it logs an error and returns before subscribing, which leaves the panels
    /// as they were.
    /// </summary>
    void OnEnable()
    {
        if (_deckManager == null)
        {
            Debug.LogWarning(
                "BattleUpgradeCanvas::OnEnable(): No DeckManager set. Did you leave this enabled when it shouldn't be?");
            gameObject.SetActive(false);
            return;
        }

        if (_playerHealthController == null)
        {
            Debug.LogError("BattleUpgradeCanvas::OnEnable(): No PlayerHealthController set");
            return;
        }
        // heal fully after a boss room
        if (StaticGameData.currentNode != null && StaticGameData.currentNode.RoomType == RoomType.BOSS)
        {
            // This heal runs before the health comparison below, so it can change whether the heal
            // option is shown.
            GameObject.FindWithTag("Player").GetComponent<Battle.PlayerHealthController>().HealToFull();
        }

        // Reset to the main state each time the window opens, which undoes a relic panel left from
        // the previous reward.
        _state = State.MAIN;
        _upgradeOptionsPanel.SetActive(true);
        _relicPanel.SetActive(false);
        _skipButton.gameObject.SetActive(true);
        

        if (_playerHealthController.CurrentHealth < _playerHealthController.MaxHealth)
        {
            _upgradeHealthButton.gameObject.SetActive(true);
            _healOrText.gameObject.SetActive(true);
            var locParams = _upgradeHealthButton.GetComponentInChildren<I2.Loc.LocalizationParamsManager>();
            // The fraction is shown as a whole number; for example, 0.25 becomes "25". The
            // invariant culture keeps the digits free of locale formatting.
            locParams.SetParameterValue("POST_BATTLE_HEAL_PERCENT",
                (Mathf.RoundToInt(_playerHealthController.endOfBattleHealPercent * 100f)).ToString(CultureInfo.InvariantCulture), true);
            locParams.SetParameterValue("POST_BATTLE_HEAL_AMOUNT", _playerHealthController.endOfBattleHealAmount.ToString(), true);
        }
        else
        {
            // The heal button and its "or" label are hidden until an opening below max health.
            _upgradeHealthButton.gameObject.SetActive(false);
            _healOrText.gameObject.SetActive(false);
        }

        // Subscribed on every enable and removed in OnDisable, so repeated enable/disable cycles
        // leave exactly one subscription.
        UpgradeOption.OnUpgradeOptionClicked += new UpgradeOption.UpgradeOptionClicked(HandleUpgradeOptionClicked);
    }

    private void OnDisable()
    {
        UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
    }


    /// <summary>
    /// Clicks are ignored while the game is paused or the inventory view is open. The inspect cases
    /// open the confirmation panel and stop there. The heal, random and confirm cases apply their
    /// change and then call FinishUpgradeStep, which may still show a relic.
    /// </summary>
    private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null,
        GameObject chosen = null)
    {
        if (PauseMenu.Paused || InventoryViewController.isOpen)
        {
            return;
        }

        switch (type)
        {
            case UpgradeOption.UpgradeType.HEALTH_HEAL:
                _playerHealthController.HealEndOfBattleAmount();
                FinishUpgradeStep();
                break;
            case UpgradeOption.UpgradeType.RANDOM_ORB:
                _deckManager.UpgradeRandomOrb();
                Debug.LogWarning("Random Upgrade used at end of battle with no result display implemented!");
                FinishUpgradeStep();
                break;
            case UpgradeOption.UpgradeType.INSPECT_ORB: // stage the inspection panel for this
                _stagedUpgrade = chosen;
                // don't move on from this one, we need them to confirm in the inspection panel
                _orbInspectionPanel.SetActive(true);
                _orbInspectionPanel.GetComponent<UpgradeConfirmationPanel>().PopulateDataForOrbUpgrade(_stagedUpgrade);
                // set back button for after
                _orbInspectionPanel.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                break;
            case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED: // if coming from orb upgrades
                _deckManager.UpgradeSpecificOrb(_stagedUpgrade);
                FinishUpgradeStep();
                break;
            case UpgradeOption.UpgradeType.INSPECT_NEW_ORB:
                _stagedUpgrade = chosen;
                _orbInspectionPanel.SetActive(true);
                _orbInspectionPanel.GetComponent<UpgradeConfirmationPanel>().PopulateDataForNewOrb(_stagedUpgrade);
                _orbInspectionPanel.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                break;
            case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED: // if coming from new orb inspection
                _deckManager.AddOrbToDeck(_stagedUpgrade);
                FinishUpgradeStep();
                break;
            case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                if (_state == State.RELIC) // just a precaution
                {
                    // The relic is read from the RelicIcon under the clicked button, so
                    // ACCEPT_RELIC needs a clickedButton.
                    Relic relic = clickedButton.GetComponentInChildren<RelicIcon>().relic;
                    RelicIcon.HideTooltip?.Invoke(false);
                    AcceptRelic(relic);
                }
                break;
            // In the main state, skipping passes over the upgrade but can still lead to a relic
            // reward. In the relic state, it passes over the relic and closes the window.
            case UpgradeOption.UpgradeType.SKIP:
                if (_state != State.RELIC)
                {
                    FinishUpgradeStep();
                }
                else CloseAndMoveOn();
                break;

        }
    }
}
