// The boot scene and the main menu.
namespace Host
{
    internal static partial class Scenes
    {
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
