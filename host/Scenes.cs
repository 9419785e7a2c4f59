// The game's scenes in build order, each with the builder that creates its objects as the scene file would.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    internal static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register("Boot", Boot);
            SceneManager.Register("MainMenu", MainMenu);
        }

        /// <summary>Build index 0: the initialise scene. Its MainMenuInit loads the main menu.</summary>
        private static void Boot()
        {
            Make.Add<MainMenuInit>(Make.Go("MainMenuInit"));
        }

        private static void MainMenu()
        {
        }
    }
}
