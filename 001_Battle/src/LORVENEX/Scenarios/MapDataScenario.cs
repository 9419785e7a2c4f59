// A text scenario room: the conversation the TextScenario scene plays, and the prerequisites the run must meet for it to be picked.
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Worldmap;

namespace LORVENEX.Scenarios
{
    [CreateAssetMenu(fileName = "New Text Scenario", menuName = "Scenarios/TextScenario")]
    public class MapDataScenario : MapData
    {
        [Tooltip("All must hold for the scenario to be picked.")]
        public List<ScenarioPreReq> preReqs = new List<ScenarioPreReq>();
        /// <summary>
        /// GetConversation looks up conversationId in this database; with no database assigned it
        /// returns null.
        /// </summary>
        public DialogueDatabase dialogueDatabase;
        [Tooltip("Id of the conversation in the database that this scenario plays.")]
        public int conversationId;

        private const float TEN_PLUS_DAMAGE = 10f;

        /// <summary>
        /// The run's deck, set when the scenario is chosen, for the scenario's orb interactions.
        /// </summary>
        public DeckManager DeckManager { get; private set; }

        public override SceneType GetSceneType()
        {
            return SceneType.SCENARIO;
        }

        /// <summary>
        /// Stores the run's deck on the asset; until this is called the DeckManager property stays
        /// null.
        /// </summary>
        public void Init(DeckManager deckManager)
        {
            DeckManager = deckManager;
        }

        public Conversation GetConversation()
        {
            // Returns the first conversation whose id matches, skipping null entries; null when
            // there is no database or no match.
            return dialogueDatabase != null ? dialogueDatabase.conversations.Find(c => c != null && c.id == conversationId) : null;
        }

        /// <summary>
        /// True only when every entry of preReqs holds. An empty list passes, and the loop stops at
        /// the first failure; duplicate entries are simply checked again.
        /// </summary>
        public bool ValidatePreReqs(MapController mapController, DeckManager deckManager, MapNode node, float playerHealth, float playerMaxHealth)
        {
            foreach (ScenarioPreReq preReq in preReqs)
            {
                if (!IsMet(preReq, mapController, deckManager, node, playerHealth, playerMaxHealth))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsMet(ScenarioPreReq preReq, MapController mapController, DeckManager deckManager, MapNode node, float playerHealth, float playerMaxHealth)
        {
            // Orb counts come from the static DeckManager.completeDeck, not from the deckManager
            // argument. A null list counts as 0, so every orb-count prerequisite then fails.
            int deckSize = DeckManager.completeDeck?.Count ?? 0;
            switch (preReq)
            {
                // The upgradable-orb cases need both the deckManager argument and the static deck
                // list, since UpgradableOrbCount yields 0 if either is null. A deck with one
                // upgradable orb meets OneUpgradableOrb but not TwoUpgradableOrbs.
                case ScenarioPreReq.OneUpgradableOrb:
                    return UpgradableOrbCount(deckManager) >= 1;
                case ScenarioPreReq.TwoUpgradableOrbs:
                    return UpgradableOrbCount(deckManager) >= 2;
                case ScenarioPreReq.OneOrMoreOrbs:
                    return deckSize >= 1;
                case ScenarioPreReq.TwoOrMoreOrbs:
                    return deckSize >= 2;
                case ScenarioPreReq.ThreeOrMoreOrbs:
                    return deckSize >= 3;
                case ScenarioPreReq.FiveOrMoreOrbs:
                    return deckSize >= 5;
                case ScenarioPreReq.TwoOrMoreStones:
                    // Stones are counted through the deckManager argument, and only once both it
                    // and the static deck list are non-null.
                    return deckManager != null && DeckManager.completeDeck != null && deckManager.GetNumberOfStonesInDeck() >= 2;
                // With max health 50, health 38 means 12 lost, so the prerequisite is met; health
                // 41 means 9 lost, so it is not.
                case ScenarioPreReq.TenPlusDamage:
                    // The player has lost at least ten health.
                    return playerMaxHealth - playerHealth >= TEN_PLUS_DAMAGE;
                case ScenarioPreReq.PreviousBossFightsAvailable:
                    // Looks for ScenarioBossFightData on the map controller's own GameObject. A
                    // missing controller, a missing component, a null list or an empty list all
                    // fail the check.
                    ScenarioBossFightData bossFights = mapController != null ? mapController.GetComponent<ScenarioBossFightData>() : null;
                    return bossFights != null && bossFights.availableBossFights != null && bossFights.availableBossFights.Count > 0;
                case ScenarioPreReq.SecretTunnelAvailable:
                    // Met when the current node has a secret tunnel connection; a null node fails.
                    return node != null && node.secretTunnelConnection != null;
                // Any other prerequisite value counts as met.
                default:
                    return true;
            }
        }

        private static int UpgradableOrbCount(DeckManager deckManager)
        {
            return deckManager != null && DeckManager.completeDeck != null ? deckManager.GetUpgradeableOrbs().Count : 0;
        }
    }
}
