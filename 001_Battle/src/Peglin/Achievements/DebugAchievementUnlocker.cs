/*
 * Stands in for a platform unlocker by logging: setup checks every dictionary entry's key against
 * its Achievement Id and reports each mismatch as an error, and unlocking sets the shared flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.Achievements
{
    public class DebugAchievementUnlocker : MonoBehaviour, IAchievementUnlocker
    {
        public void SetupAchievementData()
        {
            Debug.Log("Setting up achievement data... Debug achievements set to default.");
            Debug.Log("Testing static achievement data...");

            foreach (KeyValuePair<AchievementData.AchievementId,Achievement> ach in AchievementData.Achievements)
            {
                if (ach.Key != ach.Value.Id)
                {
                    Debug.LogError($"Achievement key {ach.Key} does not match value {ach.Value.Id} in achievement data!");
                }
            }
        }

        public void UnlockAchievement(Achievement a)
        {
            // Only the first call for an achievement sets the flag and logs; repeated calls do
            // nothing.
            if (!a.Unlocked)
            {
                a.Unlocked = true;
                Debug.Log("Achievement unlocked: " + a.Name);
            }
        }
    }
}
