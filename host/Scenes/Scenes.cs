// The game's scenes in build order, each with the builder that creates its objects as the scene file would.
using UnityEngine.SceneManagement;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Each call pairs a scene name with its builder. The call order is the build order: Boot
        /// comes first, making it build index 0, which Session.Start loads.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register("Boot", Boot);
            SceneManager.Register("MainMenu", MainMenu);
            SceneManager.Register("PostMainMenu", PostMainMenu);
            SceneManager.Register("ForestMap", ForestMap);
            // Each act end is registered just before the next act's map. The scene after ForestEnd
            // is therefore CastleMap, and after CastleEnd it is MinesMap.
            SceneManager.Register("ForestEnd", ForestEnd);
            SceneManager.Register("CastleMap", CastleMap);
            SceneManager.Register("CastleEnd", CastleEnd);
            SceneManager.Register("MinesMap", MinesMap);
            SceneManager.Register("FinalWinScene", FinalWinScene);
            SceneManager.Register("Battle", Battle);
            SceneManager.Register("TextScenario", TextScenario);
            SceneManager.Register("Treasure", Treasure);
            SceneManager.Register("PegMinigame", PegMinigame);
            SceneManager.Register("LoseScene", LoseScene);
        }
    }
}
