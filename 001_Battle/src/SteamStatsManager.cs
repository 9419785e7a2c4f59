// The platform stats and achievement unlocker: counts run events and unlocks achievements for the session.
using System.Collections.Generic;
using Peglin.Achievements;
using UnityEngine;

/// <summary>
/// No platform stats service is reachable here, so the counts and unlocks are kept by the manager
/// itself. They are static so that a second unlocker added to the same object shares them.
/// </summary>
public class SteamStatsManager : MonoBehaviour, IAchievementUnlocker
{
    private static readonly Dictionary<StateChange, int> _stats = new Dictionary<StateChange, int>();
    private static readonly HashSet<AchievementData.AchievementId> _unlocked = new HashSet<AchievementData.AchievementId>();

    /// <summary>
    /// The first live manager; null until an AchievementManager has added one.
    /// </summary>
    public static SteamStatsManager Instance { get; private set; }

    private void Awake()
    {
        // AchievementManager may add a second unlocker; the first one stays the instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetupAchievementData()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Re-applies unlocks recorded earlier in the session to the shared achievement data.
        foreach (KeyValuePair<AchievementData.AchievementId, Achievement> entry in AchievementData.Achievements)
        {
            if (_unlocked.Contains(entry.Key))
            {
                entry.Value.Unlocked = true;
            }
        }
    }

    public void UnlockAchievement(Achievement a)
    {
        if (a == null || a.Unlocked)
        {
            return;
        }

        a.Unlocked = true;
        _unlocked.Add(a.Id);
        Debug.Log("Achievement unlocked: " + a.Name);
    }

    public void StateChanged(StateChange change)
    {
        _stats.TryGetValue(change, out int count);
        _stats[change] = count + 1;
    }

    public int GetStat(StateChange change)
    {
        return _stats.TryGetValue(change, out int count) ? count : 0;
    }
}
