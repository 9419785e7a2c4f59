// The rooms' content that their map data lacks: the scenarios' dialogue database (the scenes hold the
// entries' texts and actions), the health actions scenarios call, the peg minigames' board and orb info
// widget, the treasure room's doodad, and the prefabs of the orb details and reward slots.
using System.Collections.Generic;
using I2.Loc;
using LORVENEX.Scenarios;
using Peglin.PegMinigame;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using PixelCrushers.DialogueSystem;
using Scenarios;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal sealed partial class GameAssets
    {
        public DialogueDatabase ScenarioDialogue;
        public DialogueScriptableObjectInteractions DialogueHealth;
        public GameObject OrbInfoWidget;
        public GameObject OrbOption;
        public GameObject DamageRow;
        public GameObject DescriptionRow;
        public GameObject RewardSlot;

        /// <summary>The explanation boxes of a tooltip, for the keywords its English text names.</summary>
        public void Keywords(Transform tooltip)
        {
            GameObject box = Make.Prefab("KeywordBox", go => Ui.Text("Text", go.transform));
            KeywordDescriptionPair[] pairs =
            {
                new KeywordDescriptionPair { Keyword = "crit", DescriptionLoc = "Keywords/crit" },
                new KeywordDescriptionPair { Keyword = "refresh", DescriptionLoc = "Keywords/refresh" },
                new KeywordDescriptionPair { Keyword = "bomb", DescriptionLoc = "Keywords/bomb" }
            };
            Make.Add<TooltipKeywordDescriptions>(Ui.Panel("Keywords", tooltip), "_keywords", pairs, "_descriptionBoxPrefab", box);
        }

        partial void CreateRoomPrefabs()
        {
            // One conversation per scenario, in the order of Scenarios. The merchant's links are listed as they
            // were drawn; their destinations' priorities order them.
            ConditionPriority normal = ConditionPriority.Normal;
            ScenarioDialogue = Make.Asset<DialogueDatabase>("ScenarioDialogue", "conversations", new List<Conversation>
            {
                Conversation(1, new[] { 4, 3, 2, 1 }, ConditionPriority.High, ConditionPriority.AboveNormal, normal, ConditionPriority.Low),
                Conversation(2, new[] { 1, 2, 3, 4 }, normal, normal, normal, normal),
                Conversation(3, new[] { 1, 2, 3, 4 }, normal, normal, normal, normal)
            });
            for (int i = 0; i < Scenarios.Count; i++)
            {
                Make.Set(Scenarios[i], "dialogueDatabase", ScenarioDialogue, "conversationId", i + 1);
            }
            DialogueHealth = Make.Asset<DialogueScriptableObjectInteractions>("DialogueHealth", "relicManager", Relics, "playerHealth", PlayerHealth, "playerMaxHealth", PlayerMaxHealth);

            Make.Set(Treasure, "scenarioDoodads", new[] { Make.Prefab("TreasurePile", go => go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("treasure_pile")) });

            OrbInfoWidget = Make.Prefab("OrbInfoWidget", go =>
            {
                go.AddComponent<RectTransform>();
                Make.Add<OrbInfoWidget>(go, "_nameText", Ui.Text("OrbName", go.transform), "_damageText", Ui.Text("OrbDamage", go.transform),
                    "_critText", Ui.Text("OrbCrit", go.transform), "_descriptionText", Ui.Text("OrbDescription", go.transform));
                Keywords(go.transform);
            });
            // The orb tooltip of the upcoming orbs, as of the deck view's and the rewards' options below.
            Make.Set(OrbDisplay.GetComponentInChildren<UpcomingOrbDisplay>(true), "_orbInfoWidgetPrefab", OrbInfoWidget);
            GameObject board = MinigameBoard();
            foreach (MapDataPegMinigame minigame in PegMinigames)
            {
                Make.Set(minigame, "pegLayout", board, "bouncerPrefab", Backgrounds[0][0].BouncerPrefab);
                if (minigame is MapDataPegMinigameOrbs orbs) orbs.orbInfoWidget = OrbInfoWidget;
            }
            RewardSlot = Make.Prefab("RewardSlot", go =>
            {
                Make.Add<BoxCollider2D>(go, "isTrigger", true, "size", new Vector2(2f, 1f));
                go.AddComponent<FadeInOut>();
                Make.Add<DynamicSlotTrigger>(go, "_rewardRenderer", Make.Go("Reward", go.transform, new Vector3(0f, 1f, 0f)).AddComponent<SpriteRenderer>());
            });

            OrbOption = Make.Prefab("OrbOption", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<ButtonHandleHover>();
                Make.Add<UpgradeOption>(go, "_infoWidgetPrefab", OrbInfoWidget);
            });
            DamageRow = Make.Prefab("DamageRow", go =>
            {
                go.AddComponent<RectTransform>();
                Make.Add<UpgradeDetailsDamageIcon>(go, "_icon", Ui.Image("Icon", go.transform), "_attackIcon", Art.Sprite("attack_icon"), "_critIcon", Art.Sprite("crit_icon"),
                    "_beforeText", Ui.Text("Before", go.transform), "_afterText", Ui.Text("After", go.transform));
            });
            DescriptionRow = Make.Prefab("DescriptionRow", go =>
            {
                go.AddComponent<RectTransform>();
                // A relic's description is the after text's term.
                TMPro.TextMeshProUGUI after = Ui.Term("After", go.transform, "");
                after.gameObject.AddComponent<LocalizationParamsManager>();
                Make.Add<UpgradeDetailsDescription>(go, "_beforeText", Ui.Text("Before", go.transform), "_afterText", after);
            });
        }

        /// <summary>A conversation whose start entry (0) links to the choices; choice i (from 1) ends it and has the i-th priority.</summary>
        private static Conversation Conversation(int id, int[] links, params ConditionPriority[] priorities)
        {
            Conversation conversation = new Conversation { id = id };
            DialogueEntry start = new DialogueEntry { conversationID = id, id = 0 };
            foreach (int link in links)
            {
                start.outgoingLinks.Add(new Link { originConversationID = id, originDialogueID = 0, destinationConversationID = id, destinationDialogueID = link });
            }
            conversation.dialogueEntries.Add(start);
            for (int i = 0; i < priorities.Length; i++)
            {
                conversation.dialogueEntries.Add(new DialogueEntry { conversationID = id, id = i + 1, conditionPriority = priorities[i] });
            }
            return conversation;
        }

        /// <summary>The minigame's board: three rows of pegs between two walls, and the kill zone under the slots.</summary>
        private GameObject MinigameBoard()
        {
            return Make.Prefab("MinigameBoard", go =>
            {
                for (int i = 0; i < 12; i++)
                {
                    Place(BuildRegular, "Peg" + (i + 1), go.transform, new Vector3(-6f + (i % 4) * 4f + (i / 4 % 2) * 2f, 2f - i / 4 * 3f, 0f));
                }
                Wall("LeftWall", go.transform, -8.25f);
                Wall("RightWall", go.transform, 8.25f);
                GameObject destroyer = Make.Go("Destroyer", go.transform, new Vector3(0f, -12f, 0f));
                Make.Add<BoxCollider2D>(destroyer, "isTrigger", true, "size", new Vector2(17f, 0.5f));
                destroyer.AddComponent<Destroyer>();
            });
        }
    }
}
