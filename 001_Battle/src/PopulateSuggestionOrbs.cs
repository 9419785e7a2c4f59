/*
 * Sets up an orb choice screen, either as new-orb options or as a hand-off to orb upgrades. Start
 * checks a static flag that forces new orbs and clears it; otherwise it makes a weighted roll
 * between the two paths. The new-orb path shows three or four option slots and picks random orbs
 * from the pool, kept distinct when the pool is big enough. It soft-initialises each chosen orb's
 * Attack with the three managers, then sets controller navigation and focus. The upgrade path
 * hides the header, shows and focuses the view-all button, and deactivates this object.
 */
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

public class PopulateSuggestionOrbs : MonoBehaviour
{
	/// <summary>
	/// Read and cleared in the next Start, so setting it forces new-orb options only once. Being
	/// static, it is shared across every instance.
	/// </summary>
	public static bool ShouldForceNewOrb;

	[SerializeField]
	private OrbPool _orbPool;

	/// <summary>
	/// Each entry sits inside an option slot, because the UpgradeOption and Button are found
	/// through GetComponentInParent. At least three entries are required.
	/// </summary>
	public GameObject[] uiObjects;

	/// <summary>
	/// The first button that is active in the hierarchy becomes the down-navigation target of every
	/// shown option. If none is active, down navigation is set to null.
	/// </summary>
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
		// Needs an object tagged InputSystem that carries a RewiredEventSystem; both option
		// builders use it to set focus.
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
	/// Builds no slots itself: it only gives focus to the view-all button and then deactivates this
	/// GameObject.
	/// </summary>
	private void CreateUpgradeOptions()
	{
		_headerText.enabled = false;
		_viewAllButton.SetActive(true);
		// With pointer-based input only the hookup's LastSelected is recorded, rather than moving
		// the event system's current selection.
		if (ControllerInputManager.IsPointerBased)
		{
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = _viewAllButton;
		}
		else
		{
			_rewiredEventSystem.SetSelectedGameObject(_viewAllButton);
		}
		gameObject.SetActive(false);
	}

