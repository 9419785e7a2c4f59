// The room scenes reached from the map: text scenario, treasure and peg minigame.
namespace Host
{
    internal static partial class Scenes
    {
        private static void TextScenario()
        {
        }

        private static void Treasure()
        {
        }

        private static void PegMinigame()
        {
        }
    }
}
