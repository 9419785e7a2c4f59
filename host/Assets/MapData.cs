// Map data of the rooms that are not battles (treasure, text scenarios, peg minigames), each act's
// backgrounds and the pegboard frames the map hands to the room scenes. The rooms' own content (the
// scenarios' dialogue, the minigame's board and reward widgets) is filled in by the rooms' part.
using System.Collections.Generic;
using LORVENEX.Scenarios;
using Peglin.PegMinigame;
using Relics;
using UnityEngine;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// Backgrounds gets one entry per act, in this order, so Backgrounds[i] belongs to Acts[i].
        /// </summary>
        public static readonly string[] Acts = { "Forest", "Castle", "Mines" };

        public MapDataTreasure Treasure;
        public readonly List<MapDataScenario> Scenarios = new List<MapDataScenario>();
        public readonly List<MapDataPegMinigame> PegMinigames = new List<MapDataPegMinigame>();
        /// <summary>
        /// Each entry holds two backgrounds for one act: the main one and the deep one.
        /// </summary>
        public readonly List<BackgroundData[]> Backgrounds = new List<BackgroundData[]>();
        public GameObject BattleFrame;
        public GameObject ScenarioFrame;
        public GameObject PegMinigameFrame;

        partial void CreateMapData()
        {
            // A prefab with a single SpriteRenderer whose sprite has the prefab's own name, used
            // for the act backgrounds and the three pegboard frames.
            GameObject Piece(string name) => Make.Prefab(name, go => go.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name));

            // One bouncer prefab is built here and shared by every background of every act.
            GameObject bouncer = Make.Prefab("Bouncer", go =>
            {
                go.tag = "Bouncer";
                go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("bouncer");
                go.AddComponent<CircleCollider2D>();
                go.AddComponent<FadeInOut>();
            });
            foreach (string act in Acts)
            {
                // For "Forest" this adds ForestBackground with lengthOfRooms 3 and
                // ForestDeepBackground with lengthOfRooms 0, both holding the shared bouncer.
                Backgrounds.Add(new[]
                {
                    Make.Asset<BackgroundData>(act + "Background", "Background", Piece(act + "Background"), "lengthOfRooms", 3, "BouncerPrefab", bouncer),
                    Make.Asset<BackgroundData>(act + "DeepBackground", "Background", Piece(act + "DeepBackground"), "lengthOfRooms", 0, "BouncerPrefab", bouncer)
                });
            }
            // Each room kind gets its own frame prefab, built the same way as the backgrounds.
            BattleFrame = Piece("BattlePegboardFrame");
            ScenarioFrame = Piece("ScenarioPegboardFrame");
            PegMinigameFrame = Piece("PegMinigamePegboardFrame");

            // The treasure room gets an empty doodad array rather than none.
            Treasure = Make.Asset<MapDataTreasure>("TreasureRoom", "scenarioDoodads", new GameObject[0]);
            Scenarios.Add(Make.Asset<MapDataScenario>("WanderingMerchant"));
            // HealingSpring and StoneCircle each carry one prerequisite; WanderingMerchant has
            // none.
            Scenarios.Add(Make.Asset<MapDataScenario>("HealingSpring", "preReqs", new List<ScenarioPreReq> { ScenarioPreReq.TenPlusDamage }));
            Scenarios.Add(Make.Asset<MapDataScenario>("StoneCircle", "preReqs", new List<ScenarioPreReq> { ScenarioPreReq.OneUpgradableOrb }));
            // Both prize boards offer three rewards: one draws orbs from OrbPool into the deck,
            // the other common relics through the relic manager.
            PegMinigames.Add(Make.Asset<MapDataPegMinigameOrbs>("OrbPrizeBoard", "orbPool", OrbPool, "deckManager", Deck, "numberOfRewards", 3));
            PegMinigames.Add(Make.Asset<MapDataPegMinigameRelics>("RelicPrizeBoard", "relicManager", Relics, "rarity", RelicRarity.COMMON, "numberOfRewards", 3));
            // Adds to the Language source, so CreateLocalization has to have run before this.
            Language.AddTerm("Menu/cruciball_unlocked", "Cruciball level {[CRUCIBALL_LEVEL]} unlocked!", "Cruciball-Stufe {[CRUCIBALL_LEVEL]} freigeschaltet!");
        }
    }
}
