/*
 * Runs the end of a battle. It first shows the upgrade canvas, and once the upgrade is over it
 * either plays the win celebration when the current map node has no children, or walks the player
 * to the center and sets up the three slot managers as navigation targets for the child nodes. A
 * ball landing in a slot then picks the next node and triggers victory, or counts as a
 * misnavigation that costs health unless a relic prevents it. Destroyed pegs are also passed on
 * for the pegboard-cleared check.
 */
using System;
using Battle;
using DG.Tweening;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Worldmap;

public class PostBattleController : MonoBehaviour
{
    public float endBattleMoveTime = 1.2f;
    [SerializeField]
    private float _slotVisualTweenDelay = 0.2f;
    [SerializeField]
    private float _slotVisualTweenDuration = 0.8f;

    [SerializeField]
    private BattleUpgradeCanvas _upgradeOptionsCanvas;
    [SerializeField]
    private Cruciball.CruciballManager _cruciballManager;
    [SerializeField]
    private DeckManager _deckManager;
    [SerializeField]
    private RelicManager _relicManager;
    [SerializeField]
    private SlotManager _leftSlotManager;
    [SerializeField]
    private SlotManager _centerSlotManager;
    [SerializeField]
    private SlotManager _rightSlotManager;
    [SerializeField]
    private GameObject _winTimeline;
    private GameObject _player;
    [SerializeField]
    private PlayerHealthController _playerHealthController;
    public float missedNavDamage = 2;

    public BattleUpgradeCanvas upgradeOptionsCanvas => _upgradeOptionsCanvas;
    public GameObject winTimeline => _winTimeline;
    private BattleController _battleController;

    static readonly int Celebration = Animator.StringToHash("celebrate");
    static readonly int Moving = Animator.StringToHash("moving");

    /// <summary>
    /// The player and battle controller are found by tag here, so both tagged objects must exist
    /// when this object is enabled.
    /// </summary>
    private void OnEnable()
    {
        BattleUpgradeCanvas.OnBattleUpgradeOver += OnUpgradeFinished;
        SlotTrigger.onSlotTriggerActivated += HandleSlotTriggerActivated;
        Peg.OnPegDestroyed += CheckPegboardClearedAchievement;
        _player = GameObject.FindGameObjectWithTag("Player");
        _battleController = GameObject.FindGameObjectWithTag("GameController").GetComponent<BattleController>();
        _upgradeOptionsCanvas.Initialize(_deckManager, _playerHealthController);
        _upgradeOptionsCanvas.gameObject.SetActive(true);
    }

    private void OnUpgradeFinished()
    {
        StartNavigation();
	}

	private void CheckPegboardClearedAchievement(Peg.PegType pegType, Peg peg)
	{
        _battleController.CheckPegboardClearedAchievement();
	}

