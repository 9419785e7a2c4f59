// The room scenes reached from the map: text scenario, treasure and peg minigame.
using System.Linq;
using LORVENEX.Scenarios;
using Peglin.PegMinigame;
using PeglinUI;
using Relics;
using Scenarios;
using TMPro;
using UI.PostBattle;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// The scenario driver plays the map's scenario: its main text, four response buttons (ChooseResponse(i)) and the
        /// end button (EndScenario); each entry's text and actions as the editor wires them, keyed by conversation and entry.
        /// </summary>
        private static void TextScenario()
        {
            GameAssets a = GameAssets.Current;
            Make.Go("Main Camera", null, "MainCamera").AddComponent<Camera>();
            GameObject canvas = Ui.Canvas("ScenarioCanvas");
            RelicBar(canvas.transform);
            TextMeshProUGUI mainText = Ui.Text("ScenarioText", canvas.transform);
            DialogueSystemScenario scenario = Make.Go("Scenario").AddComponent<DialogueSystemScenario>();
            Button[] responses = new Button[4];
            for (int i = 0; i < responses.Length; i++)
            {
                responses[i] = Ui.Button("Response" + i, canvas.transform, "", scenario, "ChooseResponse", i);
            }
            GameObject end = Ui.Button("Continue", canvas.transform, "Continue", scenario, "EndScenario").gameObject;
            TextScenarioInteractions offer = RelicOffer(canvas.transform, mainText.gameObject);
            InventoryViewController inventory = Inventory(canvas.transform);
            Ui.Canvas("TooltipCanvas", null, "TooltipCanvas");
            Relic spyglass = a.RelicsByEffect[RelicEffect.LONGER_AIMER];

            DialogueSystemScenario.ScenarioEntry[] entries =
            {
                Entry(1, 0, null, "A travelling merchant spreads out his wares."),
                Entry(1, 1, "Buy a trinket (10 health)", "He takes his price in blood and shows you a trinket.",
                    (a.DialogueHealth, "DamagePlayer", 10f), (scenario, "OfferRelic", (int)RelicRarity.COMMON)),
                Entry(1, 2, "Trade an orb", "He takes one of your orbs and gives you one of his.",
                    (inventory, "ShowInventoryForOrbRemoval", false), (a.Deck, "AddRandomOrbFromPool", a.OrbPool)),
                Entry(1, 3, "Rob him", "He draws a sword!", (scenario, "LoadBattle", false)),
                Entry(1, 4, "Walk on", "You leave him to his wares."),
                Entry(2, 0, null, "A warm spring bubbles between the roots.", (a.DialogueHealth, "PopulateDialogueHealthVars", null)),
                Entry(2, 1, "Drink", "The water closes your wounds.", (a.DialogueHealth, "HealPlayer", 25f)),
                Entry(2, 2, "Bathe", "You come out of the water sturdier.", (a.DialogueHealth, "IncreaseMaxHealth", 10f)),
                Entry(2, 3, "Dive for the glint", "Something glints at the bottom. You bring it up.",
                    (offer.gameObject, "SetActive", true), (offer, "OfferSpecificRelicNonSkippable", spyglass)),
                Entry(2, 4, "Leave", "You walk on."),
                Entry(3, 0, null, "Old stones hum in a ring around an altar."),
                Entry(3, 1, "Lay an orb on the altar", "The stones glow around your orb.", (inventory, "ShowInventoryForOrbUpgrade", true)),
                Entry(3, 2, "Touch the tallest stone", "The stone shows you one of your orbs twice.", (inventory, "ShowInventoryForOrbDuplication", true)),
                Entry(3, 3, "Let the stones choose", "The stones pick one of your orbs and make it stronger.",
                    (a.Deck, "DialoguePopulateUpgradableOrbs", 1), (a.Deck, "DialogueUpgradeOrb", "randomOrb0")),
                Entry(3, 4, "Leave", "The humming fades behind you.")
            };
            Make.Set(scenario, "_debugScenario", a.Scenarios[0], "_entries", entries, "_mainText", mainText, "_responseButtons", responses,
                "_endButton", end, "_interactions", offer);
            Curtain();
        }

        /// <summary>An entry's line, the label of the response leading to it, and its actions as the editor wires them.</summary>
        private static DialogueSystemScenario.ScenarioEntry Entry(int conversation, int entry, string response, string text, params (Object target, string method, object argument)[] actions)
        {
            DialogueSystemScenario.ScenarioEntry e = new DialogueSystemScenario.ScenarioEntry { conversationId = conversation, entryId = entry, responseText = response, text = text };
            foreach ((Object target, string method, object argument) in actions)
            {
                Make.Wire(e.onEntered, target, method, argument);
            }
            return e;
        }

        /// <summary>The chest (or the bomb chest) offers a relic; taking or skipping it returns to the map.</summary>
        private static void Treasure()
        {
            GameAssets a = GameAssets.Current;
            Make.Go("Main Camera", null, "MainCamera").AddComponent<Camera>();
            GameObject canvas = Ui.Canvas("TreasureCanvas");
            RelicBar(canvas.transform);
            GameObject room = Ui.Panel("TreasureRoom", canvas.transform);
            Ui.Text("TreasureText", room.transform, "A chest sits in the clearing, and beside it one that ticks.");
            ChestScenarioController chest = Make.Add<ChestScenarioController>(Make.Go("ChestScenario"), "_debugData", a.Treasure, "_relicManager", a.Relics,
                "_relicOffer", RelicOffer(canvas.transform, room));
            Ui.Button("Chest", room.transform, "Open the chest", chest, "OpenChest");
            Ui.Button("BombChest", room.transform, "Open the ticking chest", chest, "OpenBombChest");
            Curtain();
        }

        /// <summary>
        /// The minigame: the board comes from the map data, the slots and the ball from the manager. The ball is fired
        /// on the playfield; the reward panel offers the hit slot's reward (its confirm button grants it, or skip).
        /// </summary>
        private static void PegMinigame()
        {
            GameAssets a = GameAssets.Current;
            GameObject camera = Make.Go("Main Camera", null, "MainCamera");
            camera.transform.position = new Vector3(0f, 6f, -10f);
            Make.Add<Camera>(camera, "orthographicSize", 12f);
            GameObject prediction = Make.Go("Prediction");
            Make.Add<LineRenderer>(prediction, "sharedMaterial", new Material((Shader)null) { name = "aim_line", mainTexture = new Texture2D(8, 8) });
            PredictionManager predictionManager = Make.Add<PredictionManager>(prediction, "BounceIndicatorPrefab", a.BounceIndicator);
            GameObject playfield = Make.Go("Playfield", null, active: false);
            Make.Add<BoxCollider2D>(playfield, "size", new Vector2(17f, 16f));
            playfield.AddComponent<PlayfieldMouseDetector>();

            GameObject canvas = Ui.Canvas("MinigameCanvas");
            UpgradeConfirmationPanel rewardPanel = ConfirmationPanel(canvas.transform, "RewardPanel");
            Make.Add<UpgradeOption>(Ui.Button("SkipReward", rewardPanel.transform, "Skip").gameObject, "upgradeType", UpgradeOption.UpgradeType.SKIP);
            RelicBar(Ui.Canvas("TooltipCanvas", null, "TooltipCanvas").transform);
            Make.Add<PegMinigameManager>(Make.Go("PegMinigameManager"), "_mapDataDebug", a.PegMinigames[0], "_dynamicSlotPrefab", a.RewardSlot,
                "_relicManager", a.Relics, "_navigationOrb", a.NavigationOrb, "_ballStartTransform", Make.Go("BallStart", null, new Vector3(0f, 4.5f, 0f)).transform,
                "_upgradeConfirmationPanel", rewardPanel, "_predictionManager", predictionManager, "_playfieldMouseDetection", playfield);
            Make.Go("SlotNames").AddComponent<SlotNames>();
            Curtain();
        }

        /// <summary>A room's relic offer: three relic icons (showing their tooltip), each under an accept button, and a skip button; hidden until a relic is offered.</summary>
        private static TextScenarioInteractions RelicOffer(Transform parent, GameObject mainText)
        {
            GameObject go = Ui.Panel("RelicOffer", parent, false);
            GameObject choices = Ui.Panel("RelicChoices", go.transform);
            for (int i = 0; i < 3; i++)
            {
                Button accept = Ui.Button("Relic" + i, choices.transform);
                Make.Add<UpgradeOption>(accept.gameObject, "upgradeType", UpgradeOption.UpgradeType.ACCEPT_RELIC);
                Make.Add<RelicIcon>(Ui.Image("Icon", accept.transform).gameObject, "alwaysShowTooltip", true);
            }
            Button skip = Ui.Button("SkipRelic", go.transform, "Skip");
            Make.Add<UpgradeOption>(skip.gameObject, "upgradeType", UpgradeOption.UpgradeType.SKIP);
            return Make.Add<TextScenarioInteractions>(go, "relicManager", GameAssets.Current.Relics, "mainText", mainText, "relicPanel", choices, "skipRelicButton", skip);
        }

        /// <summary>A HUD's deck button, which opens and closes its deck view; the view switches the playfield off while open.</summary>
        private static void DeckButton(Transform hud, GameObject playfield = null)
        {
            Button deckButton = Ui.Button("DeckButton", hud, "Deck", Inventory(hud, playfield), "DeckButtonPressed");
            Make.Go("DeckButtonIcon", deckButton.transform).AddComponent<Animator>().runtimeAnimatorController = Art.Controller("DeckButton").BoolState("InventoryOpen");
            Make.Add<UI.DeckButton>(deckButton.gameObject);
        }

        /// <summary>
        /// The deck view: the grid of the deck's orbs (OrbOption buttons) with its back button, and the details panel of the
        /// clicked orb, whose confirm button removes, upgrades or duplicates it in an event's orb pick.
        /// </summary>
        private static InventoryViewController Inventory(Transform parent, GameObject playfield = null)
        {
            GameAssets a = GameAssets.Current;
            GameObject go = Ui.Panel("Inventory", parent);
            GameObject container = Ui.Panel("InventoryPanel", go.transform, false);
            InventoryGridPopulator grid = Make.Add<InventoryGridPopulator>(Ui.Panel("OrbGrid", container.transform), "cruciballManager", a.Cruciball,
                "deckManager", a.Deck, "relicManager", a.Relics, "upgradeOptionPrefab", a.OrbOption);
            Make.Add<ScrollRect>(container, "m_Content", grid.GetComponent<RectTransform>());
            grid.gameObject.AddComponent<UI.ControllerSupport.EnsureGridItemIsVisible>();
            Button back = Ui.Button("InventoryBack", container.transform, "Back");
            InventoryViewController view = Make.Add<InventoryViewController>(go, "deckManager", a.Deck, "_mainContainer", container, "inventoryGridPopulator", grid,
                "upgradeConfirmationPanel", ConfirmationPanel(go.transform, "OrbDetails"), "backButton", back, "playfieldMouseDetector", playfield);
            Ui.OnClick(back, view, "HideInventory");
            return view;
        }

        /// <summary>An orb's or relic's details (title, damage rows, description) with the confirm button, whose type the panel sets.</summary>
        private static UpgradeConfirmationPanel ConfirmationPanel(Transform parent, string name)
        {
            GameAssets a = GameAssets.Current;
            GameObject go = Ui.Panel(name, parent, false);
            Image level = Ui.Image("Level", go.transform);
            Ui.Text("LevelText", level.transform);
            Button confirm = Ui.Button("ConfirmButton", go.transform, "");
            confirm.gameObject.AddComponent<UpgradeOption>();
            GameObject details = Ui.Panel("Details", go.transform);
            details.AddComponent<I2.Loc.LocalizationParamsManager>();
            UpgradeDetailsManager manager = Make.Add<UpgradeDetailsManager>(details, "_cruciballManager", a.Cruciball, "_deckManager", a.Deck, "_relicManager", a.Relics,
                "_orbTitle", Ui.Text("Title", details.transform), "_upgradeDetailsDmgIconPrefab", a.DamageRow, "_upgradeDetailsDmgIconNoUpgrade", a.DamageRow,
                "_upgradeDetailsDescriptionPrefab", a.DescriptionRow);
            go.AddComponent<SubMenuControllerConnection>();
            return Make.Add<UpgradeConfirmationPanel>(go, "_orbImage", Ui.Image("Orb", go.transform), "_levelTextHolder", level, "_confirmationButton", confirm.gameObject,
                "_confirmationText", confirm.GetComponentInChildren<TextMeshProUGUI>(true), "_upgradeDetailsManager", manager);
        }

        /// <summary>The full-screen curtain the rooms fade in from and out to.</summary>
        private static void Curtain()
        {
            Image curtain = Ui.Image("Curtain", Ui.Canvas("CurtainCanvas").transform);
            curtain.tag = "Curtain";
            curtain.color = Color.black;
        }

        /// <summary>Names the minigame's live slots Slot0, Slot1... from left to right, so the player's `hit` can name the slot the ball drops into.</summary>
        private sealed class SlotNames : MonoBehaviour
        {
            private void LateUpdate()
            {
                DynamicSlotTrigger[] slots = FindObjectsOfType<DynamicSlotTrigger>().Where(s => s.GetComponent<Collider2D>().enabled).OrderBy(s => s.transform.position.x).ToArray();
                for (int i = 0; i < slots.Length; i++)
                {
                    slots[i].name = "Slot" + i;
                }
            }
        }
    }
}
