// Achievements: the in-game triggers unlock them through AchievementManager and its Steam stats unlocker; Steam keeps
// the unlocks, and the next start reads them back.
using System;
using System.IO;
using System.Linq;
using Battle.Enemies;
using Host;
using Peglin.Achievements;
using Steamworks;
using UnityEngine;
using Xunit;
using static Peglin.Achievements.AchievementData.AchievementId;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Each test boots with Start, plays through Session and checks the unlocks through the
    /// AchievementData table.
    /// </summary>
    public class AchievementTests : GameTest
    {
        private static bool Unlocked(AchievementData.AchievementId id) => AchievementData.Achievements[id].Unlocked;

        /// <summary>Fires the orb through the bomb (two hits blow it up on every enemy) and lets the turn play out.</summary>
        private void BombTurn()
        {
            Session.Click("Playfield");
            Session.Hit("Bomb1");
            Session.Hit("Bomb1");
            Session.Hit("Destroyer");
            Session.Wait(6f);
        }

        [Fact]
        public void BeatingTheFourBricksOnTheFirstTurnUnlocksTheirAchievementsWhichSteamKeeps()
        {
            Start();
            PauseTests.Battle(Session, GameAssets.Current.BossBattles[1]);
            Assert.Equal(4, Object.FindObjectsOfType<Enemy>().Length);
            BombTurn();
            Assert.True(Unlocked(DEFEAT_ANY_BOSS_FIRST_TURN) && Unlocked(DEFEAT_BRICK_BOSS));
            Assert.False(Unlocked(DEFEAT_SLIME_BOSS));
            // Reading ENEMY_BEATEN back from SteamUserStats shows the unlocker also counted all
            // four bricks beaten in the one turn.
            SteamUserStats.GetStat(StateChange.ENEMY_BEATEN.ToString(), out int beaten);
            Assert.Equal(4, beaten);

            // Pointing DataPath at DataDir before a second Start boots afresh over the same data,
            // so the unlocks seen afterwards must come from what was stored.
            Application.DataPath = DataDir;
            Start();
            Assert.True(Unlocked(DEFEAT_ANY_BOSS_FIRST_TURN) && Unlocked(DEFEAT_BRICK_BOSS));
            Assert.False(Unlocked(DEFEAT_SLIME_BOSS));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheSlimeKingFallingInItsFirstTurnUnlocksItsAchievements()
        {
            Start();
            PauseTests.Battle(Session, GameAssets.Current.BossBattles[0]);
            // The slime king's health is cut to 40 so the one bomb turn can beat it within its
            // first turn.
            Object.FindObjectOfType<Enemy>().CurrentHealth = 40f;
            BombTurn();
            Assert.True(Unlocked(DEFEAT_SLIME_BOSS) && Unlocked(DEFEAT_ANY_BOSS_FIRST_TURN));
            Assert.False(Unlocked(DEFEAT_BRICK_BOSS));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AnAchievementUnlocksOnceAndItsTriggerStandsDownAfterARestart()
        {
            Start();
            Achievement pegs = AchievementData.Achievements[HIT_X_PEGS_IN_ONE_SHOT];
            // Console output is captured while Debug.Verbose is on, and the old writer is put back
            // before asserting so later output is not swallowed.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Debug.Verbose = true;
            AchievementManager.Instance.UnlockAchievement(pegs);
            AchievementManager.Instance.UnlockAchievement(pegs);
            Debug.Verbose = false;
            Console.SetOut(console);
            // Exactly one unlock line: the second UnlockAchievement call for an achievement
            // already unlocked must not log it again.
            Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("Achievement unlocked: " + pegs.Name));

            Application.DataPath = DataDir;
            Start();
            PauseTests.Battle(Session, GameAssets.Current.EasyBattles[0]);
            Assert.True(pegs.Unlocked);
            // With the pegs achievement already unlocked after the restart, the battle must not
            // create its PegCountAchievementChecker.
            Assert.Null(GameObject.Find("PegCountAchievementChecker"));
            Assert.Empty(Debug.Errors);
        }
    }
}
