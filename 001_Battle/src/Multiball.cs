/*
 * Holds multiballLevel and, on editor validation, writes it into the sibling localization
 * parameter manager.
 */
using UnityEngine;
using I2.Loc;

public class Multiball : MonoBehaviour
{
    private void OnValidate()
    {
        LocalizationParamsManager multiballLocParamManager = GetComponent<LocalizationParamsManager>();
        multiballLocParamManager.SetParameterValue(LocParamKeys.MULTIBALL_LEVEL,
                multiballLevel.ToString(), true);
    }

    public int multiballLevel = 2;
}
