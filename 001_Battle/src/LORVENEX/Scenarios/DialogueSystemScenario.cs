// The text scenario room's driver: plays the MapDataScenario's conversation from its DialogueDatabase, offers each entry's links as
// responses, runs the reached entries' actions wired in the scene, and returns to the map.
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Relics;
using Scenarios;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;

namespace LORVENEX.Scenarios
{
    public class DialogueSystemScenario : MonoBehaviour
    {
        private const string FALLBACK_MAP_SCENE = "ForestMap";

        public static System.Action OnOrbAccepted;
        public static System.Action DialogueCurtainRemoved;

        /// <summary>
        /// What the scene shows and does for one entry of a conversation: the line shown when the
        /// entry is reached, the label of the response leading to it, and its action.
        /// </summary>
        [Serializable]
        public class ScenarioEntry
        {
            public int conversationId;
            public int entryId;
            public string responseText;
            [TextArea] public string text;
            public UnityEvent onEntered = new UnityEvent();
        }

        [Tooltip("Used when the scene is started without scenario data from the map.")]
        [SerializeField] private MapDataScenario _debugScenario;
        [SerializeField] private List<ScenarioEntry> _entries = new List<ScenarioEntry>();
        [SerializeField] private TMP_Text _mainText;
        [Tooltip("Button i calls ChooseResponse(i); each has a TMP text child for its label.")]
        [SerializeField] private Button[] _responseButtons = new Button[0];
        [Tooltip("Shown when the conversation has no more responses; calls EndScenario().")]
        [SerializeField] private GameObject _endButton;
        [SerializeField] private TextScenarioInteractions _interactions;
        [SerializeField] private float _fadeTime = 0.6f;

        private MapDataScenario _scenario;
        private Conversation _conversation;
        private readonly List<DialogueEntry> _responses = new List<DialogueEntry>();
        private bool _leaving;

        private void OnEnable()
        {
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
        }

        private void OnDisable()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        private void Start()
        {
            _scenario = StaticGameData.dataToLoad as MapDataScenario;
            if (_scenario == null)
            {
                _scenario = _debugScenario;
            }
            if (_scenario != null)
            {
                if (_scenario.background != null)
                {
                    Instantiate(_scenario.background);
                }
                if (_scenario.pegboardFrame != null)
                {
                    Instantiate(_scenario.pegboardFrame);
                }
                _conversation = _scenario.GetConversation();
            }
            CurtainFade.Fade(1f, 0f, _fadeTime, () => DialogueCurtainRemoved?.Invoke());

            if (_conversation == null || _conversation.dialogueEntries.Count == 0)
            {
                Debug.LogError("DialogueSystemScenario: no conversation to play for " + (_scenario != null ? _scenario.name : "null"));
                ShowResponses();
                return;
            }
            LinkUtility.SortOutgoingLinks(_scenario.dialogueDatabase, _conversation);
            // Entry 0 is the conversation's start entry.
            EnterEntry(_conversation.dialogueEntries.FirstOrDefault(e => e != null && e.id == 0) ?? _conversation.dialogueEntries[0]);
        }

        /// <summary>
        /// Follows the index-th link of the current entry. Ignored while a relic offer, the orb
        /// inventory or the pause menu is open.
        /// </summary>
        public void ChooseResponse(int index)
        {
            if (_leaving || index < 0 || index >= _responses.Count || TextScenarioInteractions.isOpen
                || PeglinUI.InventoryViewController.isOpen || PauseMenu.Paused)
            {
                return;
            }
            EnterEntry(_responses[index]);
        }

        /// <summary>
        /// Leaves for the map, which goes on to the current node's first child.
        /// </summary>
        public void EndScenario()
        {
            EndScenarioTowards(0);
        }

