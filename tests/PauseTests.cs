// The pause menu: pause and resume, the options over it, back to the main menu or abandoning the run, and the pause
// when the game loses focus.
using System.Linq;
using Host;
using PeglinUI;
using ToolBox.Serialization;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;
using Xunit;

namespace Tests
{
    public class PauseTests : GameTest
    {
        /// <summary>A battle entered as the map enters it, with a deck of the given orb.</summary>
        internal static PachinkoBall Battle(Session session, MapDataBattle data, string orb = "StoneOrb")
        {
            // Three copies of the named orb; First throws if the game has no orb by that name.
            A.Deck.InstantiateDeck(Enumerable.Repeat(A.Orbs.First(o => o.name == orb), 3).ToList());
            data.pegboardFrame = A.PegboardFrame;
            // Set before the load so the battle scene finds its data, with the pegboard frame
            // filled in as the map does.
            StaticGameData.dataToLoad = data;
            SceneManager.LoadNow("Battle");
            // Three seconds let the battle scene set up before the ball is looked up.
            session.Wait(3f);
            return Object.FindObjectOfType<BattleController>().pachinkoBall.GetComponent<PachinkoBall>();
        }

        private static bool Shown(string name) => Session.Find(name) != null;

        [Fact]
        public void PauseStopsTheBattleOpensTheOptionsAndAbandonsTheRun()
        {
            Start();
            Assert.NotNull(SaveManager.Instance);
            // A saved run is written so that abandoning it later can be seen to delete it.
            new MapControllerSaveData("ForestMap", MapControllerSaveData.STARTING_NODE, 0, 0, 0, 0, 0).Save();
            DataSerializer.SaveFile();
            PachinkoBall ball = Battle(Session, A.EasyBattles[0]);

            Session.Action("Pause");
            float time = Time.time;
            Session.Wait(1f);
            Session.Click("Playfield");
            Assert.Equal(0f, Time.timeScale);
            // While paused the time scale is 0, so a second of waiting leaves Time.time unchanged
            // and the playfield click does not fire.
            Assert.Equal(time, Time.time);
            Assert.True(ball.IsAiming());
            Session.Find("BGMSlider").GetComponent<Slider>().value = 0.5f;
            // The music slider saves to PlayerPrefs as soon as it moves.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("BGMVol"));
            Session.Click("OptionsButton");
            Assert.True(Shown("OptionsPanel") && !Shown("PausePanel"));
            Session.Click("CancelButton");
            Assert.True(Shown("PausePanel"));

            Session.Click("ResumeButton");
            Session.Click("Playfield");
            Assert.Equal(1f, Time.timeScale);
            // After resuming, the same playfield click fires the ball.
            Assert.True(ball.IsFiring());

            Session.Click("PauseButton");
            Session.Click("GameTab");
            Session.Click("AbandonRunButton");
            Session.Wait(0.5f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(PauseMenu.Paused);
            // Abandoning returns to the menu unpaused and deletes the saved run.
            Assert.False(DataSerializer.HasKey("MapController"));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ABlockOnlyStopsPausingAndTheFocusAndAimTogglesAreKeptApartAcrossRestarts()
        {
            Start();
            Battle(Session, A.EasyBattles[0]);
            Session.Action("Pause");
            PauseMenu.PauseBlock = true;
            // With the block on, the open pause menu still closes but cannot open again.
            Session.Action("Pause");
            Assert.False(PauseMenu.Paused);
            Session.Action("Pause");
            Assert.False(PauseMenu.Paused);
            PauseMenu.PauseBlock = false;

            Session.Focus(false);
            // Losing focus pauses while the focus toggle is at its default.
            Assert.True(PauseMenu.Paused && Shown("PausePanel"));
            Session.Drag("BGMSlider", 0.5f);
            Session.Click("ClickToFireToggle");
            // These settings are changed from the pause menu; after focus pause is turned off, a
            // second focus loss leaves the game running.
            Session.Click("FocusPauseToggle");
            Session.Click("ResumeButton");
            Session.Focus(true);
            Session.Focus(false);
            Assert.False(PauseMenu.Paused);

            // Restarting in the same folder checks which of these settings were saved.
            Application.DataPath = DataDir;
            Start();
            Battle(Session, A.EasyBattles[0]);
            Session.Focus(false);
            // The saved focus setting keeps focus loss from pausing in the new session.
            Assert.False(PauseMenu.Paused);
            Assert.True(SettingsManager.Instance.ClickToAim && ControllerInputManager.RequireConfirmationToFireSetting);
            Assert.Equal(0.5f, SettingsManager.Instance.BgmVol);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void LeavingThroughThePauseMenuWhileATutorialIsOpenLeavesNothingBlocking()
        {
            Start();
            Battle(Session, A.EasyBattles[0], "MultiOrb");
            // A MultiOrb deck opens a blocking tutorial window at the start of the battle.
            Assert.True(GameBlockingWindow.windowOpen);
            Session.Action("Pause");
            Session.Click("GameTab");
            Session.Click("MainMenuButton");
            Session.Wait(0.5f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(GameBlockingWindow.windowOpen);
            // Leaving through the menu must close the blocking window and restore normal time.
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Debug.Errors);
        }
    }
}
