/*
 * Creates on Awake a separate scene object carrying the brick-boss first-turn unlocker, which then
 * tracks the battle by itself.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class BrickBossSpawnFirstTurnDeathAchievement : MonoBehaviour
    {
        private void Awake()
        {
            GameObject go = new GameObject("BrickBossFirstTurnDeathUnlocker");
            go.AddComponent<BrickBossFirstTurnDeathAchievementUnlocker>();
        }
    }
}
