/*
 * Exercises a whole run: the new-run relic pick, walking the world map through its rooms into the
 * next act, saving on the map and continuing after a restart, death and final victory deleting the
 * save, how nodes get their room content, and the save-version and corrupt-file checks made at
 * start. LeaveRoom stands in for finishing a room by setting the chosen child index and either
 * forcing a battle win or reloading the active map scene. NextRoom then polls until the map has
 * walked into the next room. Node and State look up map nodes by their scene name pattern and read
 * a node's private room status.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using Map.MinimapView;
using Relics;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>The run: new run, world map, save and continue, end screens.</summary>
    public class RunTests : GameTest
    {
        /// <summary>Waits while the map walks the player on, until the next node's room has loaded.</summary>
        private string NextRoom()
        {
            // At most 40 half-second polls, about 20 seconds; returns whichever scene is active
            // when polling stops.
            for (int i = 0; i < 40 && (Scene.Contains("Map") || Scene == "PostMainMenu"); i++) Session.Wait(0.5f);
            return Scene;
        }

        /// <summary>Leaves the room for the node's child at index as the rooms do: a battle by its win, others by loading the map.</summary>
        private void LeaveRoom(int next)
        {
            // The index must be set before leaving, since the map uses it to pick the next node.
            StaticGameData.chosenNextNodeIndex = next;
            if (Scene == "Battle") new GameObject().AddComponent<LoadEndScenes>().LoadWinScene();
            else SceneManager.LoadScene(StaticGameData.activeMapScene);
            Session.Wait(0.1f);
        }

        private static MapNode Node(string map, int i) => GameObject.Find(map + "-Node_" + i).GetComponent<MapNode>();

        private static RoomState State(MapNode node) => Make.Get<RoomState>(node, "_roomStatus");

        private static IEnumerable<RelicEffect> Owned => Make.Get<Dictionary<RelicEffect, Relic>>(A.Relics, "_ownedRelics").Keys;

        [Fact]
        public void NewRunResetsTheRunAndGivesTheChosenCommonRelic()
        {
            Start();
            // Lowered health and an extra relic are set first, so the new game is seen to clear
            // them.
            A.PlayerHealth.Set(40f);
            A.Relics.AddRelic(A.RelicsByEffect[RelicEffect.PEG_MAGNET]);
            A.Cruciball.SetRunCruciballLevelAndClass(1, Peglin.ClassSystem.Class.Peglin);
            A.LoadMap.NewGame = true;
            A.LoadMap.SceneToLoad = "ForestMap";
            SceneManager.LoadNow("PostMainMenu");
            Session.Wait(2.5f);

            // Icons with a relic, without repeats; exactly three of them come from the common
            // pool.
            Relic[] offered = Object.FindObjectsOfType<RelicIcon>().Select(i => i.relic).Where(r => r != null).Distinct().ToArray();
            Assert.Equal(3, offered.Intersect(Make.Get<RelicSet>(A.Relics, "_commonRelicPool").relics).Count());
            Relic chosen = GameObject.Find("Relic1").GetComponent<RelicIcon>().relic;
            Session.Click("Relic1");
            Session.Wait(1.5f);

            Assert.Equal("ForestMap", Scene);
            // Only the chosen relic is owned: the PEG_MAGNET added above is gone.
            Assert.Equal(new[] { chosen.effect }, Owned);
            Assert.Equal(A.PlayerMaxHealth.Value, A.PlayerHealth.Value);
            // The deck is the starting deck plus one orb, the last one named after the cruciball's
            // stone prefab.
            Assert.Equal(A.StartingDeck.Balls.Count + 1, DeckManager.DeckSize);
            Assert.StartsWith(A.Cruciball.stonePrefab.name, DeckManager.completeDeck.Last().name);
            NoErrors();
        }

        [Fact]
        public void TheMapWalksIntoTheChosenRoomsAndTheBossLeadsToTheNextAct()
        {
            NewRun();
            Session.Click("Relic0");
            Session.Wait(2f);
            // The map preview opens and closes, and closing removes its contents.
            Assert.True(Session.Click("MapButton"));
            Assert.True(MapPreviewOpenClose.isOpen);
            Assert.True(Session.Click("CloseMapButton"));
            Assert.False(MapPreviewOpenClose.isOpen);
            Assert.Null(Session.Find("MapContents"));

            Assert.Equal("Battle", NextRoom());
            MapNode root = Node("ForestMap", 0);
            Assert.Same(root, StaticGameData.currentNode);
            // The root's middle line ends at node 2's x position.
            Assert.Equal(Node("ForestMap", 2).transform.position.x, root.transform.Find("MiddleLine").GetComponent<LineRenderer>().GetPosition(1).x);
            // Leaving the root for child 2 marks node 3 as next.
            LeaveRoom(2);
            Assert.Equal(RoomState.NEXT, State(Node("ForestMap", 3)));
            Assert.Equal("Treasure", NextRoom());
            LeaveRoom(1);
            Assert.Equal("PegMinigame", NextRoom());
            LeaveRoom(0);
            Assert.Equal("Battle", NextRoom());
            Assert.Same(A.BossBattles[0], StaticGameData.dataToLoad);
            // Health set before the boss win must carry over into the next act.
            A.PlayerHealth.Set(70f);
            LeaveRoom(0);

            Assert.Equal("ForestEnd", Scene);
            Session.Click("NextAct");
            Session.Wait(0.1f);
            Assert.Equal("CastleMap", Scene);
            Assert.Equal("Battle", NextRoom());
            Assert.Same(Node("CastleMap", 0), StaticGameData.currentNode);
            Assert.Equal(70f, A.PlayerHealth.Value);
            NoErrors();
        }

        [Fact]
        public void TheMapSavesTheRunAndContinueRestoresItAfterARestart()
        {
            NewRun();
            A.Cruciball.SetRunCruciballLevelAndClass(2, Peglin.ClassSystem.Class.Peglin);
            Session.Click("Relic2");
            Assert.Equal("Battle", NextRoom());
            A.Deck.AddOrbToDeck(A.Orbs.Last());
            // Renaming the first orb makes the expected deck the remaining orbs only.
            DeckManager.completeDeck[0].name = "RetiredOrb"; // saved under a name no prefab has any more: left out on load
            string[] deck = DeckManager.completeDeck.Skip(1).Select(o => o.name).ToArray();
            RelicEffect relic = Owned.Single();
            // Raised max health and current health are saved with the run.
            A.PlayerMaxHealth.Set(125f);
            A.PlayerHealth.Set(120f);
            // Leaving the battle for child 1 loads the map, which saves the run.
            LeaveRoom(1);
            Session.Wait(0.5f);

            // A second Start, then Play and Yes, continue the saved run.
            Start();
            Session.Wait(0.5f);
            Session.Click("PlayButton");
            Session.Click("ModalYes");
            Session.Wait(1f);
            Assert.Equal("ForestMap", Scene);
            Assert.Equal(deck, DeckManager.completeDeck.Select(o => o.name));
            Assert.Equal(new[] { relic }, Owned);
            Assert.Equal((120f, 125f), (A.PlayerHealth.Value, A.PlayerMaxHealth.Value));
            Assert.Equal(2, A.Cruciball.currentCruciballLevel);
            Assert.Equal(RoomState.PREVIOUS, State(Node("ForestMap", 0)));
            Assert.Equal(RoomState.NEXT, State(Node("ForestMap", 2)));
            // Child 1 of the root is node 2, a scenario.
            Assert.Equal("TextScenario", NextRoom());
            // The only expected error is the retired orb's missing prefab, so NoErrors isn't used
            // here.
            Assert.Equal(new[] { "[Error] Prefab/Orbs/RetiredOrb.prefab not found when loading deck!" }, Debug.Errors);
        }

        [Fact]
        public void DeathDeletesTheRunAndTheGameOverScreenRestartsIt()
        {
            NewRun();
            Session.Click("Relic0");
            Assert.Equal("Battle", NextRoom());
            // The map's save key exists while the run is on.
            Assert.True(DataSerializer.HasKey("MapController"));
            // 1000 unblockable damage kills the player.
            Object.FindObjectOfType<Battle.PlayerHealthController>().DealUnblockableDamage(1000f);
            Session.Wait(3f);

            Assert.Equal("LoseScene", Scene);
            // Losing deletes the save key and clears the controller's static instance.
            Assert.False(DataSerializer.HasKey("MapController"));
            Assert.True(MapController.instance == null);
            Assert.True(Session.Click("Restart"));
            Session.Wait(2.5f);
            Assert.Equal("PostMainMenu", Scene);
            Assert.NotNull(Session.Find("Relic0"));
            NoErrors();
        }

        [Fact]
        public void TheLastActsBossWinsTheRunAndDeletesIt()
        {
            // Starting on MinesMap makes its boss the last of the run.
            NewRun("MinesMap");
            Session.Click("Relic0");
            Assert.Equal("Battle", NextRoom());
            LeaveRoom(2);
            Assert.Equal("Treasure", NextRoom());
            LeaveRoom(0);
            Assert.Equal("PegMinigame", NextRoom());
            LeaveRoom(0);
            Assert.Equal("Battle", NextRoom());
            LeaveRoom(0);

            Assert.Equal("FinalWinScene", Scene);
            Assert.False(DataSerializer.HasKey("MapController"));
            Assert.Contains("Cruciball level 1 unlocked!", Session.Show());
            // The final win screen has no Restart button.
            Assert.Null(Session.Find("Restart"));
            Assert.True(Session.Click("MainMenu"));
            Session.Wait(0.1f);
            Assert.Equal("MainMenu", Scene);
            NoErrors();
            // The unlocked level is kept in a static of the game; the next test starts from a fresh save.
            typeof(Saving.PersistentPlayerData).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void EachRoomTypeGetsItsKindOfContent()
        {
            NewRun();
            Session.Click("Relic0");
            Session.Wait(1.5f);
            // Clears the node's data and regenerates it through the map controller, so each call
            // rolls again.
            MapData Generate(int i)
            {
                MapNode node = Node("ForestMap", i);
                node.MapData = null;
                MapController.instance.GenerateRandomMapData(node);
                return node.MapData;
            }

            // Two easy battles per area (the root's is the first), then the random ones.
            Assert.Contains(Node("ForestMap", 0).MapData, A.EasyBattles);
            // Regenerating the root twice gives the second easy battle, then a random one.
            Assert.Contains(Generate(0), A.EasyBattles);
            Assert.Contains(Generate(0), A.RandomBattles);
            Assert.Contains(Generate(4), A.EliteBattles);
            Assert.Same(A.Treasure, Generate(3));
            Assert.Same(A.Backgrounds[0][0].BouncerPrefab, ((MapDataPegMinigame)Generate(5)).bouncerPrefab);
            // HealingSpring needs ten lost health.
            Assert.Equal(new[] { "StoneCircle", "WanderingMerchant" }, new[] { Generate(2).name, Generate(2).name }.OrderBy(n => n));
            // Node 6 is given the first boss battle.
            Node("ForestMap", 6).GenerateMapData();
            Assert.Same(A.BossBattles[0], Node("ForestMap", 6).MapData);
            NoErrors();
        }

        [Fact]
        public void AScenarioNodeThatBecameABattleReturnsToTheMap()
        {
            NewRun();
            // Only HealingSpring is left as a scenario.
            A.Scenarios.RemoveAll(s => s.name != "HealingSpring");
            Session.Click("Relic0");
            Assert.Equal("Battle", NextRoom());
            LeaveRoom(1);
            MapNode scenario = Node("ForestMap", 2);
            // Rerolls node 2 until it holds battle data.
            while (!MapNode.IsMapDataBattleType(scenario.MapDataType))
            {
                scenario.MapData = null;
                MapController.instance.GenerateRandomMapData(scenario);
            }
            // As after a continue: no battle has set the return scene yet.
            StaticGameData.battleVictorySceneOverride = "";

            Assert.Equal("Battle", NextRoom());
            Assert.Same(scenario, StaticGameData.currentNode);
            // Winning that battle returns to ForestMap despite the empty override.
            LeaveRoom(0);
            Assert.Equal("ForestMap", Scene);

            // A node whose data was lost leads into a random battle.
            Node("ForestMap", 4).MapData = null;
            Assert.Equal("Battle", NextRoom());
            Assert.IsAssignableFrom<MapDataBattle>(StaticGameData.dataToLoad);
            NoErrors();
        }

        [Fact]
        public void TheSaveVersionCheckDeletesOlderRunsAndKeepsNewerOnes()
        {
            // SaveVersion is a private nested type, reached by reflection and built with major 0
            // and the given minor.
            System.Type version = typeof(SaveManager).GetNestedType("SaveVersion", System.Reflection.BindingFlags.NonPublic);
            bool RunKeptAfterRestart(int minor)
            {
                Start();
                // A negative minor writes no version record at all.
                if (minor >= 0) DataSerializer.Save("SAVE_VERSION", (SaveObjectData)System.Activator.CreateInstance(version, 0, minor));
                // A run and persistent player data are saved to disk so the restart finds both.
                new MapControllerSaveData("ForestMap", MapControllerSaveData.STARTING_NODE, 0, 0, 0, 0, 0).Save();
                new Saving.PersistentSaveData(new[] { 2, -1, -1 }).Save();
                DataSerializer.SaveFile();
                Start();
                bool kept = SaveManager.Instance.HasSaveData();
                Assert.True(DataSerializer.HasKey(Saving.PersistentPlayerData.SAVE_KEY));
                // After the restart the stored minor is at least 3: 2 or a missing record becomes
                // 3, 4 stays 4.
                Assert.Equal(System.Math.Max(minor, 3), Make.Get<int>(DataSerializer.Load<SaveObjectData>("SAVE_VERSION"), "_minorVersion"));
                return kept;
            }

            // Minor 3 keeps the run; 2 and a missing record delete it, while persistent data
            // survives each case.
            Assert.True(RunKeptAfterRestart(3));
            Assert.False(RunKeptAfterRestart(2));
            Assert.False(RunKeptAfterRestart(-1));
            // NoErrors runs here because the newer-version case below logs an error.
            NoErrors();
            // A newer minor 4 keeps the run but logs an earlier-save-version error.
            Assert.True(RunKeptAfterRestart(4));
            Assert.Contains(Debug.Errors, e => e.Contains("earlier save version"));
        }

        [Fact]
        public void ACorruptSaveIsReportedOnTheMenu()
        {
            System.IO.Directory.CreateDirectory(DataDir);
            // An unparseable save file written before the game starts.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataDir, "save_data.json"), "{ not a save");
            Start();
            Session.Wait(0.5f);
            Assert.Equal("MainMenu", Scene);
            Assert.Contains("The save file was damaged and has been reset.", Session.Show());
        }
    }
}
