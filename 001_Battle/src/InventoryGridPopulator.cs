/*
 * Rebuilds the orb grid each time it is enabled. It destroys the existing children, then creates
 * an inspect-orb UpgradeOption for every orb in the static complete deck that has an Attack. When
 * onlyShowUpgrades is set, it keeps only orbs that have a next level. Each button gets a hover
 * note offset from a bouncing sequence. The first button then becomes the controller's last
 * selection, and it is also selected directly when input is not pointer-based.
 */
using System.Linq;
using MoreMountains.Tools;
using Rewired.Integration.UnityUI;
using UI;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryGridPopulator : MonoBehaviour
{
    public Cruciball.CruciballManager cruciballManager;
    public DeckManager deckManager;
    public Relics.RelicManager relicManager;

    private GameObject _firstButton;

    public GameObject firstObject => _firstButton;
    public GameObject upgradeOptionPrefab;

    public bool onlyShowUpgrades = false;

    private RewiredEventSystem _rewiredEventSystem;
    private ControllerMenuHookup _controllerMenuHookup;

    private void OnEnable()
    {
        transform.MMDestroyAllChildren();
        _firstButton = null;
        Canvas.ForceUpdateCanvases();
        // Offsets bounce between -8 and 10 in steps of 2: -8, -6 … 10, 8 … -8, -6 …, with each end
        // value used once per turn.
        var yDirMin = -8;
        var yDir = yDirMin; //y offset between buttons, raises or lowers
        var yDirMax = 10;
        bool ascending = true; //boolean to toggle between ascending/descending values
        // With no complete deck it returns before the input system lookup, leaving the grid empty
        // and nothing selected.
        if (DeckManager.completeDeck == null) return;
        // Keeps orbs with an Attack component, and when onlyShowUpgrades is true only those whose
        // NextLevelPrefab is set.
        foreach (var ballOption in from GameObject ballOption in DeckManager.completeDeck let attack = ballOption.GetComponent<Attack>() where attack != null where attack.NextLevelPrefab != null || !onlyShowUpgrades select ballOption)
        {
            var attack = ballOption.GetComponent<Attack>();
            attack.SoftInit(deckManager, relicManager, cruciballManager); //initialize the poolerdict from deckmanager
            GameObject option = Instantiate(upgradeOptionPrefab);
            option.transform.SetParent(transform);
            option.transform.localScale = Vector3.one; //prefabs are being scaled weird
            UpgradeOption upgradeOptionComp = option.GetComponent<UpgradeOption>();

            upgradeOptionComp.SpecifiedOrb = ballOption;
            upgradeOptionComp.upgradeType = UpgradeOption.UpgradeType.INSPECT_ORB;
            
            option.GetComponent<ButtonHandleHover>().noteOffset = yDir;
            if (ascending && yDir + 2 > yDirMax)
            {
                ascending = false;
                yDir -= 2;
            }
            else if (!ascending && yDir - 2 < yDirMin)
            {
                ascending = true;
                yDir += 2;
            }
            else
            {
                yDir += ascending ? 2 : -2;
            }
            // The first option created becomes the default selection.
            if(_firstButton == null) _firstButton = option;
        }
        // Requires an object tagged InputSystem carrying a RewiredEventSystem.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        _controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
        SetActiveButton();
    }

    private void SetActiveButton()
    {
        if (_firstButton != null)
        {
            _controllerMenuHookup.LastSelected = _firstButton;
            _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = _firstButton;
            
            // With pointer-based input, the selection is only recorded and not applied.
            if (!ControllerInputManager.IsPointerBased)
            {
                _rewiredEventSystem.SetSelectedGameObject(_firstButton);
            }
        }
    }
}