	/// <summary>
	/// A null current node, or a node with no children, ends the run here with the celebration.
	/// Otherwise the board is cleared for navigation, and MoveFinished arms the ball after the
	/// player reaches x = 0.
	/// </summary>
	private void StartNavigation()
    {
        StaticGameData.dataToLoad = null;

        if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 0)
        {
            _player.GetComponent<Animator>().SetBool(Celebration, true);
            _winTimeline.SetActive(true);
            
        }
        else
        {
            _player.GetComponent<Animator>().SetBool(Moving, true);
            _player.transform.DOMoveX(0, endBattleMoveTime).onComplete += MoveFinished;
            _battleController.RemoveClearedPegs();
            _battleController.damageAmounts.Clear();
            _battleController.PreparePegsForNavigation();

            MapNode node;
            
            // With one child, the left and right slots only take that child's color, and the
            // center slot gets its icon.
            if(StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                node = StaticGameData.currentNode.ChildNodes[0];
                _leftSlotManager.gameObject.SetActive(true);
                _leftSlotManager.ConfigureHalfNavigation(MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
                _rightSlotManager.gameObject.SetActive(true);
                _rightSlotManager.ConfigureHalfNavigation(MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
                _centerSlotManager.gameObject.SetActive(true);
                _centerSlotManager.ConfigureForNavigation(node.activeIcon, MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
            }
            else
            {
                // With two or more children, left shows ChildNodes[0] and right shows RightChild.
                // The center shows ChildNodes[1] only when there are more than two children;
                // otherwise it becomes a dud slot.
                node = StaticGameData.currentNode.ChildNodes[0];
                _leftSlotManager.gameObject.SetActive(true);
                _leftSlotManager.ConfigureForNavigation(node.activeIcon, MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);

                node = StaticGameData.currentNode.RightChild;
                _rightSlotManager.gameObject.SetActive(true);
                _rightSlotManager.ConfigureForNavigation(node.activeIcon, MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);

                _centerSlotManager.gameObject.SetActive(true);
                if(StaticGameData.currentNode.ChildNodes.Length > 2)
                {
                    node = StaticGameData.currentNode.ChildNodes[1];
                     _centerSlotManager.ConfigureForNavigation(node.activeIcon, MapNode.GetColorForNodeType(node.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
                }
                else
                {
                    _centerSlotManager.ConfigureDudNavigation();
                }
            }
        }
    }

    private void MoveFinished()
    {
        // Uses the same "moving" parameter that the Moving hash names.
        _player.GetComponent<Animator>().SetBool("moving", false);
        _player.GetComponent<Emoter>().ShowEmote(Emoter.Emote.QUESTION);
        _battleController.ArmNavigationBall();
    }

    /// <summary>
    /// Maps the slot index to a child. Example with three children: index 0 or 1 selects child 0,
    /// index 2 selects child 1, and index 3 or higher selects child 2. With two children, index 2
    /// misnavigates; with one child, only indices 1 to 3 succeed.
    /// </summary>
    private void HandleSlotTriggerActivated(int index)
    {
        var childrenCount = StaticGameData.currentNode.ChildNodes.Length;
        if (childrenCount == 1)//this is risky because it assumes that leftSlot = 0 and rightSlot = 2 in single slot navigation
        {
            if (index > 0 && index < 4)//center slot pad is off as well for small slot navigation, hence the 4
            {
                StaticGameData.chosenNextNodeIndex = 0;
                TriggerVictory();
            }
            else
            {
                MisNavigation();
            }
        }
        else if(childrenCount > 1)//this is risky because it assumes that leftslot = 0 and rightslot = 2 in normal navigation
        {
            if(index < 2)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                TriggerVictory();
            }
            else if(index > 2)
            {
                StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1;
                TriggerVictory();
            }
            else
            {
                if(StaticGameData.currentNode.ChildNodes.Length > 2)
                {
                    StaticGameData.chosenNextNodeIndex = 1;
                    TriggerVictory();
                }
                else
                {
                    MisNavigation();
                }
            }
        }
    }

    /// <summary>
    /// Damage is skipped only when the SUPER_BOOTS relic is used; the navigation is reset either
    /// way.
    /// </summary>
    private void MisNavigation()
    {
        if(!_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
        {
            _playerHealthController.Damage(_cruciballManager.GetModifiedMisnavigationDamage(missedNavDamage));
        }

        _battleController.ResetNavigationAfterFailure();
    }

    /// <summary>
    /// The heal equals the number of recorded damage entries, not their sum, and happens only when
    /// there is at least one entry and SUPER_BOOTS fires.
    /// </summary>
    private void TriggerVictory()
    {
        _battleController.NavigationSuccessful();
        
        if(_battleController.damageAmounts.Count > 0)
        {
            if(_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
            {
                _playerHealthController.Heal(_battleController.damageAmounts.Count);
            }
        }

        _player.GetComponent<Emoter>().HideEmote();
        _player.GetComponent<Animator>().SetBool(Celebration, false);
        _winTimeline.SetActive(true);
    }

    private void OnDisable()
    {
        BattleUpgradeCanvas.OnBattleUpgradeOver -= OnUpgradeFinished;
        SlotTrigger.onSlotTriggerActivated -= HandleSlotTriggerActivated;
        Peg.OnPegDestroyed -= CheckPegboardClearedAchievement;
    }
}
