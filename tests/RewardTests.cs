/*
 * Drives the game through a test session to check what follows a won battle: the reward window's
 * orb, upgrade, relic and heal offers, the navigation shot that picks the next map node, and the
 * deck view and relic bar of the run HUD. The helpers either start a real run from the menu and
 * wait for its first battle, or load the Battle scene directly with a chosen deck and map battle.
 * Win seeds Unity's random generator just before forcing victory, so a given seed and deck repeat
 * the same reward roll. Tests read results through scene object lookups, the session's text dump
 * and the deck list, and each ends by checking NoErrors.
 */
using System.Linq;
using Host;
using Relics;
using PeglinUI.OrbDisplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>After a battle: the rewards and the navigation shot; the deck view and the run HUD.</summary>
    public class RewardTests : GameTest
    {
        /// <summary>
        /// Strips the "(Clone)" suffix of instantiated orbs and sorts the names, so assertions
        /// compare prefab names regardless of deck order.
        /// </summary>
        private static string[] Deck => DeckManager.completeDeck.Select(o => o.name.Replace("(Clone)", "")).OrderBy(n => n).ToArray();

        /// <summary>A new run from the menu with the first relic, waited on until the map has walked into the first battle.</summary>
        private void NewRunToBattle()
        {
            NewRun();
            Session.Click("Relic0");
            // Polls every half second, at most 40 times (about 20 seconds), until the map has
            // loaded the Battle scene; the further 3 seconds give the battle time to start before
            // any shot.
            for (int i = 0; i < 40 && Scene != "Battle"; i++) Session.Wait(0.5f);
            Session.Wait(3f);
        }

        /// <summary>A battle with the given deck, entered as the map does.</summary>
        private void Battle(params string[] deck) => Battle(a => a.EasyBattles[0], deck);

        /// <summary>
        /// The selector lets a test pick any battle list from the assets; every deck name must
        /// match an orb prefab in A.Orbs or First throws.
        /// </summary>
        private void Battle(System.Func<GameAssets, MapDataBattle> battle, params string[] deck)
        {
            Start();
            MapDataBattle data = battle(A);
            // Each name is looked up separately, so a repeated name gives repeated orbs, as with
            // the StoneOrb pair below.
            A.Deck.InstantiateDeck(deck.Select(n => A.Orbs.First(o => o.name == n)).ToList());
            data.pegboardFrame = A.PegboardFrame;
            StaticGameData.dataToLoad = data;
            SceneManager.LoadNow("Battle");
            Session.Wait(3f);
        }

        /// <summary>The battle won at once, as its last enemy's death wins it: the reward window opens.</summary>
        private void Win(int seed)
        {
            // Seeding right before victory fixes the reward roll: seed 2 with the same deck gives
            // the same offers in both upgrade tests.
            Random.InitState(seed);
            Object.FindObjectOfType<BattleController>().TriggerVictory();
            Session.Wait(0.5f);
        }

        private void Reward(int seed, params string[] deck)
        {
            Battle(deck);
            Win(seed);
        }

        /// <summary>
        /// Empty when the roll offered an upgrade list instead of new orbs.
        /// </summary>
        private static UpgradeOption[] NewOrbs => Object.FindObjectsOfType<UpgradeOption>().Where(o => o.name.StartsWith("NewOrb")).ToArray();

        [Fact]
        public void AWonBattleOffersANewOrbThenTheNavigationShotLeadsToTheChosenRoom()
        {
            NewRunToBattle();
            // At most eight turns: each aims straight, fires, hits every enabled peg by name and
            // then the destroyer to end the shot, and waits for the enemies' turn; the loop stops
            // as soon as the reward window exists.
            for (int turn = 0; turn < 8 && Session.Find("UpgradeWindow") == null; turn++)
            {
                Session.Aim(0f, 0f);
                Session.Click("Playfield");
                foreach (Peg peg in Object.FindObjectsOfType<Peg>().Where(p => p.name.StartsWith("Peg") && !p.IsDisabled()).ToArray()) Session.Hit(peg.name);
                Session.Hit("Destroyer");
                Session.Wait(6f);
            }
            Assert.Contains("\"New Orb\"", Session.Show());
            // The navigation orb waits in hand, unfired: nothing it touches counts yet.
            Session.Hit("Slot2");
            // The offered prefab is read before clicking, because confirming closes the window and
            // its options.
            GameObject orb = NewOrbs[0].SpecifiedOrb;
            Session.Click(NewOrbs[0].name);
            Assert.Contains("\"" + orb.GetComponent<Attack>().Name + "\"", Session.Show());
            Session.Click("ConfirmButton");
            Assert.Contains(orb.name, Deck);
            Assert.Null(Session.Find("UpgradeWindow"));

            Session.Wait(2f);
            Session.Aim(0f, 0f);
            Session.Click("Playfield");
            // From the root, slot 4 leads to child index 2 (see the slot table below), which is
            // node 3 of ForestMap.
            Session.Hit("Slot4");
            Session.Wait(3f);
            Assert.Equal("ForestMap", Scene);
            // The room status is private, so it is read by reflection.
            Assert.Equal(RoomState.NEXT, Make.Get<RoomState>(GameObject.Find("ForestMap-Node_3").GetComponent<MapNode>(), "_roomStatus"));
            NoErrors();
        }

        [Fact]
        public void TheDeckButtonShowsTheOrbsAndTheirDetailsAndTheRunHudKeepsTheRelics()
        {
            NewRunToBattle();
            Relic relic = Object.FindObjectOfType<RelicIcon>().relic;
            // The run HUD holds exactly one relic bar.
            Assert.Single(Object.FindObjectsOfType<RelicUI>());
            Session.Click(Object.FindObjectOfType<RelicIcon>().name);
            Session.Wait(0.5f);
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation(relic.nameKey), Session.Show());

            Assert.True(Session.Click("DeckButton"));
            // One option per orb of the starting deck, four in all.
            Assert.Equal(4, Object.FindObjectsOfType<UpgradeOption>().Count(o => o.name == "OrbOption(Clone)"));
            Assert.True(GameObject.Find("DeckButtonIcon").GetComponent<Animator>().GetBool("InventoryOpen"));
            // Click returns false: while the inventory is open the playfield takes no click, so no
            // shot can be fired.
            Assert.False(Session.Click("Playfield"));
            PointerInput.Hover(Session.Find("OrbOption(Clone)"));
            Session.Wait(0.5f);
            // Hovering fills the info widget; the first option is a Stone orb.
            Assert.Equal("Stone", Object.FindObjectOfType<OrbInfoWidget>().GetComponentInChildren<TMPro.TMP_Text>().text);
            PointerInput.Unhover(Session.Find("OrbOption(Clone)"));
            Session.Click("OrbOption(Clone)");
            Assert.Contains("\"Stone\"", Session.Show());
            // Opened from the deck view, the details come without a confirm button, unlike the
            // reward window.
            Assert.Null(Session.Find("ConfirmButton"));
            Session.Click("InventoryBack");
            Assert.Null(Session.Find("OrbOption(Clone)"));
            Assert.True(Session.Click("Playfield"));

            // After a win leaves the battle, the deck button still works and still lists the same
            // four orbs.
            new GameObject().AddComponent<LoadEndScenes>().LoadWinScene();
            Session.Wait(0.5f);
            Assert.True(Session.Click("DeckButton"));
            Assert.Equal(4, Object.FindObjectsOfType<UpgradeOption>().Count(o => o.name == "OrbOption(Clone)"));

            SceneManager.LoadScene("LoseScene");
            Session.Wait(0.1f);
            // Losing removes the object tagged PersistentUI.
            Assert.Null(GameObject.FindWithTag("PersistentUI"));
            NoErrors();
        }

        [Fact]
        public void TheFirstRewardOffersThreeDifferentPoolOrbsAndAnUpgradeNeedsAnUpgradableOrb()
        {
            Battle("StoneOrb", "StoneOrb", "SpellOrb");
            // Forces the new-orb branch; without it seed 2 and this deck offer an upgrade, as the
            // next test shows.
            PopulateSuggestionOrbs.ShouldForceNewOrb = true;
            Win(2);
            GameObject[] offered = NewOrbs.Select(o => o.SpecifiedOrb).ToArray();
            // A distinct count of 3 means no orb is offered twice.
            Assert.Equal(3, offered.Distinct().Count());
            Assert.All(offered, o => Assert.Contains(o, A.OrbPool.AvailableOrbs));
            Assert.All(NewOrbs, o => Assert.Equal(UpgradeOption.UpgradeType.INSPECT_NEW_ORB, o.upgradeType));
            Assert.Null(Session.Find("ViewAllButton"));

            // The roll that offers the upgrade list to a deck with an upgradable orb (next test) offers new orbs to one without.
            Reward(2, "SpellOrb", "SpellOrb", "SpellOrb");
            Assert.Equal(3, NewOrbs.Length);
            NoErrors();
        }

        [Fact]
        public void AnUpgradeListsTheUpgradableOrbsAndReplacesTheChosenOneWithItsNextLevel()
        {
            Reward(2, "StoneOrb", "StoneOrb", "SpellOrb");
            Assert.Empty(NewOrbs);
            Assert.True(Session.Click("ViewAllButton"));
            // Only the two StoneOrbs are listed; the SpellOrb is left out, as the all-Spell deck
            // above was offered no upgrade.
            Assert.Equal(new[] { "StoneOrb", "StoneOrb" }, Object.FindObjectsOfType<UpgradeOption>().Where(o => o.name == "OrbOption(Clone)").Select(o => o.SpecifiedOrb.name.Replace("(Clone)", "")));
            Session.Click("OrbOption(Clone)");
            string details = Session.Show();
            Assert.Contains("\"Upgrade\"", details);
            Assert.Contains("\"3\"", details);
            Session.Click("ConfirmButton");
            // Sorted, one StoneOrb is replaced by StoneOrb-Lvl2 and the deck keeps three orbs.
            Assert.Equal(new[] { "SpellOrb", "StoneOrb", "StoneOrb-Lvl2" }, Deck);
            Assert.Null(Session.Find("UpgradeWindow"));
            NoErrors();
        }

        [Fact]
        public void AnEliteBattleThenOffersTwoRareRelics()
        {
            Battle(a => a.EliteBattles[0], "SpellOrb");
            Win(1);
            // Skipping the orb reward moves on to the relic choice of the elite battle.
            Session.Click("SkipButton");
            Relic[] offered = Object.FindObjectsOfType<RelicIcon>().Where(i => i.name == "Icon").Select(i => i.relic).ToArray();
            Assert.Equal(2, offered.Length);
            // Both offered relics come from the rare pool, read by reflection from the relic
            // manager.
            Assert.All(offered, r => Assert.Contains(r, Make.Get<RelicSet>(A.Relics, "_rareRelicPool").relics));
            Session.Click("RewardRelic1");
            // Clicking the second reward takes that relic and makes its effect active.
            Assert.True(A.Relics.RelicEffectActive(offered[1].effect));
            Assert.Null(Session.Find("UpgradeWindow"));
            NoErrors();
        }

        [Fact]
        public void TheNavigationSlotsLeadToTheLeftMiddleOrRightChildOrMissAndHurt()
        {
            NewRunToBattle();
            Object.FindObjectOfType<BattleController>().TriggerVictory();
            Session.Wait(0.5f);
            Session.Click("SkipButton");
            Session.Wait(2f);
            MapNode Node(int i) => GameObject.Find("ForestMap-Node_" + i).GetComponent<MapNode>();
            string Choices(int node)
            {
                // Setting the current node directly avoids a map walk; each of the five slots is
                // then fired through the static trigger callback.
                StaticGameData.currentNode = Node(node);
                string choices = "";
                for (int slot = 0; slot < 5; slot++)
                {
                    // Reset to -1 before each trigger, so a slot that picks no child reads as a
                    // miss.
                    StaticGameData.chosenNextNodeIndex = -1;
                    SlotTrigger.onSlotTriggerActivated(slot);
                    choices += StaticGameData.chosenNextNodeIndex < 0 ? " miss" : " " + StaticGameData.chosenNextNodeIndex;
                }
                return choices;
            }

            float health = A.PlayerHealth.Value;
            // From node 0 every slot leads to a child (0, 0, 1, 2, 2); from node 2 only the middle
            // slot misses; from node 1 both outer slots miss.
            Assert.Equal(" 0 0 1 2 2", Choices(0));
            Assert.Equal(" 0 0 miss 1 1", Choices(2));
            Assert.Equal(" miss 0 0 0 miss", Choices(1));
            // Three misses in all, each costing 2 health: health drops by 6.
            Assert.Equal(health - 3 * 2f, A.PlayerHealth.Value);
            NoErrors();
        }

        [Fact]
        public void TheHealOptionHealsAFifthOfMaxHealthOrLessAtHighCruciballLevels()
        {
            string Heal(int cruciballLevel, float health)
            {
                // Each call loads a fresh battle, so the three cases don't share state.
                Battle("SpellOrb");
                A.Cruciball.currentCruciballLevel = cruciballLevel;
                A.PlayerHealth.Set(health);
                Win(1);
                // With no HealLabel the null-conditional gives null, which interpolates as empty
                // text.
                string label = GameObject.Find("HealLabel")?.GetComponent<TMPro.TMP_Text>().text;
                Session.Click("HealButton");
                return $"{label}: {A.PlayerHealth.Value}";
            }

            // Level 0 at 50 health: 20% is 20, giving 70; level 6 heals 15% for 65; at full health
            // no label shows and health stays 100.
            Assert.Equal("Heal 20 (20%): 70", Heal(0, 50f));
            Assert.Equal("Heal 15 (15%): 65", Heal(6, 50f));
            Assert.Equal(": 100", Heal(0, 100f));
            NoErrors();
        }
    }
}