	private void CreateNewOrbOptions()
	{
		// With fewer than three slots it logs an error and leaves the screen unchanged.
		if (uiObjects.Length < 3)
		{
			Debug.LogError("PopulateSuggestionOrbs::CreateNewOrbOptions(): uiObjects wasn't populated with enough objects");
			return;
		}
		// A true result from the relic check raises the count to 4, but the fourth slot is filled
		// only when uiObjects has one.
		int optionCount = (relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS) ? 4 : 3);
		Button downButton = null;
		foreach (Button candidate in potentialDownButtons)
		{
			if (candidate.gameObject.activeInHierarchy)
			{
				downButton = candidate;
				break;
			}
		}
		for (int j = 0; j < uiObjects.Length; j++)
		{
			// Slots past optionCount are hidden; for example, with 3 options and 4 slots, slot
			// index 3 is deactivated.
			bool isShown = j < optionCount;
			uiObjects[j].GetComponentInParent<UpgradeOption>().gameObject.SetActive(isShown);
			if (isShown)
			{
				Button optionButton = uiObjects[j].GetComponentInParent<Button>();
				Navigation navigation = optionButton.navigation;
				navigation.selectOnDown = downButton;
				optionButton.navigation = navigation;
			}
		}
		_headerText.text = LocalizationManager.GetTranslation("Menu/New Orb");
		_headerText.enabled = true;
		_viewAllButton.SetActive(false);
		int firstIndex = Random.Range(0, _orbPool.AvailableOrbs.Length);
		// Integer Random.Range excludes its upper bound, so every pick is a valid pool index. Each
		// chosen orb gets SoftInit with the deck, relic and cruciball managers.
		_orbPool.AvailableOrbs[firstIndex].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
		UpgradeOption firstOption = uiObjects[0].GetComponentInParent<UpgradeOption>();
		firstOption.SpecifiedOrb = _orbPool.AvailableOrbs[firstIndex];
		firstOption.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
		// optionCount is always 3 or 4 here, so this branch always runs.
		if (optionCount > 1)
		{
			// For example, with a pool of two orbs the second pick always differs from the first,
			// but the third may match either one.
			int secondIndex = Random.Range(0, _orbPool.AvailableOrbs.Length);
			int thirdIndex = Random.Range(0, _orbPool.AvailableOrbs.Length);
			// Rerolls until distinct from the earlier picks; a pool too small for that stops the
			// loop and duplicates are allowed.
			for (; _orbPool.AvailableOrbs.Length > 1 && firstIndex == secondIndex; secondIndex = Random.Range(0, _orbPool.AvailableOrbs.Length))
			{
			}
			for (; _orbPool.AvailableOrbs.Length > 2 && (thirdIndex == firstIndex || thirdIndex == secondIndex); thirdIndex = Random.Range(0, _orbPool.AvailableOrbs.Length))
			{
			}
			UpgradeOption secondOption = uiObjects[1].GetComponentInParent<UpgradeOption>();
			secondOption.SpecifiedOrb = _orbPool.AvailableOrbs[secondIndex];
			secondOption.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			UpgradeOption thirdOption = uiObjects[2].GetComponentInParent<UpgradeOption>();
			thirdOption.SpecifiedOrb = _orbPool.AvailableOrbs[thirdIndex];
			thirdOption.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			_orbPool.AvailableOrbs[secondIndex].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
			_orbPool.AvailableOrbs[thirdIndex].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
			// Both checks are needed, because optionCount can be 4 while only three slots exist.
			if (optionCount > 3 && uiObjects.Length > 3)
			{
				int fourthIndex = Random.Range(0, _orbPool.AvailableOrbs.Length);
				// Guarded like the loops above, so a pool of fewer than four orbs allows duplicates.
				while (_orbPool.AvailableOrbs.Length > 3 && (firstIndex == fourthIndex || secondIndex == fourthIndex || thirdIndex == fourthIndex))
				{
					fourthIndex = Random.Range(0, _orbPool.AvailableOrbs.Length);
				}
				_orbPool.AvailableOrbs[fourthIndex].GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager);
				UpgradeOption fourthOption = uiObjects[3].GetComponentInParent<UpgradeOption>();
				fourthOption.SpecifiedOrb = _orbPool.AvailableOrbs[fourthIndex];
				fourthOption.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
			}
		}
		if (ControllerInputManager.IsPointerBased)
		{
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = uiObjects[1].transform.parent.gameObject;
		}
		else
		{
			_rewiredEventSystem.SetSelectedGameObject(uiObjects[0].transform.parent.gameObject);
		}
	}

	private void RollForUpgradeOrNewOrb()
	{
		// The range weighted 50/DeckSize covers 0 to 6 and leads to new-orb options. The range
		// with fixed weight 6 covers 6 to 11 and leads to upgrades. With a deck of 10 the weights
		// are 5 and 6, and a bigger deck shrinks the first weight further.
		float upgradeWeight = 50f / DeckManager.DeckSize;
		float newOrbWeight = 6f;
		IntRange upgradeRange = new IntRange(0, 6, upgradeWeight);
		IntRange newOrbRange = new IntRange(6, 11, newOrbWeight);
		float roll = RandomRange.Range(new IntRange[2] { upgradeRange, newOrbRange });
		// Without any upgradeable orb a high roll still falls back to new orbs. In a debug build
		// the inspector flag forces upgrades whatever the roll.
		if (roll >= 6f && deckManager.GetUpgradeableOrbs().Count > 0 || (Debug.isDebugBuild && _debugForceOrbUpgrade))
		{
			CreateUpgradeOptions();
		}
		else
		{
			CreateNewOrbOptions();
		}
	}
}
