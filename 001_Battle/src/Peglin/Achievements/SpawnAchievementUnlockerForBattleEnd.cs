/*
 * On its first enable, spawns one separate victory listener and copies this component's chosen
 * achievement id to it.
 */
using Battle;
using UnityEngine;

namespace Peglin.Achievements
{
    public class SpawnAchievementUnlockerForBattleEnd : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;

        /// <summary>
        /// Prevents a second listener object when this component is enabled again.
        /// </summary>
        private bool _spawned = false;

        private void OnEnable()
        {
            if (!_spawned)
            {
                var go = new GameObject("BattleEndAchievementUnlocker");
                var achComponent = go.AddComponent<UnlockAchievementOnBattleWin>();
                achComponent.AchievementToUnlock = this.AchievementToUnlock;
                _spawned = true;
            }
        }
    }
}
