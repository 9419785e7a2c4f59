// Each test starts the game afresh through the host, with its own data folder.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Base for the game tests; xUnit builds one instance per test, so each gets its own data
    /// folder, and because the tests share static game state the assembly turns off parallel runs.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points the game at the fresh folder and clears errors collected by an earlier test,
        /// since the tests assert that Debug.Errors is empty.
        /// </summary>
        protected GameTest()
        {
            Application.DataPath = DataDir;
            Debug.Errors.Clear();
            Debug.Verbose = false;
        }

        internal Session Session { get; private set; }

        internal static GameAssets A => GameAssets.Current;

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        protected static void NoErrors() => Assert.True(Debug.Errors.Count == 0, string.Join("\n", Debug.Errors));

        /// <summary>
        /// Each call replaces Session, so a second call restarts the game in the same folder.
        /// </summary>
        internal Session Start()
        {
            Session = Session.Start();
            return Session;
        }

        /// <summary>A new run from the main menu, at the relic choice.</summary>
        internal void NewRun(string map = "ForestMap")
        {
            Start();
            A.LoadMap.NewGameScene = map;
            Session.Wait(0.5f);
            Session.Click("PlayButton");
            Session.Wait(3f);
            Session.Click("StartRunButton");
            Session.Wait(2.5f);
        }

        public void Dispose()
        {
            // Runtime is reset before the folder is deleted; a missing folder or a file still in
            // use raises IOException, which is ignored.
            Runtime.Reset();
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
