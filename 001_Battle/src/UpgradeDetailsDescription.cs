/*
 * A before/after panel that hides the before text when it is empty, and hides the after text when
 * it is empty or equal to before. It also pushes one localization parameter to every
 * LocalizationParamsManager under it.
 */
using UnityEngine;

public class UpgradeDetailsDescription : UpgradeDetails
{
    private I2.Loc.LocalizationParamsManager[] locParamsManagers;
    
    /// <summary>
    /// Declared with new, so this version runs only when called through this type. A reference
    /// typed as UpgradeDetails gets the base version, without the hiding.
    /// </summary>
    public new void Initialize(string title, string before, string after, float beforeBaseToModRatio = 1f, float afterBaseToModRatio = 1f)
    {
        
        // hide the terms if they don't need to be shown
        if (string.IsNullOrEmpty(before))
        {
            _beforeText.gameObject.SetActive(false);
        }
        if (string.IsNullOrEmpty(after) || string.Equals(before, after))
        {
            _afterText.gameObject.SetActive(false);
        }

        base.Initialize(title, before, after);
    }
    
    public void UpdateLocalizationParameters(string key, string value)
    {
        if (locParamsManagers == null)
        {
            // The managers are gathered on the first call and cached, so managers added later are
            // not updated.
            locParamsManagers = GetComponentsInChildren<I2.Loc.LocalizationParamsManager>();
        }

        foreach (var lpm in locParamsManagers)
        {
            lpm.SetParameterValue(key, value, true);
        }
    }
}
