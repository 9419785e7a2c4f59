/*
 * Checks the non-battle rooms reached from the world map: text scenarios and their responses, the
 * treasure chests, and the peg minigame with its reward slots and navigation shot, plus the
 * prerequisites that decide whether a scenario may be offered. Most tests start a real run through
 * EnterRoom, which trims the scenario and minigame lists on the shared assets, wins the first
 * battle and steers the map to the chosen child of the root. NextRoom then waits out the map walk
 * and returns the scene reached. Relic ownership is read from the relic manager's private
 * dictionary and compared as a sequence with the relics held before plus the new one.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using LORVENEX.Scenarios;
using Peglin.PegMinigame;
using PeglinUI.OrbDisplay;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>The rooms reached from the map: text scenario, treasure and peg minigame.</summary>
    public class RoomTests : GameTest
    {
        /// <summary>
        /// Read by reflection from the private _ownedRelics dictionary.
        /// </summary>
        private static IEnumerable<RelicEffect> Owned => Make.Get<Dictionary<RelicEffect, Relic>>(A.Relics, "_ownedRelics").Keys;

        /// <summary>A new run from the menu (the minigame is the orb board), its first battle won, then the map walks to the root's child at index (1 scenario, 2 treasure).</summary>
        private string EnterRoom(int child, string scenario = null)
        {
            NewRun();
            // Removing every other scenario leaves the named one as the only candidate for a
            // scenario node.
            if (scenario != null) A.Scenarios.RemoveAll(s => s.name != scenario);
            // Filtering by type drops every relic-board minigame from the pool.
            A.PegMinigames.RemoveAll(m => m is MapDataPegMinigameRelics);
            Session.Click("Relic0");
            // Waits through the map into the first battle.
            NextRoom();
            // The chosen child must be set before the forced win, so the map walks to it once the
            // win scene loads.
            StaticGameData.chosenNextNodeIndex = child;
            new GameObject().AddComponent<LoadEndScenes>().LoadWinScene();
            Session.Wait(0.1f);
            return NextRoom();
        }

        /// <summary>Waits until the room is left and the map has walked on to the next room.</summary>
        private string NextRoom()
        {
            Session.Wait(1f);
            // Polls while any map scene or the post-menu scene is active, up to 40 half-second
            // waits; the waits before and after cover the scene changes on either side.
            for (int i = 0; i < 40 && (Scene.Contains("Map") || Scene == "PostMainMenu"); i++) Session.Wait(0.5f);
            Session.Wait(1.5f);
            return Scene;
        }

        [Fact]
        public void AScenarioChoiceRunsItsInteractionsAndTheRoomReturnsToTheMap()
        {
            Assert.Equal("TextScenario", EnterRoom(1, "WanderingMerchant"));
            RelicEffect[] before = Owned.ToArray();
            float health = A.PlayerHealth.Value;
            // The links are stored last to first; their destinations' priorities put them in order.
            Assert.Contains("\"Buy a trinket (10 health)\"\n  \"Trade an orb\"\n  \"Rob him\"\n  \"Walk on\"", Session.Show().Replace("\r", ""));
            Session.Click("Response0");
            // The first response costs exactly 10 health.
            Assert.Equal(health - 10f, A.PlayerHealth.Value);
            Relic offered = GameObject.Find("Relic0").GetComponentInChildren<RelicIcon>().relic;
            Assert.Contains(offered.name, Session.Show());
            // Continue moves on to the relic pick within the same TextScenario scene.
            Session.Click("Continue");
            Assert.Equal("TextScenario", Scene);
            Session.Click("Relic0");
            // Picking adds the offered relic's effect after the relics held before.
            Assert.Equal(before.Append(offered.effect), Owned);

            // The second Continue leaves the room; the map walks on to node 4, a battle.
            Session.Click("Continue");
            Assert.Equal("Battle", NextRoom());
            Assert.Equal("ForestMap-Node_4", StaticGameData.currentNode.name);
            NoErrors();
        }

        [Fact]
        public void AScenarioOrbPickUpgradesTheChosenOrb()
        {
            Assert.Equal("TextScenario", EnterRoom(1, "StoneCircle"));
            Session.Click("Response0");
            // Choosing the first orb option opens its details, a Stone orb offered for upgrade.
            Session.Click("OrbOption(Clone)");
            Session.Wait(0.5f);
            Assert.Equal("Stone", Object.FindObjectOfType<OrbInfoWidget>().GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.Contains("Upgrade", Session.Show());
            Session.Click("ConfirmButton");
            // One StoneOrb becomes StoneOrb-Lvl2; the sorted deck still holds four orbs.
            Assert.Equal(new[] { "SpellOrb", "StoneOrb", "StoneOrb", "StoneOrb-Lvl2" }, DeckManager.completeDeck.Select(o => o.name.Replace("(Clone)", "")).OrderBy(n => n));
            Assert.True(Session.Click("Continue"));
            NoErrors();
        }

        [Fact]
        public void AScenarioStartsABattleThatReturnsToTheMap()
        {
            Assert.Equal("TextScenario", EnterRoom(1, "WanderingMerchant"));
            // Response2 is the third listed link, which starts a battle drawn from the easy or
            // random battles.
            Session.Click("Response2");
            Session.Wait(0.5f);
            Assert.Equal("Battle", Scene);
            Assert.Contains(StaticGameData.dataToLoad, A.EasyBattles.Concat(A.RandomBattles));
            // Winning that battle returns to ForestMap, not to the scenario.
            new GameObject().AddComponent<LoadEndScenes>().LoadWinScene();
            Session.Wait(0.1f);
            Assert.Equal("ForestMap", Scene);
            NoErrors();
        }

        [Fact]
        public void TheBombChestGivesItsRelicIsCountedAndTheRoomReturnsToTheMap()
        {
            Assert.Equal("Treasure", EnterRoom(2));
            RelicEffect[] before = Owned.ToArray();
            Session.Click("BombChest");
            Relic offered = GameObject.Find("Relic0").GetComponentInChildren<RelicIcon>().relic;
            Assert.Contains(offered.name, Session.Show());
            Session.Click("Relic0");
            Assert.Equal(before.Append(offered.effect), Owned);
            // The static count of opened bomb chests reads 1.
            Assert.Equal(1, ChestScenarioController.bombChestsOpened);
            // With the relic taken the room leaves for the next node, a peg minigame.
            Assert.Equal("PegMinigame", NextRoom());
            NoErrors();
        }

        [Fact]
        public void TheMinigameGrantsTheOrbOfTheSlotHitAndReturnsToTheMap()
        {
            EnterRoom(2);
            // Opening the plain chest and skipping its relic leaves the treasure room.
            Session.Click("Chest");
            Session.Click("SkipRelic");
            Assert.Equal("PegMinigame", NextRoom());
            // The reward list comes from the loaded minigame data; index 1 belongs to Slot1.
            List<Reward> rewards = ((MapDataPegMinigame)StaticGameData.dataToLoad).Rewards;
            GameObject orb = ((OrbReward)rewards[1]).Orb;
            // Clicking a slot before the shot shows its orb's name with its level.
            Session.Click("Slot1");
            Assert.Contains(orb.GetComponent<Attack>().GetNameWithLevel(), Session.Show());
            // The shot lands in Slot1; after confirming, that slot's orb is the deck's last.
            Session.Aim(0f, 0f);
            Session.Click("Playfield");
            Session.Hit("Slot1");
            Session.Click("ConfirmButton");
            Assert.Equal(orb.name, DeckManager.completeDeck.Last().name.Replace("(Clone)", ""));
            Assert.Equal("Battle", NextRoom());
            // The map then walks on to node 6, a battle.
            Assert.Equal("ForestMap-Node_6", StaticGameData.currentNode.name);
            NoErrors();
        }

        [Fact]
        public void TheMinigamesNavigationShotReplacesAMissAndGoesWhereItsSlotShows()
        {
            NewRun();
            A.PegMinigames.RemoveAll(m => m is MapDataPegMinigameRelics);
            Session.Click("Relic0");
            Session.Wait(1f);
            MapNode root = GameObject.Find("ForestMap-Node_0").GetComponent<MapNode>();
            // Replacing the root's data sends the first room to the minigame instead of a battle.
            root.MapData = A.PegMinigames[0];
            Assert.Equal("PegMinigame", NextRoom());
            // The first shot takes the reward in Slot0.
            Session.Click("Playfield");
            Session.Hit("Slot0");
            Session.Click("ConfirmButton");
            Session.Wait(1f);

            // The second shot falls into the destroyer; after the wait Slot1 shows the icon of the
            // root's right child.
            Session.Click("Playfield");
            Assert.Equal(1, Session.Hit("Destroyer"));
            Session.Wait(0.5f);
            Assert.Same(root.RightChild.activeIcon, GameObject.Find("Slot1").GetComponentInChildren<DynamicSlotTrigger>().GetComponentInChildren<SpriteRenderer>().sprite);
            Session.Click("Playfield");
            Session.Hit("Slot1");
            // Shooting into that slot walks to the right child, a treasure room.
            Assert.Equal("Treasure", NextRoom());
            NoErrors();
        }

        [Fact]
        public void EachMinigameSlotShowsAndGrantsItsOwnReward()
        {
            Start();
            // Three of the five commons are owned: the board asks for three relics and gets the two left.
            Relic[] owned = Make.Get<RelicSet>(A.Relics, "_commonRelicPool").relics.Take(3).ToArray();
            // Adding the first three commons leaves two of the five for the board.
            foreach (Relic relic in owned) A.Relics.AddRelic(relic);
            MapDataPegMinigame board = A.PegMinigames.OfType<MapDataPegMinigameRelics>().Single();
            // Background and frame both take the minigame frame before the scene loads.
            board.background = board.pegboardFrame = A.PegMinigameFrame;
            StaticGameData.dataToLoad = board;
            SceneManager.LoadNow("PegMinigame");
            Session.Wait(2f);

            // Two rewards give only two slots, so Slot2 doesn't exist.
            Assert.Null(GameObject.Find("Slot2"));
            SpriteRenderer[] shown = { GameObject.Find("Slot0").GetComponentInChildren<SpriteRenderer>(), GameObject.Find("Slot1").GetComponentInChildren<SpriteRenderer>() };
            Assert.Equal(board.Rewards.Select(r => r.GetSprite()), shown.Select(s => s.sprite));
            // Slot0 sits left of Slot1, matching the reward order.
            Assert.True(shown[0].transform.position.x < shown[1].transform.position.x);
            Session.Click("Playfield");
            Session.Hit("Slot1");
            Session.Click("ConfirmButton");
            // Hitting Slot1 adds its relic after the three owned.
            Assert.Equal(owned.Append(((RelicReward)board.Rewards[1]).Relic).Select(r => r.effect), Owned);
            NoErrors();
        }

        [Fact]
        public void AScenarioIsOfferedOnlyWhenItsPrerequisitesHold()
        {
            Start();
            List<MapDataBattle> bossFights = new List<MapDataBattle>();
            // A bare map controller with an injected boss-fight list; the test adds to this list
            // later and expects the check to see it.
            MapController map = Make.Prefab("Map", go =>
            {
                go.AddComponent<MapController>();
                Make.Add<ScenarioBossFightData>(go, "availableBossFights", bossFights);
            }).GetComponent<MapController>();
            MapNode node = Make.Prefab("Node", go => go.AddComponent<MapNode>()).GetComponent<MapNode>();
            // Each call rebuilds the deck and a scenario asset holding a single prerequisite, then
            // validates it against the given health and a maximum of 100.
            bool Valid(ScenarioPreReq preReq, float health, params GameObject[] deck)
            {
                A.Deck.InstantiateDeck(deck.ToList());
                MapDataScenario scenario = Make.Asset<MapDataScenario>("Test", "preReqs", new List<ScenarioPreReq> { preReq });
                return scenario.ValidatePreReqs(map, A.Deck, node, health, 100f);
            }
            GameObject stone = A.Orbs.First(o => o.name == "StoneOrb");
            GameObject stone2 = A.Orbs.First(o => o.name == "StoneOrb-Lvl2");

            // TenPlusDamage holds at 90 of 100 health (10 lost) and fails at 91 (9 lost).
            Assert.True(Valid(ScenarioPreReq.TenPlusDamage, 90f));
            Assert.False(Valid(ScenarioPreReq.TenPlusDamage, 91f));
            Assert.True(Valid(ScenarioPreReq.OneOrMoreOrbs, 100f, stone));
            Assert.False(Valid(ScenarioPreReq.OneOrMoreOrbs, 100f));
            // Two stones count at any level: a Stone and a level 2 Stone pass, one Stone alone
            // fails.
            Assert.True(Valid(ScenarioPreReq.TwoOrMoreStones, 100f, stone, stone2));
            Assert.False(Valid(ScenarioPreReq.TwoOrMoreStones, 100f, stone));
            Assert.True(Valid(ScenarioPreReq.OneUpgradableOrb, 100f, stone));
            // A level 2 Stone alone doesn't count as upgradable.
            Assert.False(Valid(ScenarioPreReq.OneUpgradableOrb, 100f, stone2));
            Assert.False(Valid(ScenarioPreReq.SecretTunnelAvailable, 100f));
            Assert.False(Valid(ScenarioPreReq.PreviousBossFightsAvailable, 100f));
            // Giving the node a tunnel connection and the controller one boss fight turns the last
            // two prerequisites from false to true.
            node.secretTunnelConnection = node;
            bossFights.Add(A.BossBattles[0]);
            Assert.True(Valid(ScenarioPreReq.SecretTunnelAvailable, 100f));
            Assert.True(Valid(ScenarioPreReq.PreviousBossFightsAvailable, 100f));
            NoErrors();
        }
    }
}
