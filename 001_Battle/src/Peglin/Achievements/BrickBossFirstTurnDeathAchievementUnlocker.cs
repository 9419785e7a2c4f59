/*
 * Unlocks the boss-on-first-turn achievement when every brick boss present at start dies before
 * the first turn completes. Start gathers the tagged bosses and subscribes to three events:
 * spawning an untracked enemy or completing a turn clears the flag for good, and each enemy
 * destruction recounts the tracked bosses' health while the flag still holds.
 */
using System.Collections.Generic;
using Battle;
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    public class BrickBossFirstTurnDeathAchievementUnlocker : MonoBehaviour
    {
        private List<Enemy> _enemiesToTrack = new List<Enemy>();
        /// <summary>
        /// After start this is only ever set to false, so one failure ends the chance for this
        /// object's lifetime.
        /// </summary>
        private bool canUnlockAchievement = true;

        void Start()
        {
            _enemiesToTrack.Clear();
            var enemies = GameObject.FindGameObjectsWithTag("BrickBoss");

            foreach (var enemy in enemies)
            {
                _enemiesToTrack.Add(enemy.GetComponent<Enemy>());
            }

            Enemy.OnEnemySpawned += AddEnemyToTrack;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= AddEnemyToTrack;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        /// <summary>
        /// Enemies spawned later are never added to the list, so any spawn outside the Start list
        /// counts as a failure.
        /// </summary>
        private void AddEnemyToTrack(Enemy e)
        {
            if (!_enemiesToTrack.Contains(e))
            {
                canUnlockAchievement = false;
            }
        }
        private void DisableAchievement()
        {
            if (canUnlockAchievement)
            {
                canUnlockAchievement = false;
            }
        }

        private void CheckAndUnlockAchievement(Enemy enemy)
        {
            if (!canUnlockAchievement)
            {
                return;
            }

            var count = 0;
            foreach (var e in _enemiesToTrack)
            {
                // Example: three tracked bosses with two at zero health give count 2, which does
                // not equal 3, so nothing unlocks until the third reaches zero.
                if (e.CurrentHealth == 0)
                {
                    count++;
                }
            }

            if (count == _enemiesToTrack.Count)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN]);
            }
        }
    }
}
