/*
 * Unlocks a chosen achievement when the enemy on this object is destroyed, optionally only in one
 * map act.
 */
using Battle.Enemies;
using UnityEngine;
using Worldmap;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnThisEnemyDying : MonoBehaviour
    {
        public AchievementData.AchievementId AchToUnlock;
        /// <summary>
        /// Zero or a negative value skips the act check; for example, 2 limits unlocking to act 2.
        /// </summary>
        public int ActRequirement = -1;
        private void OnEnable()
        {
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        private void CheckAndUnlockAchievement(Enemy enemy)
        {
            if (ActRequirement > 0 && MapController.instance.Act != ActRequirement)
            {
                return;
            }

            // Once the achievement is unlocked, this component switches itself off.
            if (AchievementData.Achievements[AchToUnlock].Unlocked)
            {
                this.enabled = false;
                return;
            }

            // Destruction events fire for every enemy, so only the enemy on this same object
            // passes.
            if (enemy == GetComponent<Enemy>())
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchToUnlock]);
            }
        }
    }
}
