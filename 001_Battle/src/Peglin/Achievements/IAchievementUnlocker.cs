/*
 * Requires setting up achievement data and unlocking a given Achievement.
 */
namespace Peglin.Achievements
{
    public interface IAchievementUnlocker
    {
        void SetupAchievementData();
        void UnlockAchievement(Achievement a);
    }
}
