/*
 * Runs the world map as one object that persists across scene loads. It fills each map node with
 * content, walks the player sprite between nodes, loads the scene for a chosen node, and saves or
 * restores run progress. Start either builds fresh battle and scenario pools or rebuilds them and
 * the graph position from save data, then sets up the previous and next nodes and starts the
 * intro. The intro is a chain of tween and coroutine callbacks: IntroFade, IntroCameraPan,
 * sometimes PrePanWait, PostFadeInit, StartGoblinWalk, then WalkFinished, which activates the next
 * node. Choosing a node runs ResolveNode, NodeSelected and LoadSceneFromMapData, which fills
 * StaticGameData before switching scene; OnSceneLoaded restarts the intro chain when a map scene
 * loads again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using Cruciball;
using Relics;
using ToolBox.Serialization;
using Map.MinimapView;
using Battle;
using LORVENEX.Scenarios;
using System;

namespace Worldmap
{
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Cap on easy battles handed out by ChooseRandomBattle. Once _numEasyBattles reaches 2,
        /// battles come from the random pool, or from the elite catalogue when that pool is empty.
        /// </summary>
        private const int EASY_BATTLES_PER_AREA = 2;
        /// <summary>
        /// Build index compared with StaticGameData.loadNextSceneIndex in ProceedAfterBattle. A
        /// match deletes the saves and records a cruciball victory before that scene loads.
        /// </summary>
        private const int FINAL_WIN_SCENE_INDEX = 8;
        /// <summary>
        /// Scene that ProceedAfterBattle loads when there is no positive next scene index and the
        /// victory scene override is an empty string.
        /// </summary>
        private const string FINAL_SCENE_NAME = "FinalWinScene";
        /// <summary>
        /// Suffixes appended to RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY. Saving and loading
        /// must use the same suffix for each pool, or the loader looks under a different key.
        /// </summary>
        private static readonly string EASY_BATTLES_SAVE_KEY = "EasyBattles";
        private static readonly string RANDOM_BATTLES_SAVE_KEY = "RandomBattles";
        private static readonly string SCENARIOS_SAVE_KEY = "Scenarios";
        /// <summary>
        /// The visited scenario record is read by RemoveVisitedScenariosFromPreviousMaps, which
        /// keeps scenarios already played out of the remaining pool.
        /// </summary>
        private static readonly string VISITED_SCENARIOS_SAVE_KEY = "VisitedScenarios";
        /// <summary>
        /// Set by the first Awake. Any later MapController sees it non-null and destroys itself.
        /// </summary>
        public static MapController instance = null;
        public int Act = 1;
        [Header("Scriptable Object Vars")]
        [SerializeField] private CruciballManager _cruciballManager;
        [SerializeField] private DeckManager _deckManager;
        [SerializeField] private RelicManager _relicManager;
        [SerializeField] private MapDataTreasure _treasureMapData;
        [SerializeField] private LoadMapData _loadMapData;
        /// <summary>
        /// Shared health values. Start resets both when max health is 0, and SavePlayerData and
        /// LoadPlayerData persist them.
        /// </summary>
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _playerMaxHealth;

        [Header("SceneNames")]
        public string battleSceneName = "Battle";
        public string textScenarioName = "TextScenario";
        public string treasureScenarioName = "Treasure";
        public string pegMinigameScenarioName = "PegMinigame";

        [Header("AnimationParams")]
        public float prePanWaitTime = 1f;
        public float initialCameraPanTime = 8f;
        public float preWalkWaitTime = 1.25f;
        public float postWalkWaitTime = 1f;
        public float nextLineColorTime = 1f;
        public AnimationCurve walkCurve;
        public float walkTime = 1f;
        public float fadeInTime = 0.4f;
        public float fadeOutTime = 0.8f;
        /// <summary>
        /// IntroCameraPan overwrites this with the follow point's yOffset just before PrePanWait
        /// reads it.
        /// </summary>
        private float _cameraYOffset = 0.5f; // This is only used on the first load - should match Cam Follow Point yOffset (otherwise there's a visible camera jump)
        /// <summary>
        /// Count of easy battles handed out so far. It is compared with EASY_BATTLES_PER_AREA and
        /// saved and restored with the controller data.
        /// </summary>
        private int _numEasyBattles = 0;
        
        /// <summary>
        /// Stays true until the first IntroCameraPan. It selects the long manual camera pan and
        /// makes OnSceneLoaded skip its return-to-map work, because Start handles the first entry.
        /// </summary>
        private bool _firstLoad = true;
        
        [Header("Backgrounds and Pegboard Frame")]
        public BackgroundData[] backgroundData;
        public GameObject[] battlePegboardFrame;
        public GameObject[] scenarioPegboardFrame;
        public GameObject[] pegMinigamePegboardFrame;

        /// <summary>
        /// Rooms counted in the current area by GetBackground. When it reaches the area's
        /// lengthOfRooms it resets to 0 and backgroundIndex moves on.
        /// </summary>
        private int currentRoomCount = 0;
        private int backgroundIndex = 0;

        [HideInInspector] public bool inputBlocked = false; //Added for intro, should be used to handle any player input being blocked, ie. map node highlighted on hover being disabled before camera tween
        public MapNode rootNode = null;
        /// <summary>
        /// _nextNode is the node the player walks to. _previousNode is the last node the player
        /// chose; NodeSelected sets it, and loading restores it by GameObject name.
        /// </summary>
        private MapNode _nextNode;
        private MapNode _previousNode;

        // Scenario Data
        [Header("Scenario Data")]
        [SerializeField] private List<MapDataBattle> _potentialEasyBattles;
        [SerializeField] private List<MapDataBattle> _potentialRandomBattles;
        [SerializeField] private List<MapDataBattle> _potentialEliteBattles;
        [SerializeField] private List<MapDataScenario> _potentialRandomScenarios;
        /// <summary>
        /// Scenarios already played, saved under VISITED_SCENARIOS_SAVE_KEY so later maps can leave
        /// them out of the remaining pool.
        /// </summary>
        [SerializeField] private List<MapDataScenario> _visitedScenarios;
        [SerializeField] private List<MapDataPegMinigame> _potentialPegMinigameScenarios;
        /// <summary>
        /// Read only in the random scenario case of GetMapDataByName.
        /// </summary>
        public bool allowRepeatScenarios = false;
        /// <summary>
        /// Working pools drawn from during generation. The _potential lists are the catalogues that
        /// saved names are matched against in FindMapsAndPopulate.
        /// </summary>
        private List<MapDataBattle> _remainingEasyBattles;
        private List<MapDataBattle> _remainingRandomBattles;
        private List<MapDataScenario> _remainingRandomScenarios;

        private GameObject _player = null;
        /// <summary>
        /// Recorded in Awake. PrePanWait uses its y as the full length of the intro camera pan.
        /// </summary>
        private Vector3 _playerInitialPosition = new Vector3();
        private Vector3 _playerDefaultScale;
        private CameraFollowPoint _cameraFollowPoint = null;

        // Node variables
        private MapNode[] _nodes;

        // references to things we'll need a lot
        private string _activeMapScene;

        private void Awake()
        {
            // If an instance already exists, this object is a duplicate. The surviving instance
            // re-enables its first child, which OnSceneLoaded hides in non-map scenes, and this
            // copy is destroyed.
            if (instance != null)
            {
                instance.transform.GetChild(0).gameObject.SetActive(true); // Do this to make sure we always have a player in this scene, found as child of MapController
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(this);
                // Only the first instance captures the player, its start position and scale, and
                // the node list.
                _player = GameObject.FindGameObjectWithTag("Player");
                _playerInitialPosition = _player.transform.position;
                _playerDefaultScale = _player.transform.localScale;
                _nodes = FindObjectsOfType<MapNode>();
            }

            if(_playerHealth == null)
            {
                Debug.LogError("MapController::Player health ScriptableObject is null");
            }

            if (_playerMaxHealth == null)
            {
                Debug.LogError("MapController::Player max health ScriptableObject is null");
            }

            // Kept as the scene a battle started from a scenario returns to, through
            // battleVictorySceneOverride.
            _activeMapScene = SceneManager.GetActiveScene().name;
        }

        private void OnEnable()
        {
            // Paired with the unsubscriptions in OnDisable. SaveData runs every time SaveManager
            // raises OnSaveRequested.
            SceneManager.sceneLoaded += OnSceneLoaded;
            SaveManager.OnSaveRequested += SaveData;
        }

        void Start()
        {
            _cameraFollowPoint = GetComponent<CameraFollowPoint>();
            // firstTime is true when neither NewGame nor ContinueGame is set. That case takes the
            // new-game path and also drops scenarios found in the saved visited list.
            bool firstTime = !_loadMapData.NewGame && !_loadMapData.ContinueGame;
            if (_loadMapData.NewGame || firstTime)
            {
                _firstLoad = true;
                CreateMapDataLists();
                // Marks the root as the reachable node for a fresh map.
                rootNode.SetActiveState(RoomState.NEXT, true, true);
                ChestScenarioController.bombChestsOpened = 0;

                // Health is reset only while max health is still 0, so non-zero values already
                // held by the health variables are kept.
                if (_playerMaxHealth.Value == 0)
                {
                    _playerHealth.Reset();
                    _playerMaxHealth.Reset();
                }

                if (firstTime)
                {
                    // if we have a New Save File but we're in the First Act, we need to check the visited Scenario list
                    RemoveVisitedScenariosFromPreviousMaps();
                }
            }
            else if (_loadMapData.ContinueGame)
            {
                // Continue path: it restores controller, relic, player, scenario pool, deck and
                // cruciball data, then asks SaveManager to load and lets each node restore its own
                // state.
                MapControllerSaveData mapControllerSaveData = (MapControllerSaveData)DataSerializer.Load<SaveObjectData>(MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY);
                if (mapControllerSaveData != null)
                {
                    RebuildDataFromMapControllerSave(mapControllerSaveData);
                    SaveManager.RequestLoad();
                    foreach (MapNode node in _nodes)
                    {
                        node.LoadNode();
                    }
                }
                else
                {
                    // With no saved controller record, the map restarts from the root, while the
                    // pools stay as they were.
                    Debug.LogError("MapController::Start(): Attempted to load saved data but there was none. Starting the scene from the top.");
                    rootNode.SetActiveState(RoomState.NEXT, true, true);
                    _firstLoad = true;
                }
            }

            // Runs on every path. While _previousNode is still null, it only generates content for
            // the root node.
            SetUpPreviousAndNextNodes();
            // A continued game is not re-saved here because its data was just read. New and
            // first-time starts write an initial save covering the controller and every node.
            if (!_loadMapData.ContinueGame)
            {
                SaveManager.RequestSave();
                foreach (MapNode node in _nodes)
                {
                    node.SaveNode();
                }
            }

            IntroFade();
            // Both flags are cleared so later scene loads are not treated as a new game or a
            // continue.
            _loadMapData.NewGame = false;
            _loadMapData.ContinueGame = false;
        }


        /// <summary>
        /// Reads the saved visited names, resolves them against _potentialRandomScenarios, and
        /// removes those scenarios from _remainingRandomScenarios. Matches are collected first and
        /// removed in a second loop, because removing from the list being enumerated would throw.
        /// Without a saved record, _visitedScenarios starts empty and the remaining pool is
        /// untouched.
        /// </summary>
        private void RemoveVisitedScenariosFromPreviousMaps()
        {
            RemainingNodesSaveData visitedScenarios = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + VISITED_SCENARIOS_SAVE_KEY);
            
            // this Should only be hit if we're starting a new game without starting game 1 first from the beginning
            if (visitedScenarios == null)
            {
                _visitedScenarios = new List<MapDataScenario>();
                return;
            }

            _visitedScenarios = FindMapsAndPopulate(_potentialRandomScenarios, visitedScenarios.MapNameList);
            List<MapDataScenario> result = new List<MapDataScenario>();
            foreach (var scenario in _remainingRandomScenarios)
            {
                if (_visitedScenarios.Contains(scenario))
                {
                    result.Add(scenario);
                }
            }
            foreach (var resScenario in result)
            {
                _remainingRandomScenarios.Remove(resScenario);
            }
        }

        /// <summary>
        /// Used when we're continuing a save and we need to populate the data
        /// </summary>
        private void RebuildDataFromMapControllerSave(MapControllerSaveData mapControllerSaveData)
        {
            // Each subsystem reads its own saved record. A missing player record is only logged by
            // LoadPlayerData, which leaves health as it was.
            LoadMapControllerData(mapControllerSaveData);
            _relicManager.LoadRelicData();
            PlayerHealthController.PlayerStatsSaveData playerStats = (PlayerHealthController.PlayerStatsSaveData)DataSerializer.Load<SaveObjectData>(PlayerHealthController.PlayerStatsSaveData.KEY);
            LoadPlayerData(playerStats);
            RebuildScenarioData();
            _deckManager.LoadDeckData();
            _cruciballManager.LoadCruciballData();
        }

        /// <summary>
        /// Used when we're continuing a save and we need to populate our lists of map data objects
        /// </summary>
        private void RebuildScenarioData()
        {
            // populate remaining lists with save data
            RemainingNodesSaveData easyBattles = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + EASY_BATTLES_SAVE_KEY);
            RemainingNodesSaveData randomBattles = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + RANDOM_BATTLES_SAVE_KEY);
            RemainingNodesSaveData scenarios = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + SCENARIOS_SAVE_KEY);
            // Each record carries its own MapType, which picks the pool it fills. Visited
            // scenarios are then removed again from the rebuilt scenario pool.
            LoadRemaningScenarios(new RemainingNodesSaveData[] { easyBattles, randomBattles, scenarios });
            RemoveVisitedScenariosFromPreviousMaps();
        }

        /// <summary>
        /// Builds and populates our Map Data lists in the case that we're starting a new game
        /// </summary>
        private void CreateMapDataLists()
        {
            // These are copies, so drawing from the remaining pools does not shrink the serialized
            // catalogues.
            _remainingEasyBattles = new List<MapDataBattle>(_potentialEasyBattles);
            _remainingRandomBattles = new List<MapDataBattle>(_potentialRandomBattles);
            _remainingRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios);
        }

        /// <summary>
        /// Replaces one remaining pool with the catalogue entries named in the saved list. Elite
        /// and other types have no remaining pool; they are only logged.
        /// </summary>
        private void PopulateRemainingMapDataFromSave(List<string> maps, MapDataType type)
        {
            switch (type)
            {
                case MapDataType.EASY_BATTLE:
                   _remainingEasyBattles = FindMapsAndPopulate(_potentialEasyBattles, maps);
                    break;
                case MapDataType.RANDOM_BATTLE:
                    _remainingRandomBattles = FindMapsAndPopulate(_potentialRandomBattles, maps);
                    break;
                case MapDataType.RANDOM_SCENARIO:
                    _remainingRandomScenarios = FindMapsAndPopulate(_potentialRandomScenarios, maps);
                    PrintRemainingScenarios();
                    break;
                default:
                    Debug.LogError($"Requested populate {type} but we don't have any lists for that");
                    break;
            }
        }

        /// <summary>
        /// Search for our MapData objects by name and add them to a list
        /// </summary>
        private List<T> FindMapsAndPopulate<T>(List<T> mapDataList, List<string> mapNames) where T : MapData
        {
            // The result follows the order of mapNames, not the catalogue. A name with no match is
            // dropped, and a name listed twice adds its entry twice. Example: names [B, A] over
            // catalogue [A, B, C] gives [B, A].
            List<T> mapList = new List<T>();
            foreach(string mapname in mapNames)
            {
                foreach(T data in mapDataList)
                {
                    if(data.name == mapname)
                    {
                        mapList.Add(data);
                    }
                }
            }
            return mapList;
        }

        /// <summary>
        /// Inverse of FindMapsAndPopulate: it stores asset names so the save holds strings, not
        /// object references.
        /// </summary>
        private List<string> GetMapNames<T>(List<T> mapDataList) where T : MapData
        {
            List<string> mapNames = new List<string>();
            
            foreach(var mapData in mapDataList)
            {
                mapNames.Add(mapData.name);
            }

            return mapNames;
        }


        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.isLoaded)
            {
                // Only scenes whose name contains "Map" count as map scenes. Every other scene
                // hides the player child and stops the camera following it.
                if (scene.name.Contains("Map"))
                {
                    inputBlocked = true;
                    // On the first map load, Start has already set up the nodes and the intro, so
                    // this block runs only when returning to the map.
                    if (!_firstLoad)
                    {
                        StaticGameData.loadNextSceneIndex = -1; //Reset this value
                        GetComponent<MapPreviewOpenClose>()?.CloseMapUI();
                        // Moves the camera to the player's x and y, keeping the camera's own z, so
                        // the fade-in does not show a pan from the old position.
                        Vector3 playerPos = _player.transform.position;
                        playerPos.z = Camera.main.transform.position.z;
                        Camera.main.transform.position = playerPos;
                        _cameraFollowPoint.enabled = true;
                        SetUpPreviousAndNextNodes();
                        IntroFade();
                        // Every return to the map writes a save, so progress is stored after each
                        // node's scene ends.
                        SaveManager.RequestSave();
                        foreach (MapNode node in _nodes)
                        {
                            node.SaveNode();
                        }
                    }
                }
                else
                {
                    // we're not in a map scene, so we need to hide this map controller until we are
                    // this is because we drag/drop our connected maps into each scene to put them into a single MapController
                    gameObject.transform.GetChild(0).gameObject.SetActive(false);
                    _cameraFollowPoint.enabled = false;
                }
            }
        }

        /// <summary>
        /// Helper to set up the states of our graph and populate next/previous nodes.
        /// </summary>
        private void SetUpPreviousAndNextNodes()
        {
            // With a previous node, the next node is the chosen child, clamped to the last child
            // index; for example, 2 children and chosenNextNodeIndex 3 gives index 1. A
            // specificNodeOverride replaces the child choice entirely.
            if (_previousNode != null)
            {
                if(StaticGameData.specificNodeOverride == null)
                {
                    int minIndex = Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex); // this should only be hit when we're loading a save file and we don't know the correct index
                    _nextNode = _previousNode.ChildNodes[minIndex];
                }
                else
                {
                    _nextNode = StaticGameData.specificNodeOverride;
                }
                
                _previousNode.SetActiveState(RoomState.PREVIOUS, true, false);
                _nextNode.SetActiveState(RoomState.NEXT, true, false);

                // if we're hopping, populate the map data for the node here so we can show a preview of the next node on the previous node
                _nextNode.GenerateMapData();
            }
            else
            {
                // At the start of the map, the root gets its content instead. PostFadeInit later
                // makes the root the walk target.
                rootNode.GenerateMapData();
            }
        }

        void IntroFade()
        {
            if(_previousNode != null)
            {
                // Puts the player on the node it last chose, so the walk starts there.
                _player.transform.position = _previousNode.transform.position;
            }
            // Without a Curtain Image, the code goes straight to the camera pan. Otherwise the
            // curtain fades from opaque to clear over fadeInTime with the pause menu blocked, and
            // IntroCameraPan runs when the tween completes.
            Image blackFade = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            if (blackFade == null)
            {
                IntroCameraPan();
                return;
            }

            PauseMenu.PauseBlock = true;
            blackFade.DOFade(0, fadeInTime).From(1).onComplete += IntroCameraPan;
        }

        void IntroCameraPan()
        {
            // Unblocks the pause menu that IntroFade blocked.
            PauseMenu.PauseBlock = false;
            // Only the first load disables the follow point and pans the camera by tween. Later
            // loads go straight to PostFadeInit.
            if (_firstLoad)
            {
                _firstLoad = false;
                _cameraFollowPoint.enabled = false;
                _cameraYOffset = _cameraFollowPoint.yOffset;
                StartCoroutine(PrePanWait());
            }
            else
            {
                PostFadeInit();
            }
        }

        System.Collections.IEnumerator PrePanWait()
        {
            yield return new WaitForSeconds(prePanWaitTime);
            Vector3 destination = _player.transform.position;
            destination.y += _cameraYOffset;
            destination.z = Camera.main.transform.position.z;
            float yInitial = Camera.main.transform.position.y;
            // Pan time scales with the distance to travel relative to the player's start height,
            // with a floor of 20 percent. Example: camera y 0, start y 10, destination y 5 gives a
            // ratio of 0.5, so with 8 the pan takes 4 s. A destination at or below the camera
            // gives 0, and the floor makes the pan 1.6 s.
            float maxDistance = _playerInitialPosition.y - yInitial;
            float currentDistance = destination.y - yInitial;
            if (currentDistance < 0)
            {
                currentDistance = 0;
            }
            float panTime = initialCameraPanTime *  Mathf.Max(0.2f, currentDistance / maxDistance);
            Camera.main.transform.DOMove(destination, panTime).SetEase(Ease.InOutSine).onComplete += PostFadeInit;
        }

        void PostFadeInit()
        {
            if(_previousNode != null) // only does this if we're not on the first node (root)
            {
                // Branch lines are animated only when the previous node offered a choice. The
                // index is clamped the same way as in SetUpPreviousAndNextNodes.
                if(_previousNode.ChildNodes.Length > 1)
                {
                    int choiceIndex = Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
                    _previousNode.AnimateNextLine(choiceIndex, nextLineColorTime);
                }
            }
            else
            {
                _nextNode = rootNode;
            }
            // Re-enables camera following, which IntroCameraPan turns off on the first load.
            GetComponent<CameraFollowPoint>().enabled = true;
            StartCoroutine(StartGoblinWalk());
        }

        System.Collections.IEnumerator StartGoblinWalk()
        {
            yield return new WaitForSeconds(preWalkWaitTime);
            // With a specificNodeOverride, the player shrinks to zero and SecretTunnelMovement
            // moves it. Otherwise the sprite flips when the target lies to the left, and the
            // player walks with the moving animation along walkCurve.
            if(StaticGameData.specificNodeOverride != null)
            {
                _player.transform.DOScale(Vector3.zero, 0.3f).onComplete += SecretTunnelMovement;
            }
            else
            {
                _player.GetComponent<SpriteRenderer>().flipX = (_nextNode.transform.position.x < _player.transform.position.x);
                _player.GetComponent<Animator>().SetBool("moving", true);
                _player.transform.DOMove(_nextNode.transform.position, walkTime).SetEase(walkCurve).onComplete += WalkFinished;
            }
           
        }

        private void SecretTunnelMovement()
        {
     
            // Moves the shrunken player with the default ease; WalkFinished then restores its
            // scale.
            _player.transform.DOMove(_nextNode.transform.position, walkTime).onComplete += WalkFinished;
            
        }

        void WalkFinished()
        {
            if(StaticGameData.specificNodeOverride != null)
            {
                _player.transform.DOScale(_playerDefaultScale, 0.3f);
                // Clearing the override makes the next SetUpPreviousAndNextNodes use the normal
                // child choice again.
                StaticGameData.specificNodeOverride = null;
            }
            // Ends the intro chain by activating the node the player reached.
            _nextNode.ActivateNode();
        }

        public void ResolveNode(MapNode node)
        {
            if(node.MapData is MapDataScenario scenarioData)
            {
                // Scenario data is initialised with the deck before the fade and scene load begin.
                scenarioData.Init(_deckManager);
            }
            StartCoroutine(NodeSelected(node));
        }

        System.Collections.IEnumerator NodeSelected(MapNode node)
        {
            // Stops the walk animation and waits, then fades the curtain in by hand with input and
            // the pause menu blocked.
            _player.GetComponent<Animator>().SetBool("moving", false);
            yield return new WaitForSeconds(postWalkWaitTime);

            Image fadePanel = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();

            inputBlocked = true;
            float elapsed = 0;
            Color initialColor = fadePanel.color;
            initialColor.a = 0;
            Color finalColor = fadePanel.color;
            finalColor.a = 1;
            fadePanel.color = initialColor;
            fadePanel.enabled = true;
            PauseMenu.PauseBlock = true;
            // Each step sets alpha to elapsed divided by fadeOutTime and waits for the end of the
            // frame, until elapsed passes fadeOutTime.
            while (elapsed <= fadeOutTime)
            {
                fadePanel.color = Color.Lerp(initialColor, finalColor, elapsed / fadeOutTime);
                elapsed += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            PauseMenu.PauseBlock = false;
            if (_previousNode != null) //Only traverse the last node IF it isn't the root node.
            {
                _previousNode.SetActiveState(RoomState.TRAVERSED, true, false);
            }

            // The chosen node becomes _previousNode before the load. LoadSceneFromMapData then
            // records it as StaticGameData.currentNode, and the next save names it.
            _previousNode = node;

            LoadSceneFromMapData(node.MapData);
        }

        /// <summary>
        /// Looks up a node's data by asset name in the catalogue for its type. Easy and random
        /// battles are removed unless ignoreRemove is set. Scenarios stay only when repeats are
        /// allowed and ignoreRemove is set. Elite and peg minigame entries are never removed.
        /// Treasure ignores the name. A failed lookup logs an error and returns null.
        /// </summary>
        public MapData GetMapDataByName(string mapDataName, MapDataType type)
        {
            MapData dataToLoad = null;
            switch (type)
            {
                case MapDataType.EASY_BATTLE:
                    dataToLoad = _potentialEasyBattles.Find(x => x.name.Equals(mapDataName));
                    if(dataToLoad != null && !dataToLoad.ignoreRemove)
                    {
                        _potentialEasyBattles.Remove(dataToLoad as MapDataBattle);
                    }
                    break;
                case MapDataType.ELITE_BATTLE:
                    dataToLoad = _potentialEliteBattles.Find(x => x.name.Equals(mapDataName));
                    break;
                case MapDataType.RANDOM_BATTLE:
                    dataToLoad = _potentialRandomBattles.Find(x => x.name.Equals(mapDataName));
                    if (dataToLoad != null && !dataToLoad.ignoreRemove)
                    {
                        _potentialRandomBattles.Remove(dataToLoad as MapDataBattle);
                    }
                    break;
                case MapDataType.RANDOM_SCENARIO:
                    dataToLoad = _potentialRandomScenarios.Find(x => x.name.Equals(mapDataName));
                    if (dataToLoad != null)
                    {
                        // if we allow scenarios to repeat and the data to load doesn't allow to repeat, remove it so it doesn't show again in the future
                        if(!allowRepeatScenarios || !dataToLoad.ignoreRemove)
                        {
                            _potentialRandomScenarios.Remove(dataToLoad as MapDataScenario);
                        }
                    }
                    break;
                case MapDataType.TREASURE:
                    _treasureMapData.background = GetBackgroundNoTick();
                    dataToLoad = _treasureMapData;
                    break;
                case MapDataType.PEG_MINIGAME:
                    dataToLoad = _potentialPegMinigameScenarios.Find(x => x.name.Equals(mapDataName));
                    break;
                default:
                    Debug.LogError("Unknown MapDataType when loading data!");
                    break;
            }

            if (dataToLoad == null)
            {
                Debug.LogError("Did not find MapData by name: " + mapDataName);
            }
            return dataToLoad;
        }

        public void AssignTreasureDataToStatic()
        {
            // Gives the shared treasure data the current area's background and scenario frame
            // without advancing the room count, then hands it to StaticGameData.
            _treasureMapData.background = GetBackgroundNoTick();
            _treasureMapData.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
            StaticGameData.dataToLoad = _treasureMapData;
        }

        private (MapData, MapDataType) AttemptGetTextScenario(MapNode node)
        {
            MapData scenarioData = null;
            // Spin our scenrio data so we don't get stuck finding ones that don't reach our prerequirements
            int numTriedDataObjects = 0;
            // Starts at a random index and tries each remaining scenario once, wrapping to 0,
            // until one passes ValidatePreReqs; with 4 scenarios and start 2 it tries 2, 3, 0, 1.
            // The first to pass is initialised, moved from the remaining pool to the visited list
            // and returned. If none pass, or the pool is empty, the data is null.
            int index = UnityEngine.Random.Range(0, _remainingRandomScenarios.Count);
            while (_remainingRandomScenarios.Count > numTriedDataObjects)
            {
                scenarioData = _remainingRandomScenarios[index];
                MapDataScenario test = scenarioData as MapDataScenario;
                test.background = GetBackgroundNoTick();
                if (test != null && test.ValidatePreReqs(this, _deckManager, node, _playerHealth.Value, _playerMaxHealth.Value))
                {
                    test.Init(_deckManager);
                    _remainingRandomScenarios.Remove(test);
                    _visitedScenarios.Add(test);
                    Debug.Log($"Adding {test.name} to visited scenarios");
                    PrintRemainingScenarios();
                    break;
                }
                Debug.Log($"Prerequisite missed for {test.name}");
                scenarioData = null;
                index++;
                numTriedDataObjects++;
                if (index >= _remainingRandomScenarios.Count)
                {
                    index = 0;
                }
            }

            return (scenarioData, MapDataType.RANDOM_SCENARIO);
        }

        private (MapData, MapDataType) GetPegMinigameScenario()
        {
            // Peg minigames are drawn from the catalogue without removal, so they can repeat. The
            // bouncer prefab comes from the current area.
            var pegMapData = _potentialPegMinigameScenarios[UnityEngine.Random.Range(0, _potentialPegMinigameScenarios.Count)];
            pegMapData.background = GetBackgroundNoTick();
            pegMapData.bouncerPrefab = backgroundData[backgroundIndex].BouncerPrefab;
            return (pegMapData, MapDataType.PEG_MINIGAME);
        }
        #region Scenario Data Ticking

        /// <summary>
        /// Fills a node's MapData and MapDataType from its RoomType. A scenario room falls back to
        /// GetRandomScenario when no text scenario passes its prerequisites, and any other room
        /// type goes through GetRandomScenario.
        /// </summary>
        public void GenerateRandomMapData(MapNode node)
        {
            MapData randomData;
            MapDataType randomDataType;

            switch (node.RoomType)
            {
                // Regular battles - can be either easy or random
                case RoomType.BATTLE:
                    (randomData, randomDataType) = ChooseRandomBattle();
                    break;
                case RoomType.MINI_BOSS:
                    (randomData, randomDataType) = ChooseRandomMiniboss();
                    break;
                case RoomType.SCENARIO:
                    (randomData, randomDataType) = AttemptGetTextScenario(node);
                    if (randomData == null)
                    {
                        (randomData, randomDataType) = GetRandomScenario(node);
                    }
                    break;
                case RoomType.TREASURE:
                    _treasureMapData.background = GetBackgroundNoTick();
                    randomData = _treasureMapData;
                    randomDataType = MapDataType.TREASURE;
                    break;
                case RoomType.PEG_MINIGAME:
                    (randomData, randomDataType) = GetPegMinigameScenario();
                    break;
                default: // Should only be hit by Unknown
                    (randomData, randomDataType) = GetRandomScenario(node);
                    break;
            }

            // A MapDataType of 0 counts as invalid here. The node still receives whatever was
            // produced after the error is logged.
            if (randomData == null || randomDataType == 0)
            {
                Debug.LogError("Attempted to generate Unknown or bad map data type");
            }

            node.MapData = randomData;
            node.MapDataType = randomDataType;
        }

        /// <summary>
        /// One uniform roll is split into cumulative bands: chest, text scenario, elite, then
        /// ordinary battle. The elite chance is taken half from each of the first two bands.
        /// Example: elite chance 0.1 gives chest below 0.015, scenario below 0.49, elite below
        /// 0.59, and a battle otherwise.
        /// </summary>
        private (MapData, MapDataType) GetRandomScenario(MapNode node)
        {
            // chances of certain choices
            float textChestChance = 0.065f;
            float textScenarioChance = 0.525f;
            float eliteChance = node.canBeMiniboss ? _cruciballManager.GetUnknownMapEliteChance() : 0; // we use _cruciball here as it's a percentage chance, not a distance to travel over the current chance
            textChestChance -= eliteChance / 2;
            textScenarioChance -= eliteChance / 2;

            // roll Unknown type
            var lorvenex = UnityEngine.Random.value;
            if (lorvenex < textChestChance)
            {
                _treasureMapData.background = GetBackgroundNoTick();
                return (_treasureMapData, MapDataType.TREASURE);
            }

            // if we didn't pull chest, roll more granular weight to scenario or battle
            if(lorvenex < textScenarioChance + textChestChance && _remainingRandomScenarios.Count > 0)
            {
                // If the roll lands in the scenario band but no remaining scenario passes, the
                // same roll is then checked against the elite band, and otherwise becomes a
                // battle.
                var scenario = AttemptGetTextScenario(node);
                if(scenario.Item1 != null)
                {
                    return scenario;
                }
            }


            if(lorvenex < eliteChance + textScenarioChance + textChestChance)
            {
                return ChooseRandomMiniboss();
            }    

            return ChooseRandomBattle();
        }

        private (MapDataBattle, MapDataType) ChooseRandomBattle()
        {
            MapDataBattle randomMap = null;
            // Easy battles come first until EASY_BATTLES_PER_AREA have been handed out, then
            // random battles. When both pools are empty, an elite is returned. Entries with
            // ignoreRemove stay in their pool and can repeat, and GetBackground counts each pick
            // as a room.
            if (_numEasyBattles < EASY_BATTLES_PER_AREA && _remainingEasyBattles.Count > 0)
            {
                _numEasyBattles++;
                randomMap = _remainingEasyBattles[UnityEngine.Random.Range(0, _remainingEasyBattles.Count)];
                if (!randomMap.ignoreRemove)
                {
                    _remainingEasyBattles.Remove(randomMap);
                }
                randomMap.background = GetBackground();
                return (randomMap, MapDataType.EASY_BATTLE);
            }
            else if (_remainingRandomBattles.Count > 0)
            {
                randomMap = _remainingRandomBattles[UnityEngine.Random.Range(0, _remainingRandomBattles.Count)];
                if (!randomMap.ignoreRemove)
                {
                    _remainingRandomBattles.Remove(randomMap);
                }
                randomMap.background = GetBackground();
                return (randomMap, MapDataType.RANDOM_BATTLE);
            }

            return ChooseRandomMiniboss();
        }

        private (MapDataBattle, MapDataType) ChooseRandomMiniboss()
        {
            // Elites are drawn from the catalogue without removal, and each draw counts as a room
            // in the current area.
            MapDataBattle randomMapData = _potentialEliteBattles[UnityEngine.Random.Range(0, _potentialEliteBattles.Count)];
            randomMapData.background = GetBackground();
            return (randomMapData, MapDataType.ELITE_BATTLE);
        }

        // Called on mini elite and aura elite defeats, so we can shuffle up our scenarios
        public void LoadBattleFromScenario(bool elite=false)
        {
            (MapDataBattle, MapDataType) battleOption;
            // Both paths draw from the same pools as map generation. The victory override makes
            // ProceedAfterBattle return to this map scene after the battle.
            if(!elite)
            {
                battleOption = ChooseRandomBattle();
            }
            else
            {
                battleOption = ChooseRandomMiniboss();
            }
            MapDataBattle mapData = battleOption.Item1;
            StaticGameData.battleVictorySceneOverride = _activeMapScene;
            LoadSceneFromMapData(mapData);
        }

        // Called only for the secret boss battle for now, we should shift this to some sort of overworld-specific monobehavior later
        public void LoadBossBattleFromScenario()
        {
            // Boss fights come from a ScenarioBossFightData component on this object; without one,
            // the request is logged and ignored. relicRarityOverride asks for a rare relic reward.
            ScenarioBossFightData bossFightData = GetComponent<ScenarioBossFightData>();
            if(bossFightData == null)
            {
                Debug.LogWarning("No ScenarioBossFightData found on MapController when requested by a Scenario.");
                return;
            }
            StaticGameData.battleVictorySceneOverride = _activeMapScene;
            StaticGameData.relicRarityOverride = RelicRarity.RARE;
            LoadSceneFromMapData(bossFightData.availableBossFights[UnityEngine.Random.Range(0, bossFightData.availableBossFights.Count)]);
        }

        public void LoadSpecificBattleFromScenario(MapDataBattle battle)
        {
            // Returns to this map scene after the battle, like the other scenario-started battles.
            StaticGameData.battleVictorySceneOverride = _activeMapScene;
            LoadSceneFromMapData(battle);
        }

        private void LoadSceneFromMapData(MapData data)
        {
            // Null data is replaced with a random battle, so a scene still loads.
            if (data == null)
            {
                Debug.LogWarning("Data is null before load, something is wrong.");
                (MapDataBattle, MapDataType) battleOption = ChooseRandomBattle();
                data = battleOption.Item1;
            }

            // These static fields tell the next scene which node and data it is running and which
            // map scene it came from.
            StaticGameData.currentNode = _previousNode;
            StaticGameData.dataToLoad = data;
            StaticGameData.activeMapScene = SceneManager.GetActiveScene().name;

            // Set the pegboard frames
            switch (StaticGameData.dataToLoad)
            {
                // Each case calls GetBackground once, so every load counts as one room in the
                // current area. Anything other than a battle or peg minigame uses the scenario
                // frame.
                case MapDataBattle battle:
                    battle.background = GetBackground();
                    battle.pegboardFrame = battlePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
                case MapDataPegMinigame pegMinigame:
                    pegMinigame.background = GetBackground();
                    pegMinigame.pegboardFrame = pegMinigamePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
                default:
                    data.background = GetBackground();
                    data.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
            }

            // This assumes currentNode is set, which needs _previousNode to be non-null. Each time a
            // boss room is loaded, the persisted boss streak goes up by one.
            if (StaticGameData.currentNode.RoomType == RoomType.BOSS)
            {
                StaticGameData.hasReachedBoss = true;
                int points = PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
                points++;
                PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, points);
            }

            // Any non-empty scene override loads the battle scene, whatever the data's scene type.
            string sceneOverride = data.GetSceneOverride();
            if (sceneOverride != null && sceneOverride != "")
            {
                SceneManager.LoadScene(battleSceneName);
                return;
            }

            // An unmapped scene type only logs a warning, and no scene is loaded.
            switch (data.GetSceneType())
            {
                case SceneType.BATTLE:
                    SceneManager.LoadScene(battleSceneName);
                    break;
                case SceneType.SCENARIO:
                    SceneManager.LoadScene(textScenarioName);
                    break;
                case SceneType.TREASURE:
                    SceneManager.LoadScene(treasureScenarioName);
                    break;
                case SceneType.PEG_MINIGAME:
                    SceneManager.LoadScene(pegMinigameScenarioName);
                    break;
                default:
                    Debug.LogWarning("MAPDATA SCENETYPE NOT MAPPED IN MAP CONTROLLER! " + data.GetSceneType());
                    break;
            }
        }

        /// <summary>
        /// Advances the area counters and returns the area's background. When lengthOfRooms is
        /// positive, the count has reached it and a later area exists, it moves to the next area
        /// and resets the count; otherwise it adds one. Example: lengthOfRooms 3 from count 0 gives
        /// 1, 2, 3, and the fourth call moves on. The last area never advances.
        /// </summary>
        private GameObject GetBackground()
        {
            if(backgroundData == null)
            {
                return null;
            }
            var roomsPerArea = backgroundData[backgroundIndex].lengthOfRooms;
            if (roomsPerArea > 0 && currentRoomCount >= roomsPerArea && backgroundIndex < backgroundData.Length - 1)
            {
                currentRoomCount = 0;
                backgroundIndex++;
            }
            else
            {
                currentRoomCount++;
            }
            return backgroundData[backgroundIndex].Background;
        }

        private GameObject GetBackgroundNoTick()
        {
            if (backgroundData == null)
            {
                return null;
            }
            // The same lookup without touching the counters, used where content is previewed or
            // assigned without using up a room.
            return backgroundData[backgroundIndex].Background;
        }
        #endregion

        #region Save Data

        /// <summary>
        /// Saves MapController-specific scene data. Called in OnSaveRequest.
        /// </summary>
        private void SaveData()
        {
            // Each subsystem writes its record first, and SaveManager.Instance.SaveFile is called
            // last.
            SaveMapControllerData();
            SavePlayerData();
            SaveRemainingNodesData();
            _deckManager.SaveDeckData();
            _relicManager.SaveRelicData();
            _cruciballManager.SaveCruciballData();
            SaveManager.Instance.SaveFile();
        }


        /// <summary>
        /// Builds and saves our MapController data in the event that we're starting a game from a saved file
        /// </summary>
        private void SaveMapControllerData()
        {
            // The previous node is stored by GameObject name, which LoadMapControllerData resolves
            // with GameObject.Find, so node names need to be unique. The root uses the
            // STARTING_NODE marker.
            string nodeName;
            if(_previousNode != null)
            {
                nodeName = _previousNode.gameObject.name;
            }
            else
            {
                nodeName = MapControllerSaveData.STARTING_NODE;
            }
            MapControllerSaveData mapControllerSaveData = new MapControllerSaveData(
                SceneManager.GetActiveScene().name,
                nodeName,
                StaticGameData.chosenNextNodeIndex,
                backgroundIndex,
                currentRoomCount,
                ChestScenarioController.bombChestsOpened,
                _numEasyBattles
                );
            mapControllerSaveData.Save();
        }
        private void SavePlayerData()
        {
            PlayerHealthController.PlayerStatsSaveData player = new PlayerHealthController.PlayerStatsSaveData(_playerHealth.Value, _playerMaxHealth.Value);
            player.Save();
        }

        /// <summary>
        /// Saves our remaining scenarios in the event that we're transitioning to the next scene - no need to save again after loading a file
        /// </summary>
        private void SaveRemainingNodesData()
        {
            // One record per pool, each under its own suffix and holding asset names. The visited
            // record is read by RemoveVisitedScenariosFromPreviousMaps, not by
            // RebuildScenarioData's loop.
            RemainingNodesSaveData easyBattlesData = new RemainingNodesSaveData(EASY_BATTLES_SAVE_KEY, GetMapNames(_remainingEasyBattles), MapDataType.EASY_BATTLE);
            RemainingNodesSaveData randomBattlesData = new RemainingNodesSaveData(RANDOM_BATTLES_SAVE_KEY, GetMapNames(_remainingRandomBattles), MapDataType.RANDOM_BATTLE);
            RemainingNodesSaveData scenarioData = new RemainingNodesSaveData(SCENARIOS_SAVE_KEY, GetMapNames(_remainingRandomScenarios), MapDataType.RANDOM_SCENARIO);
            RemainingNodesSaveData visitedScenarios = new RemainingNodesSaveData(VISITED_SCENARIOS_SAVE_KEY, GetMapNames(_visitedScenarios), MapDataType.RANDOM_SCENARIO);

            easyBattlesData.Save();
            randomBattlesData.Save();
            scenarioData.Save();
            visitedScenarios.Save();
        }

        /// <summary>
        /// Loads our MapControllerSaveData object into our MapController (and parses Scenario data as well).
        /// </summary>
        private void LoadMapControllerData(MapControllerSaveData data)
        {
            // The starting-node marker puts the player back at the root and replays the first-load
            // camera pan.
            if (data.PreviousNodeName == MapControllerSaveData.STARTING_NODE)
            {
                rootNode.SetActiveState(RoomState.NEXT, true, false);
                _firstLoad = true;
            }
            else
            {
                //Load specific node
                MapNode loadPreviousNode = GameObject.Find(data.PreviousNodeName)?.GetComponent<MapNode>();
                // If the named node is absent, _previousNode stays null and the controller acts as
                // if at the root, while the counters below are still restored.
                if (loadPreviousNode == null)
                {
                    Debug.LogError("We've tried to load a node called " + data.PreviousNodeName + " and failed. Starting from the top...");
                }
                else
                {
                    _previousNode = loadPreviousNode;
                    StaticGameData.chosenNextNodeIndex = data.ChosenNextNodeIndex;
                }
            }
            backgroundIndex = data.BackgroundIndex;
            currentRoomCount = data.CurrentRoomCount;
            ChestScenarioController.bombChestsOpened = data.BombChestsOpened;
            _numEasyBattles = data.NumEasyBattles;
        }

        /// <summary>
        /// Builds our lists of remaining scenarios in the event that we're loading data from a save file
        /// </summary>
        private void LoadRemaningScenarios(RemainingNodesSaveData[] saveData)
        {
            foreach(var saveObjectData in saveData)
            {
                // Each record's MapType chooses which remaining pool its names rebuild.
                PopulateRemainingMapDataFromSave(saveObjectData.MapNameList, saveObjectData.MapType);
            }
        }

        private void LoadPlayerData(PlayerHealthController.PlayerStatsSaveData saveData)
        {
            if (saveData != null)
            {
                _playerMaxHealth.Set(saveData.PlayerMaxHealth);
                _playerHealth.Set(saveData.PlayerHealth);
            }
            else
            {
                Debug.LogWarning("Attempted to load player data and it was missing from our saves");
            }
        }

        #endregion

        public void ProceedAfterBattle()
        {
            // A positive next scene index loads that build index and destroys this controller;
            // index 8 also deletes saves and records a victory. Otherwise the player returns to
            // battleVictorySceneOverride, and an empty string there means the final victory scene.
            if (StaticGameData.loadNextSceneIndex > 0)
            {
                if (StaticGameData.loadNextSceneIndex == FINAL_WIN_SCENE_INDEX)
                {
                    SaveManager.RequestDelete(); //Game was completed, remove all saves
                    _cruciballManager.CruciballVictoryAchieved();
                    StaticGameData.dataToLoad = null;
                }
                SceneManager.LoadScene(StaticGameData.loadNextSceneIndex);

                Destroy(gameObject);
            }
            else
            {
                if (StaticGameData.battleVictorySceneOverride != "")
                {
                    SceneManager.LoadScene(StaticGameData.battleVictorySceneOverride);
                }
                else
                {
                    _cruciballManager.CruciballVictoryAchieved();
                    SceneManager.LoadScene(FINAL_SCENE_NAME);
                }
            }

        }

        private void OnDisable()
        {
            // Mirrors OnEnable, so a destroyed controller or duplicate stops receiving scene and
            // save events.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SaveManager.OnSaveRequested -= SaveData;
        }
        
        /// <summary>
        /// Debug method for checking what scenarios we currently have in the Remaining scenario list
        /// </summary>
        private void PrintRemainingScenarios()
        {
            // Builds a semicolon-terminated list such as A;B; and logs it after the scenario pool
            // changes.
            string names = "";
            for (int i = 0; i < _remainingRandomScenarios.Count; i++)
            {
                names += $"{_remainingRandomScenarios[i].name};";
            }
            Debug.Log("Remaining scenarios: " + names);
        }
    }
}
