/*
 * Starts the game in the Boot scene, expects the MainMenu scene within 0.1 seconds, and expects no
 * logged errors.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void BootSceneLoadsTheMainMenu()
        {
            Start();
            Assert.Equal("Boot", SceneManager.GetActiveScene().name);
            Session.Wait(0.1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.Errors);
        }
    }
}
