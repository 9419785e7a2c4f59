/*
 * Unlocks the boss-on-first-turn achievement when this enemy dies from damage taken between its
 * own spawn event and the next completed turn. OnEnable subscribes to the spawn, turn-complete and
 * damage events; the spawn of this enemy arms a flag, a completed turn disarms it, and each damage
 * event checks the flag, which enemy was hit and its health.
 */
using Battle;
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    [RequireComponent(typeof(Enemy))]
    public class UnlockAchievementOnFirstTurnDeath : MonoBehaviour
    {
        AchievementData.AchievementId achToUnlock = AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN;
        private bool canUnlockAchievement;
        Enemy thisEnemy;

        private void OnEnable()
        {
            if (thisEnemy == null)
            {
                thisEnemy = GetComponent<Enemy>();
            }

            Enemy.OnEnemySpawned += EnableAchievement;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDamaged += UnlockAchievement;

            // The subscriptions above are made first, and the component switches itself off when
            // the achievement is already held.
            if (AchievementData.Achievements[achToUnlock].Unlocked)
            {
                this.enabled = false;
                return;
            }
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= EnableAchievement;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDamaged -= UnlockAchievement;
        }

        private void EnableAchievement(Enemy e)
        {
            if (e == thisEnemy)
            {
                canUnlockAchievement = true;
            }
        }

        private void DisableAchievement()
        {
            if (canUnlockAchievement)
            {
                canUnlockAchievement = false;
            }
        }

        private void UnlockAchievement(Enemy e, float damage)
        {
            // Example: this enemy spawns, is hit in that same turn and drops to 0 or below, so all
            // three checks pass.
            if (canUnlockAchievement && e == thisEnemy && e.CurrentHealth <= 0)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[achToUnlock]);
            }
        }
    }
}
