using System;
using Cruciball;
using I2.Loc;
using Relics;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Offers either new orbs or an upgrade path after a battle; which one is chosen on Start.
/// </summary>
public class PopulateSuggestionOrbs : MonoBehaviour
{
	/// <summary>
	/// One-shot flag: when set, the next Start skips the roll and offers new orbs, then clears it
	/// so later instances roll normally.
	/// </summary>
	public static bool ShouldForceNewOrb;

	[SerializeField]
	private OrbPool _orbPool;

	public GameObject[] uiObjects;

	public Button[] potentialDownButtons;

	public CruciballManager cruciballManager;

	public DeckManager deckManager;

	public RelicManager relicManager;

	[SerializeField]
	private TextMeshProUGUI _headerText;

	[SerializeField]
	private GameObject _viewAllButton;

	[SerializeField]
	private bool _debugForceOrbUpgrade;

	private RewiredEventSystem _rewiredEventSystem;

	private void Start()
	{
		_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
		if (ShouldForceNewOrb)
		{
			ShouldForceNewOrb = false;
			CreateNewOrbOptions();
		}
		else
		{
			RollForUpgradeOrNewOrb();
		}
	}

	/// <summary>
	/// Upgrade path: hides the header, shows the view-all button and deactivates this object.
	/// </summary>
	private void CreateUpgradeOptions()
	{
		_headerText.enabled = false;
		_viewAllButton.SetActive(true);
		// Pointer input only records the button as last selected so a controller can resume on it;
		// otherwise it is selected at once.
		if (ControllerInputManager.IsPointerBased)
		{
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = _viewAllButton;
		}
		else
		{
			_rewiredEventSystem.SetSelectedGameObject(_viewAllButton);
		}
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Fills three option slots, or four with the extra-options relic. Needs at least three
	/// uiObjects.
	/// </summary>
	private void CreateNewOrbOptions()
	{
		if (uiObjects.Length < 3)
		{
			Debug.LogError("PopulateSuggestionOrbs::CreateNewOrbOptions(): uiObjects wasn't populated with enough objects");
			return;
		}
		// Calling AttemptUseRelic here also counts as a relic use, so this check has that side
		// effect.
		int num = (relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS) ? 4 : 3);
		Button button = null;
		Button[] array = potentialDownButtons;
		// The first active button in potentialDownButtons becomes the down-navigation target for
		// every shown option; if none is active it stays null.
		foreach (Button button2 in array)
		{
			if (button2.gameObject.activeInHierarchy)
			{
				button = button2;
				break;
			}
		}
		for (int j = 0; j < uiObjects.Length; j++)
		{
			// Slots at or past the option count are hidden.
			bool flag = j < num;
			uiObjects[j].GetComponentInParent<UpgradeOption>().gameObject.SetActive(flag);
			if (flag)
			{
				Button component = uiObjects[j].GetComponentInParent<Button>();
				Navigation navigation = component.navigation;
				navigation.selectOnDown = button;
				component.navigation = navigation;
			}
		}
		_headerText.text = LocalizationManager.GetTranslation("Menu/New Orb");
		_headerText.enabled = true;
		_viewAllButton.SetActive(value: false);
		int index = Random.Range(0, _orbPool.AvailableOrbs.Length);
		_orbPool.AvailableOrbs[index].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
		UpgradeOption componentInParent = uiObjects[0].GetComponentInParent<UpgradeOption>();
		componentInParent.SpecifiedOrb = _orbPool.AvailableOrbs[index];
		componentInParent.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
		// num is always 3 or 4 here, so this branch always runs.
		if (num > 1)
		{
			int num2 = Random.Range(0, _orbPool.AvailableOrbs.Length);
			int num3 = Random.Range(0, _orbPool.AvailableOrbs.Length);
			// Rerolls until distinct from the earlier picks; a pool too small for that stops the
			// loop and duplicates are allowed.
			for (; _orbPool.AvailableOrbs.Length > 1 && index == num2; num2 = Random.Range(0, _orbPool.AvailableOrbs.Length))
			{
			}
			for (; _orbPool.AvailableOrbs.Length > 2 && (num3 == index || num3 == num2); num3 = Random.Range(0, _orbPool.AvailableOrbs.Length))
			{
			}
			UpgradeOption componentInParent2 = uiObjects[1].GetComponentInParent<UpgradeOption>();
			componentInParent2.SpecifiedOrb = _orbPool.AvailableOrbs[num2];
			componentInParent2.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			UpgradeOption componentInParent3 = uiObjects[2].GetComponentInParent<UpgradeOption>();
			componentInParent3.SpecifiedOrb = _orbPool.AvailableOrbs[num3];
			componentInParent3.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			_orbPool.AvailableOrbs[num2].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
			_orbPool.AvailableOrbs[num3].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
			if (num > 3 && uiObjects.Length > 3)
			{
				int num4 = Random.Range(0, _orbPool.AvailableOrbs.Length);
				// Guarded like the loops above, so a pool of fewer than four orbs allows duplicates.
				while (_orbPool.AvailableOrbs.Length > 3 && (index == num4 || num2 == num4 || num3 == num4))
				{
					num4 = Random.Range(0, _orbPool.AvailableOrbs.Length);
				}
				_orbPool.AvailableOrbs[num4].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
				UpgradeOption componentInParent4 = uiObjects[3].GetComponentInParent<UpgradeOption>();
				componentInParent4.SpecifiedOrb = _orbPool.AvailableOrbs[num4];
				componentInParent4.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			}
		}
		if (ControllerInputManager.IsPointerBased)
		{
			// Pointer input records slot 1 as last selected, while controller input selects slot 0
			// directly.
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = uiObjects[1].transform.parent.gameObject;
		}
		else
		{
			_rewiredEventSystem.SetSelectedGameObject(uiObjects[0].transform.parent.gameObject);
		}
	}

	/// <summary>
	/// Weighted roll: 0–6 weighs 50/DeckSize and 6–11 weighs 6. With 10 orbs that gives 5 against
	/// 6, and with 25 orbs 2 against 6, so larger decks favour the upper range.
	/// </summary>
	private void RollForUpgradeOrNewOrb()
	{
		float num = 50f / (float)DeckManager.DeckSize;
		float num2 = 6f;
		IntRange upgradeRange = new IntRange(0, 6, num);
		IntRange newOrbRange = new IntRange(6, 11, num2);
		float num3 = RandomRange.Range(new IntRange[2] { upgradeRange, newOrbRange });
		// Upgrades are offered only when the roll lands at 6 or above and some orb is upgradeable,
		// or when the debug override is set in a debug build.
		if (num3 >= 6f && deckManager.GetUpgradeableOrbs().Count > 0 || (Debug.isDebugBuild && _debugForceOrbUpgrade))
		{
			CreateUpgradeOptions();
		}
		else
		{
			CreateNewOrbOptions();
		}
	}
}
