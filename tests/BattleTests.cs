/*
 * Battle tests boot the game, load the Battle scene with a chosen battle and a deck of one orb
 * kind, then play turns through Session by aiming, firing, hitting named pegs and dropping the
 * ball into Destroyer. Battle seeds the random generator with 1 before building the deck, so the
 * exact health values and positions asserted here repeat from run to run. Turn then polls Ready
 * until the next orb is aiming, and the Pegs, Up and OnBoard helpers look only at pegs in the
 * Battle scene. The tests check health, positions, relics, status effects, tutorials and scene
 * changes, and most end by requiring Debug.Errors to be empty.
 */
using System.Linq;
using Battle.Enemies;
using Battle.StatusEffects;
using Host;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BattleTests : GameTest
    {
        /// <summary>Enters a battle as the map does: the deck, the battle's data and the board frame, then the scene.</summary>
        private BattleController Battle(MapDataBattle data, string orb, int count = 4)
        {
            Random.InitState(1);
            // The deck holds count copies of the one named orb; First throws if no orb has that
            // name.
            A.Deck.InstantiateDeck(Enumerable.Repeat(A.Orbs.First(o => o.name == orb), count).ToList());
            data.pegboardFrame = A.PegboardFrame;
            // The battle data and its frame must be in place before LoadNow, since the scene reads
            // dataToLoad as it loads.
            StaticGameData.dataToLoad = data;
            SceneManager.LoadNow("Battle");
            Session.Wait(3f);
            return Object.FindObjectOfType<BattleController>();
        }

        /// <summary>Fires the orb in hand, lets it hit the named pegs, drops it out of the board and waits out the turn.</summary>
        private void Turn(params string[] pegs)
        {
            Session.Aim(0f, 0f);
            Session.Click("Playfield");
            foreach (string peg in pegs)
            {
                Session.Hit(peg);
            }
            Session.Hit("Destroyer");
            // At most 20 waits of half a second; the loop stops early once Ready holds, and if it
            // never does the test carries on, so a stuck turn fails at the next assertion instead
            // of hanging.
            for (int i = 0; i < 20 && !Ready(); i++)
            {
                Session.Wait(0.5f);
            }
        }

        /// <summary>The next orb is drawn and can be aimed (and discarded): the enemies' turn is over.</summary>
        private static bool Ready()
        {
            BattleController battle = Object.FindObjectOfType<BattleController>();
            // Every part must hold: a controller, its current ball, that ball aiming and the deck
            // display done populating; a missing controller or ball gives false rather than an
            // exception.
            return battle != null && battle.pachinkoBall != null && battle.pachinkoBall.GetComponent<PachinkoBall>().IsAiming() && !DeckInfoManager.populatingDisplayOrb;
        }

        /// <summary>Names of the board's pegs (regular and long) of a type that are still up.</summary>
        private static string[] Pegs(Peg.PegType type, int count) => Object.FindObjectsOfType<Peg>()
            .Where(p => p.gameObject.scene.name == "Battle" && !(p is SlimeOnlyPeg) && !(p is Bomb) && p.pegType == type && !p.IsDisabled())
            .Select(p => p.name).Take(count).ToArray();

        private static bool Up(string peg) => Object.FindObjectsOfType<Peg>().Any(p => p.name == peg && p.gameObject.scene.name == "Battle" && !p.IsDisabled());

        /// <summary>
        /// First throws when no peg of type T in the Battle scene has that name.
        /// </summary>
        private static T OnBoard<T>(string name) where T : Peg => Object.FindObjectsOfType<T>().First(p => p.name == name && p.gameObject.scene.name == "Battle");

        /// <summary>
        /// Sorted by x, so index 0 is the leftmost enemy, the slime in the easy battle.
        /// </summary>
        private static Enemy[] Enemies() => Object.FindObjectsOfType<Enemy>().OrderBy(e => e.transform.position.x).ToArray();

        [Fact]
        public void ATurnAimsFiresScoresThePegsAndLetsTheEnemiesAct()
        {
            Start();
            BattleController battle = Battle(A.EasyBattles[0], "StoneOrb");
            PachinkoBall ball = battle.pachinkoBall.GetComponent<PachinkoBall>();
            Session.Aim(4f, 0f);
            // The mouse at (4, 0) aims the ball to the right, so the aim's x exceeds 0.5.
            Session.Action("MouseMove");
            Vector2 mouseAim = ball.aimVector;
            Assert.True(mouseAim.x > 0.5f);
            LineRenderer aimLine = Object.FindObjectOfType<PredictionManager>().GetComponent<LineRenderer>();
            // The prediction line's eleventh point lies right of the ball, so the drawn path
            // follows the aim.
            Assert.True(aimLine.enabled && aimLine.GetPosition(10).x > ball.transform.position.x);
            // A horizontal input of 1 steers the aim away from where the mouse set it.
            Session.Action("Horizontal", 1f);
            Assert.NotEqual(mouseAim, ball.aimVector);

            Enemy slime = Enemies()[0];
            Session.Action("Confirm");
            Assert.True(ball.IsFiring());
            foreach (string peg in Pegs(Peg.PegType.REGULAR, 3))
            {
                Session.Hit(peg);
            }
            Session.Hit("Destroyer");
            Session.Action("Speedup");
            Assert.True(Time.timeScale > 1f);
            Session.Wait(5f);
            // From the slime's 30 health the three regular pegs took 6, and it stepped to x = -1.
            Assert.Equal(24f, slime.CurrentHealth);
            Assert.Equal(-1f, slime.transform.position.x);
            Assert.Equal(2, Enemies().Length);
            Assert.True(battle.pachinkoBall.GetComponent<PachinkoBall>().IsAiming());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ClickingAnEnemyMakesItTheTargetOfTheAttack()
        {
            Start();
            Battle(A.RandomBattles[0], "SpellOrb");
            Session.Click("ArcherTarget");
            Turn(Pegs(Peg.PegType.REGULAR, 2));
            // The archer was clicked as target, so the leftmost enemy keeps its 30 while the
            // archer loses two pegs at 3 each from 25, leaving 19.
            Assert.Equal(new[] { 30f, 25f - 2 * 3f }, Enemies().Select(e => e.CurrentHealth));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void LongAndSlimePegsScoreAndSplitOrbsAddBalls()
        {
            Start();
            // With the multiball tutorial marked as seen, the MultiOrb battle does not pause for
            // it.
            PlayerPrefs.SetInt("tutorial_multiball", 1);
            Battle(A.EasyBattles[0], "MultiOrb");
            Enemy slime = Enemies()[0];
            Session.Click("Playfield");
            Session.Hit("SlimePeg1");
            Session.Hit("LongPeg1");
            Assert.Equal(2, Object.FindObjectsOfType<PachinkoBall>().Count(b => b.IsFiring()));
            Turn();
            // Slime peg and long peg each scored 2: 30 - 4 = 26.
            Assert.Equal(30f - 2 * 2f, slime.CurrentHealth);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void ThePlayerHealsTakesDamageAndDiesIntoTheLoseScreen()
        {
            Start();
            // In a run the run HUD's relic bar stands in for the battle's, and flashes the relic when it heals.
            A.LoadMap.NewGame = true;
            SceneManager.LoadNow("PostMainMenu");
            Session.Wait(0.5f);
            // Health starts at 6, so one heal and two rounds of enemy damage are enough to reach
            // the lose screen in three turns.
            A.PlayerHealth.Set(6f);
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.HEAL_ON_RELOAD]);
            Battle(A.RandomBattles[1], "HealOrb", 2);
            Turn(Pegs(Peg.PegType.REGULAR, 2));
            Assert.Equal(8f, A.PlayerHealth.Value);
            // The bat bites (3), the reload heals (6) and costs a turn: the bat bites again and the archer shoots (3 + 3).
            Turn();
            Assert.Equal(5f, A.PlayerHealth.Value);
            Turn();
            // At most 0 rather than equal to 0, since the last hits may overshoot.
            Assert.True(A.PlayerHealth.Value <= 0f);
            Assert.Equal("LoseScene", SceneManager.GetActiveScene().name);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AGainedRelicShowsInTheBarAndChangesTheBattle()
        {
            Start();
            BattleController battle = Battle(A.EasyBattles[0], "StoneOrb");
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.ADDITIONAL_DISCARD]);
            RelicIcon icon = Object.FindObjectOfType<RelicIcon>();
            // Clicking the relic icon opens its tooltip, which Session.Show reads back.
            Session.Click(icon.name);
            Session.Wait(0.5f);
            Assert.Contains("Open Palm", Session.Show());
            Session.Click("DiscardButton");
            Session.Wait(1f);
            Session.Click("DiscardButton");
            Session.Wait(1f);
            // With this relic two discards in one turn go through, where
            // OnlyOneOrbCanBeDiscardedPerTurn shows the second is refused without it.
            Assert.Equal(2, battle.NumShotsDiscarded);
            // The magnet pulls only toward the pegs within its reach at each step.
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.PEG_MAGNET]);
            Session.Aim(0f, 0f);
            Session.Click("Playfield");
            Session.Wait(0.1f);
            Rigidbody2D orb = battle.pachinkoBall.GetComponent<Rigidbody2D>();
            // The orb is put at rest at (7, 4); its x velocity after one short step must stay the
            // same for the next 0.1 s, so nothing pulls it sideways there.
            orb.transform.position = new Vector3(7f, 4f, 0f);
            orb.velocity = Vector2.zero;
            Session.Wait(0.02f);
            float vx = orb.velocity.x;
            Session.Wait(0.1f);
            Assert.Equal(vx, orb.velocity.x);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AnOrbWithATutorialPausesTheBattleUntilItIsRead()
        {
            Start();
            BattleController battle = Battle(A.EasyBattles[0], "MultiOrb", 2);
            // Without the tutorial_multiball pref the MultiOrb's tutorial opens with time stopped
            // at 0, and reading it sets the pref and restarts time.
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Some orbs split", Session.Show());
            Session.Click("NextPage");
            Session.Click("FinishTutorial");
            Session.Wait(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(PlayerPrefs.HasKey("tutorial_multiball"));
            Assert.True(battle.pachinkoBall.GetComponent<PachinkoBall>().IsAiming());

            // A controller reaches the finish button: at once on a one-page tutorial, after paging on a longer one.
            Tutorial.TutorialElement onePage = Make.Set(battle.pachinkoBall.GetComponent<Tutorial.TutorialElement>(), "prefSaveKey", "one_page", "_tutorialTextLocKey", new[] { "multiball_1" });
            Assert.True(Object.FindObjectOfType<TutorialManager>().ShouldPopupTutorial(onePage));
            Session.Action("UISubmit");
            Assert.False(Tutorial.TutorialWindow.isOpen);
            // Two text keys make two pages: the first submit pages on, the second finishes.
            Make.Set(onePage, "prefSaveKey", "two_pages", "_tutorialTextLocKey", new[] { "multiball_1", "multiball_2" });
            Assert.True(Object.FindObjectOfType<TutorialManager>().ShouldPopupTutorial(onePage));
            Session.Action("UISubmit");
            Session.Action("UISubmit");
            Assert.False(Tutorial.TutorialWindow.isOpen);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void CruciballLevelsToughenEnemiesAndThinTheSpecialPegs()
        {
            Start();
            A.Cruciball.currentCruciballLevel = 5;
            Battle(A.EasyBattles[0], "StoneOrb");
            // At cruciball level 5 the slime starts at 45 rather than 30, and asking for up to
            // nine crit or refresh pegs finds just one of each.
            Assert.Equal(45f, Enemies()[0].CurrentHealth);
            Assert.Single(Pegs(Peg.PegType.CRIT, 9));
            Assert.Single(Pegs(Peg.PegType.RESET, 9));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void CritsMultiplyThePegDamageAndStackWithTheirRelic()
        {
            Start();
            Battle(A.EasyBattles[0], "StoneOrb");
            Enemy slime = Enemies()[0];
            Turn(Pegs(Peg.PegType.REGULAR, 2).Concat(Pegs(Peg.PegType.CRIT, 1)).ToArray());
            // Two regular pegs and one crit, with the crit doubling the shot: 30 - 2 × 4 = 22.
            Assert.Equal(30f - 2 * 4f, slime.CurrentHealth);
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.CRITS_STACK]);
            Turn(Pegs(Peg.PegType.REGULAR, 2).Concat(Pegs(Peg.PegType.CRIT, 2)).ToArray());
            // With the stacking relic the second crit scales the doubled shot again by
            // CRIT_STACK_DAMAGE_MOD, floored and taken from 22.
            Assert.Equal(22f - Mathf.Floor(2 * 4f * RelicManager.CRIT_STACK_DAMAGE_MOD), slime.CurrentHealth);
            // Under bouncy slime a peg pops only when its bounces reach BouncesToPop (3).
            string slimed = Pegs(Peg.PegType.REGULAR, 1)[0];
            OnBoard<RegularPeg>(slimed).ApplySlimeToPeg(Peg.SlimeType.BouncySlime);
            // Two hits are one short of the three bounces, so the slimed peg stays up.
            Turn(slimed, slimed);
            Assert.True(Up(slimed));
        }

        [Fact]
        public void RefreshesBringThePoppedPegsBack()
        {
            Start();
            Battle(A.EasyBattles[0], "RefreshOrb");
            string[] popped = Pegs(Peg.PegType.REGULAR, 2);
            string refresh = Pegs(Peg.PegType.RESET, 1)[0];
            Turn(popped.Append(refresh).ToArray());
            // The refresh peg brings back the two popped pegs but stays down itself until the
            // discard moves play on.
            Assert.True(Up(popped[0]) && Up(popped[1]) && !Up(refresh));
            Session.Click("DiscardButton");
            Session.Wait(1f);
            Assert.True(Up(refresh));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void BombsHitEveryEnemyForTheirDamagePlusRelics()
        {
            Start();
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.ADDITIONAL_BOMB_DAMAGE]);
            Battle(A.BossBattles[0], "StoneOrb");
            // A slime peg turned into a bomb is gone: the ball meets the bomb there, not the hidden peg.
            OnBoard<SlimeOnlyPeg>("SlimePeg1").ConvertPegToType(Peg.PegType.BOMB);
            Turn("Bomb1", "Bomb1", "SlimePeg1");
            // The boss falls from 120 to 60, and its health text shows the same 60/120.
            Assert.Equal(120f - 60f, Enemies()[0].CurrentHealth);
            Assert.Contains("\"60/120\"", Session.Show());
            // The spent bomb is gone from the board.
            Assert.Null(Session.Find("Bomb1"));
            // With the splash relic the armed bomb sets off a neighbour's new bomb, whose splash leaves the first alone.
            A.Relics.AddRelic(Make.Asset<Relic>("Splash", "effect", RelicEffect.BOMB_SPLASH));
            OnBoard<RegularPeg>("Peg22").ConvertPegToType(Peg.PegType.BOMB);
            Session.Click("Playfield");
            Session.Wait(0.1f);
            Session.Hit("Peg22");
            Session.Hit("SlimePeg1");
            // Exactly two bombs detonated, each at HitCount 2; the new bomb's splash adding a hit
            // to the first would show as 3.
            Assert.Equal(new[] { 2, 2 }, Object.FindObjectsOfType<Bomb>().Where(b => b.detonated).Select(b => b.HitCount));
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void OnlyOneOrbCanBeDiscardedPerTurn()
        {
            Start();
            BattleController battle = Battle(A.EasyBattles[0], "SpellOrb");
            GameObject first = battle.pachinkoBall;
            Session.Click("DiscardButton");
            Session.Wait(1f);
            GameObject second = battle.pachinkoBall;
            Session.Click("DiscardButton");
            Session.Wait(1f);
            Assert.NotEqual(first, second);
            Assert.Equal(second, battle.pachinkoBall);
            // The second click is refused: the orb drawn after the first discard stays in play and
            // the count stays at 1.
            Assert.Equal(1, battle.NumShotsDiscarded);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void BramblesHoldAnEnemyForTheirTurnsThenWearOff()
        {
            Start();
            Battle(A.EasyBattles[0], "BrambleOrb");
            Enemy slime = Enemies()[0];
            Turn(Pegs(Peg.PegType.REGULAR, 1));
            // One bramble hit leaves the slime Thorned at intensity 1.
            Assert.Equal(1, slime.GetEffect(StatusEffectType.Thorned).Intensity);
            Turn();
            // Held for that turn, the slime stays at x = 1 and the effect wears off; on the next
            // turn it moves on to -1.
            Assert.Equal(1f, slime.transform.position.x);
            Assert.False(slime.HasEffect(StatusEffectType.Thorned));
            Turn();
            Assert.Equal(-1f, slime.transform.position.x);
        }

        [Fact]
        public void EnemiesMoveByTheirSpeedAndAttackFromTheirRange()
        {
            Start();
            Battle(A.RandomBattles[1], "SpellOrb", 5);
            Enemy bat = Enemies().First(e => e.IsFlying), archer = Enemies().First(e => !e.IsFlying);
            Turn();
            // After one turn the bat is at -5 and the archer at 1.
            Assert.Equal((-5f, 1f), (bat.transform.position.x, archer.transform.position.x));
            Turn();
            Assert.Equal(-1f, archer.transform.position.x);
            // Once the archer stops at -1 it is in range: the player falls from 100 to 97, then by
            // 6 more to 91.
            Assert.Equal(97f, A.PlayerHealth.Value);
            Turn();
            Assert.Equal(-1f, archer.transform.position.x);
            Assert.Equal(91f, A.PlayerHealth.Value);
            Turn();
            // By the fourth turn the player carries Blind at strength 3.
            Assert.Equal(3, Object.FindObjectOfType<PlayerStatusEffectController>().EffectStrength(StatusEffectType.Blind));
        }

        [Fact]
        public void AReflectingEnemyReturnsItsShareOfTheShot()
        {
            Start();
            Battle(A.RandomBattles[1], "StoneOrb");
            // A tenth of a shot of 4 floors to nothing: the archer returns no damage.
            Enemies().First(e => !e.IsFlying).ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, 10));
            Session.Click("ArcherTarget");
            Turn(Pegs(Peg.PegType.REGULAR, 2));
            // The archer falls from 25 to 21 and the player keeps all 100.
            Assert.Equal(21f, Enemies().First(e => !e.IsFlying).CurrentHealth);
            Assert.Equal(100f, A.PlayerHealth.Value);
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void AFreeMovingEnemyTakesTheNearestEmptySlotInItsReach()
        {
            Start();
            Battle(A.EasyBattles[0], "SpellOrb");
            Enemy slime = Enemies()[0];
            slime.FreeMovement = true;
            Turn();
            // Free to move, the slime ends at -3 rather than the -1 it reaches with normal
            // movement in the first test.
            Assert.Equal(-3f, slime.transform.position.x);
        }

        [Fact]
        public void TheLastWaveBeatenWinsTheBattle()
        {
            Start();
            Battle(A.EasyBattles[0], "SpellOrb");
            Make.Set(Enemies()[0], "_enemySfx", null);
            Turn(Pegs(Peg.PegType.REGULAR, 10));
            // One enemy left and no PostBattle object: beating the first wave does not win the
            // battle.
            Assert.Single(Enemies());
            Assert.Null(GameObject.Find("PostBattle"));
            Turn(Pegs(Peg.PegType.REGULAR, 10));
            Assert.Empty(Enemies());
            // Clearing the last wave shows the post-battle screen with its skip button.
            Assert.Contains("SkipButton", Session.Show());
            Assert.Empty(Debug.Errors);
        }
    }
}
