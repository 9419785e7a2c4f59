/*
 * While enabled, listens for battle victory and unlocks the achievement selected in
 * AchievementToUnlock through the manager.
 */
using Battle;
using UnityEngine;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnBattleWin : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;

        public void OnEnable()
        {
            BattleController.OnVictory += UnlockAchievement;
        }

        private void UnlockAchievement()
        {
            {
                // Runs on every victory while subscribed; repeated calls pass the same shared
                // Achievement object to the manager.
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementToUnlock]);
            }
        }

        private void OnDisable()
        {
            BattleController.OnVictory -= UnlockAchievement;
        }
    }
}
