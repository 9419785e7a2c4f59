// Music and sound: the music player follows the scenes; buttons, pegs, enemies and the player request their sounds.
using System.Linq;
using Host;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class SoundTests : GameTest
    {
        /// <summary>
        /// Background music from the shared BGMController's map source, which the tests expect to
        /// play the menu, map and game-over tracks.
        /// </summary>
        private static AudioSource MapMusic => BGMController.instance.mapAudioSource;

        /// <summary>
        /// The battle source is kept separate from the map source, so the map track can pause
        /// during a fight and then resume.
        /// </summary>
        private static AudioSource BattleMusic => BGMController.instance.battleAudioSource;

        /// <summary>
        /// Flattens the one-shot clips recorded by every AudioSource on the component and its
        /// children into a list of clip names.
        /// </summary>
        private static string[] OneShots(Component c) => c.GetComponentsInChildren<AudioSource>().SelectMany(s => s.OneShots).Select(clip => clip.name).ToArray();

        [Fact]
        public void TheMusicSwitchesBetweenMenuMapBattleAndGameOver()
        {
            Start();
            Session.Wait(0.5f);
            Assert.True(MapMusic.clip == A.MenuMusic && MapMusic.isPlaying);
            Session.Click("PlayButton");
            Session.Wait(3f);
            Session.Click("StartRunButton");
            Session.Wait(2.5f);
            Session.Click("Relic0");
            Session.Wait(1.5f);
            Assert.True(MapMusic.clip == A.MapMusic && MapMusic.isPlaying);

            // Polls every half second, at most 40 times, so the walk to the first battle gets up
            // to 20 seconds before the assertion runs.
            for (int i = 0; i < 40 && Scene != "Battle"; i++) Session.Wait(0.5f);
            Assert.True(BattleMusic.clip == A.BattleMusic && BattleMusic.isPlaying && !MapMusic.isPlaying);
            // Session.Show must report the map track as paused under the playing battle track.
            Assert.Contains("  music: map_music (paused)\n  music: battle_music\n", Session.Show().Replace("\r", ""));
            // Winning returns to ForestMap, where the map source takes over again and the battle
            // source stops.
            new GameObject().AddComponent<LoadEndScenes>().LoadWinScene();
            Session.Wait(0.5f);
            Assert.Equal("ForestMap", Scene);
            Assert.True(MapMusic.clip == A.MapMusic && MapMusic.isPlaying && !BattleMusic.isPlaying);

            // The lose screen reuses the map source with the game-over track.
            SceneManager.LoadScene("LoseScene");
            Session.Wait(0.5f);
            Assert.True(MapMusic.clip == A.GameOverMusic && MapMusic.isPlaying);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ABattlesOwnTrackWinsAndTheInterruptedTrackResumes()
        {
            Start();
            Session.Wait(1f);
            // Giving the battle a private _musicOverride makes the battle source play that clip
            // instead of the default battle track.
            Make.Set(A.EasyBattles[0], "_musicOverride", A.GameOverMusic);
            PauseTests.Battle(Session, A.EasyBattles[0]);
            Assert.True(BattleMusic.clip == A.GameOverMusic && BattleMusic.isPlaying && !MapMusic.isPlaying);

            SceneManager.LoadScene("MainMenu");
            Session.Wait(0.5f);
            Assert.True(MapMusic.clip == A.MenuMusic && MapMusic.isPlaying && !BattleMusic.isPlaying);
            // A position past 4 seconds shows the menu track carried on from where the battle
            // interrupted it, not from zero.
            Assert.True(MapMusic.time > 4f);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ButtonsPegsEnemiesAndThePlayerRequestTheirSounds()
        {
            Start();
            Session.Wait(0.5f);
            PointerInput.Hover(Session.Find("HowToPlayButton"));
            Session.Click("OptionsButton");
            UIAudioManager ui = Object.FindObjectOfType<UIAudioManager>();
            Assert.Equal(new[] { "click", "hover", "hover" }, OneShots(ui));
            Assert.Contains("  sounds: hover, hover, click\n", Session.Show().Replace("\r", ""));
            // A second Show no longer lists sounds, so each report prints a sound only once.
            Assert.DoesNotContain("sounds:", Session.Show());

            // Seeding Random makes the battle and the enemy turns repeat on every run.
            Random.InitState(1);
            PauseTests.Battle(Session, A.RandomBattles[1]);
            Session.Click("Playfield");
            Session.Hit("Peg1");
            Session.Hit("Destroyer");
            // Six seconds lets the shot settle and the enemy turn finish before the next shot.
            Session.Wait(6f);
            // The bat bites in its second turn.
            Session.Click("Playfield");
            Session.Hit("Destroyer");
            Session.Wait(6f);
            Assert.Contains("peg", OneShots(Object.FindObjectOfType<PegAudioManager>()));
            Assert.Contains("enemy_damaged", Object.FindObjectsOfType<Battle.Enemies.Enemy>().SelectMany(OneShots));
            Assert.Contains("player_hit", OneShots(Object.FindObjectOfType<Battle.PlayerHealthController>()));
            Assert.Empty(Debug.Errors);
        }
    }
}
