// The run's scenes: the new-run scene, the world maps, the act transitions and the end screens.
namespace Host
{
    internal static partial class Scenes
    {
        private static void PostMainMenu()
        {
        }

        private static void ForestMap()
        {
        }

        private static void ForestEnd()
        {
        }

        private static void CastleMap()
        {
        }

        private static void CastleEnd()
        {
        }

        private static void MinesMap()
        {
        }

        private static void FinalWinScene()
        {
        }

        private static void LoseScene()
        {
        }
    }
}
