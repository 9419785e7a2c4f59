/*
 * Shows a win message naming the next cruciball level after a cruciball victory below the maximum
 * level, and hides the restart button; in every other case it deactivates its own object.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class CruciballWinText : MonoBehaviour
    {
        public Cruciball.CruciballManager cruciballManager;
        public Button restartButton;
        private LocalizationParamsManager _locParams;

        void OnEnable()
        {
            _locParams = GetComponent<LocalizationParamsManager>();

            if (cruciballManager.CruciballVictoryThisRun && !cruciballManager.AtMaxCruciballLevel())
            {
                // The shown level is one above the current one, e.g. a victory at level 3 displays
                // 4.
                _locParams.SetParameterValue("CRUCIBALL_LEVEL", (cruciballManager.currentCruciballLevel + 1).ToString(), true);
                restartButton.gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
