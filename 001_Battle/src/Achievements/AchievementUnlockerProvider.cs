/*
 * Declares an empty class whose constructor takes no arguments and does nothing.
 */
namespace Achievements
{
    public class AchievementUnlockerProvider
    {
        public AchievementUnlockerProvider()
        {
        }
    }
}
