/*
 * Fills a detail panel for an orb, an orb upgrade or a relic. Each Populate method first destroys
 * the rows it spawned last time, which _elementsToClear tracks. It then sets the title and
 * instantiates prefab rows under this transform. Orbs get a normal-damage row, a critical-damage
 * row and a description box; relics get one localized description. Orbs are cleared of battle
 * parameters and soft-initialized with the three managers before their damage is read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using PeglinUI.PostBattle;
using PeglinUI.OrbDisplay;
using Cruciball;
using Relics;

public class UpgradeDetailsManager : MonoBehaviour
{
    [Header("SO References")]
    [SerializeField] private CruciballManager _cruciballManager;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private RelicManager _relicManager;
    [Header("Existing Elements")]
    [SerializeField] private TMP_Text _orbTitle;
    [Header("Prefabs")]
    [SerializeField] private GameObject _upgradeDetailsPrefab;
    [SerializeField] private GameObject _upgradeDetailsDmgIconPrefab;
    [SerializeField] private GameObject _upgradeDetailsDmgIconNoUpgrade;
    [SerializeField] private GameObject _upgradeDetailsNoUpgradePossible;
    [SerializeField] private GameObject _upgradeDetailsDescriptionPrefab;

    /// <summary>
    /// Rows spawned by the last Populate call, destroyed and emptied at the start of the next one.
    /// </summary>
    private List<Transform> _elementsToClear = new List<Transform>();

    private LocalizationParamsManager _localizationParamsManager;

    private const string attackString = "Menu/attack_label";
    private const string critString = "Menu/critical_label";
    
    /// <summary>
    /// When after is null, only the current values are shown; otherwise each damage row compares
    /// before with after.
    /// </summary>
    public void PopulateUpgradeDetails(Attack before, Attack after)
    {  
        //softInit to guarantee damage at lvl 1 is consistent in case this is the second time looking at the upgrade
        before.ClearBattleParameters();
        before.SoftInit(_deckManager, _relicManager, _cruciballManager);
        foreach (Transform element in _elementsToClear)
        {
            Destroy(element.gameObject);
        }
        _elementsToClear.Clear();
        _orbTitle.text = before.Name;

        //this is just an info window
        if (after == null)
        {
            // Index 0 feeds the normal-damage row and index 1 the critical row, matching isCrit
            // false and true.
            CreateSimpleIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(), before.GetDamageModMultiplier(0));
            CreateSimpleIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(), before.GetDamageModMultiplier(1));
            CreateDescription( before.Description);
        }
        else //an upgrade window
        {
            //ensure after doesnt have battle params to do modifications properly
            after.ClearBattleParameters();
            // after gets the same reset and managers as before, so both sides are computed the
            // same way.
            after.SoftInit(_deckManager, _relicManager, _cruciballManager);
            // The upgrade row appears only when after is strictly higher. For example, 3 to 4
            // shows both numbers, while 4 to 4 or 4 to 3 shows just 4.
            if(before.GetModifiedDamagePerPeg(0) < after.GetModifiedDamagePerPeg(0))
            {
                CreateUpgradeIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(), after.GetModifiedDamagePerPeg(0).ToString(), before.GetDamageModMultiplier(0), after.GetDamageModMultiplier(0));
            }
            else
            {
                CreateSimpleIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(), before.GetDamageModMultiplier(0));
            }
            if(before.GetModifiedDamagePerPeg(1) < after.GetModifiedDamagePerPeg(1))
            {
                CreateUpgradeIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(), after.GetModifiedDamagePerPeg(1).ToString(), before.GetDamageModMultiplier(1), after.GetDamageModMultiplier(1));
            }
            else
            {
                CreateSimpleIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(), before.GetDamageModMultiplier(1));
            }
            // Both descriptions go into a single description box.
            CreateDescription(before.Description, after.Description);
        }
    }

    /// <summary>
    /// Shows one orb without comparison. No multiplier is passed, so both damage rows use the 1.0
    /// default, and the description sits in the after slot with an empty before.
    /// </summary>
    public void PopulateSingleOrbDetails(Attack attack)
    {
        //softInit to guarantee damage at lvl 1 is consistent in case this is the second time looking this orb up
        attack.ClearBattleParameters();
        attack.SoftInit(_deckManager, _relicManager, _cruciballManager);
        foreach (Transform element in _elementsToClear)
        {
            Destroy(element.gameObject);
        }
        _elementsToClear.Clear();
        attack.ClearBattleParameters();
        _orbTitle.text = attack.Name;
        //this is just an info window
        CreateSimpleIconDetails(false, attack.GetModifiedDamagePerPeg(0).ToString());
        CreateSimpleIconDetails(true, attack.GetModifiedDamagePerPeg(1).ToString());
        CreateDescription("", attack.Description);
    }
    
    /// <summary>
    /// Relic text comes from localization keys. The deck-size heal total is set as a parameter
    /// before the name is translated, and again on the new description box.
    /// </summary>
    public void PopulateRelicDetails(Relics.Relic relic)
    {
        foreach (Transform element in _elementsToClear)
        {
            Destroy(element.gameObject);
        }
        _elementsToClear.Clear();
        UpdateLocManager();
        _orbTitle.text = LocalizationManager.GetTranslation(relic.nameKey);
        CreateDescriptionWithLocKey("", relic.descKey);

    }
    
    private void CreateUpgradeDetails(string title, string before, string after)
    {
        UpgradeDetails upgradeDetails = Instantiate(_upgradeDetailsPrefab, transform).GetComponent<UpgradeDetails>();
        if (upgradeDetails != null)
        {
            upgradeDetails.Initialize(title, before, after);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    private void CreateSimpleDetails(string title, string stat, float modToBaseRatio = 1.0f)
    {
        UpgradeDetails upgradeDetails = Instantiate(_upgradeDetailsNoUpgradePossible, transform).GetComponent<UpgradeDetails>();
        if (upgradeDetails != null)
        {
            upgradeDetails.Initialize(title, stat, "", modToBaseRatio);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    private void CreateSimpleIconDetails(bool isCrit, string stat, float modToBaseRatio = 1.0f)
    {
        // A spawned row is initialized and recorded for removal only when the prefab carries the
        // expected component.
        UpgradeDetailsDamageIcon upgradeDetailsDamageIcon = Instantiate(_upgradeDetailsDmgIconNoUpgrade, transform).GetComponent<UpgradeDetailsDamageIcon>();
        if (upgradeDetailsDamageIcon != null)
        {
            // Uses the no-upgrade icon prefab with an empty after text; modToBaseRatio stays 1.0
            // when the caller passes none.
            upgradeDetailsDamageIcon.InitWithIcon(isCrit, stat, "", modToBaseRatio);
            _elementsToClear.Add(upgradeDetailsDamageIcon.transform);
        }
    }

    private void CreateUpgradeIconDetails(bool isCrit, string before, string after, float beforeModToBaseRatio = 1.0f, float afterModToBaseRatio = 1.0f)
    {
        UpgradeDetailsDamageIcon upgradeDetailsDamageIcon = Instantiate(_upgradeDetailsDmgIconPrefab, transform).GetComponent<UpgradeDetailsDamageIcon>();
        if (upgradeDetailsDamageIcon != null)
        {
            // Passes both values and both multipliers to the upgrade icon prefab.
            upgradeDetailsDamageIcon.InitWithIcon(isCrit, before, after, beforeModToBaseRatio, afterModToBaseRatio);
            _elementsToClear.Add(upgradeDetailsDamageIcon.transform);
        }
    }

    private void UpdateLocManager()
    {
        // Looks up LocalizationParamsManager on this GameObject on first use and keeps it, so that
        // component must be present.
        if(_localizationParamsManager == null)
        {
            _localizationParamsManager = GetComponent<LocalizationParamsManager>();
        }
        _localizationParamsManager.SetParameterValue("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
    }

    private void CreateDescription(string beforeDesc, string afterDesc = "")
    {
        UpgradeDetailsDescription descriptionBox = Instantiate(_upgradeDetailsDescriptionPrefab, transform).GetComponent<UpgradeDetailsDescription>();
        if (descriptionBox != null)
        {
            descriptionBox.Initialize("", beforeDesc, afterDesc);
            _elementsToClear.Add(descriptionBox.transform);
        }
    }
    private void CreateDescriptionWithLocKey(string beforeLocKey, string afterLocKey = "")
    {
        UpgradeDetailsDescription descriptionBox = Instantiate(_upgradeDetailsDescriptionPrefab, transform).GetComponent<UpgradeDetailsDescription>();
        if (descriptionBox != null)
        {
            // The parameter is set before InitializeWithLocKey, so it already holds the current
            // total when the key is resolved.
            descriptionBox.UpdateLocalizationParameters("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
            descriptionBox.InitializeWithLocKey("", beforeLocKey, afterLocKey);
            _elementsToClear.Add(descriptionBox.transform);
        }
    }
}
