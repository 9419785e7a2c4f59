// The platform stats and achievement unlocker: reports run events and unlocks to the Steam user's stats.
using Peglin.Achievements;
using Steamworks;
using UnityEngine;

/// <summary>
/// Steam keeps the stats and unlocks; setup reads the user's unlocks into the shared achievement data.
/// </summary>
public class SteamStatsManager : MonoBehaviour, IAchievementUnlocker
{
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
        SteamUserStats.RequestCurrentStats();
        foreach (Achievement a in AchievementData.Achievements.Values)
        {
            SteamUserStats.GetAchievement(a.Id.ToString(), out a.Unlocked);
        }
    }

    public void UnlockAchievement(Achievement a)
    {
        if (a.Unlocked)
        {
            return;
        }

        a.Unlocked = true;
        SteamUserStats.SetAchievement(a.Id.ToString());
        SteamUserStats.StoreStats();
        Debug.Log("Achievement unlocked: " + a.Name);
    }

    public void StateChanged(StateChange change)
    {
        SteamUserStats.GetStat(change.ToString(), out int count);
        SteamUserStats.SetStat(change.ToString(), count + 1);
        SteamUserStats.StoreStats();
    }
}