        /// <summary>
        /// Leaves for the map, which goes on to the current node's child at the index (clamped by the map).
        /// Ignored while a relic offer or an orb pick is open.
        /// </summary>
        public void EndScenarioTowards(int nextNodeIndex)
        {
            if (_leaving || TextScenarioInteractions.isOpen || PeglinUI.InventoryViewController.isOpen)
            {
                return;
            }
            _leaving = true;
            StaticGameData.dataToLoad = null;
            StaticGameData.chosenNextNodeIndex = Mathf.Max(0, nextNodeIndex);
            CurtainFade.Fade(0f, 1f, _fadeTime, () =>
            {
                SceneManager.LoadScene(string.IsNullOrEmpty(StaticGameData.activeMapScene) ? FALLBACK_MAP_SCENE : StaticGameData.activeMapScene);
            });
        }

        // Actions for the entries' events whose targets live outside this scene, or that need the
        // relic panel switched on first.

        public void OfferRelic(int rarity)
        {
            if (RelicPanelReady())
            {
                _interactions.OfferRelic((RelicRarity)rarity);
            }
        }

        public void OfferSpecificRelic(Relic relic)
        {
            if (RelicPanelReady())
            {
                _interactions.OfferSpecificRelic(relic);
            }
        }

        public void LoadBattle(bool elite)
        {
            FindMapController()?.LoadBattleFromScenario(elite);
        }

        public void LoadBossBattle()
        {
            FindMapController()?.LoadBossBattleFromScenario();
        }

        public void LoadSpecificBattle(MapDataBattle battle)
        {
            FindMapController()?.LoadSpecificBattleFromScenario(battle);
        }

        public void OrbAccepted()
        {
            OnOrbAccepted?.Invoke();
        }

        /// <summary>
        /// Shows the entry's line and its links as responses, then runs its action.
        /// </summary>
        private void EnterEntry(DialogueEntry entry)
        {
            ScenarioEntry data = FindEntryData(entry);
            if (_mainText != null && data != null && !string.IsNullOrEmpty(data.text))
            {
                _mainText.text = data.text;
            }
            _responses.Clear();
            _responses.AddRange(entry.outgoingLinks.Select(link => _scenario.dialogueDatabase.GetDialogueEntry(link)).Where(e => e != null));
            ShowResponses();
            data?.onEntered?.Invoke();
        }

        private void ShowResponses()
        {
            for (int i = 0; i < _responseButtons.Length; i++)
            {
                Button button = _responseButtons[i];
                if (button == null)
                {
                    continue;
                }
                bool shown = i < _responses.Count;
                button.gameObject.SetActive(shown);
                TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
                if (shown && label != null)
                {
                    ScenarioEntry data = FindEntryData(_responses[i]);
                    label.text = data == null ? "..." : !string.IsNullOrEmpty(data.responseText) ? data.responseText : data.text;
                }
            }
            if (_endButton != null)
            {
                _endButton.SetActive(_responses.Count == 0);
            }
        }

        private bool RelicPanelReady()
        {
            if (_interactions == null)
            {
                Debug.LogError("DialogueSystemScenario: no TextScenarioInteractions to offer the relic.");
                return false;
            }
            _interactions.gameObject.SetActive(true);
            return true;
        }

        /// <summary>
        /// The map's controller persists across scenes, so the scene cannot wire it.
        /// </summary>
        private static MapController FindMapController()
        {
            if (MapController.instance == null)
            {
                Debug.LogError("DialogueSystemScenario: no MapController to load the battle.");
                return null;
            }
            return MapController.instance;
        }

        private ScenarioEntry FindEntryData(DialogueEntry entry)
        {
            return _entries.FirstOrDefault(e => e != null && e.conversationId == _conversation.id && e.entryId == entry.id);
        }

        /// <summary>
        /// An orb given, taken, upgraded or duplicated in an orb pick counts as accepted.
        /// </summary>
        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            switch (type)
            {
                case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED:
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                case UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED:
                    OrbAccepted();
                    break;
            }
        }
    }
}
