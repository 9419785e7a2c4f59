/*
 * Holds one achievement's id, display text and an in-memory Unlocked flag; unlockers set that flag
 * on the one shared instance kept in AchievementData.
 */
namespace Peglin.Achievements
{
    /// <summary>
    /// Achievement spec. Used to display achievements in-game.
    /// </summary>
    public class Achievement
    {
        public AchievementData.AchievementId Id;
        public string Name;
        public string Description;
        public bool Unlocked;

        public Achievement(AchievementData.AchievementId id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
            // Every instance starts locked.
            Unlocked = false;
        }
    }
}
