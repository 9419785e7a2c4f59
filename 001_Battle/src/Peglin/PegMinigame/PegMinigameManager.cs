/*
 * Runs a pachinko board where a dropped ball picks a reward and then, sometimes, the next map
 * node. Initialize loads the map data, builds the board, spaces bouncers and slots evenly across
 * the pit, fades the curtain and pans the camera, then arms the ball. When the ball hits a reward
 * slot, the confirmation panel opens. Picking an option grants the reward unless it was skipped.
 * Then either the next scene loads at once, or the reward round fades out and a two-slot round
 * chooses the next node before the fade-and-load. A destroyed ball is respawned until a slot is
 * hit, and the event subscriptions follow OnEnable and OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Relics;
using UI.PostBattle;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;
using Image = UnityEngine.UI.Image;

namespace Peglin.PegMinigame
{
    public class PegMinigameManager : MonoBehaviour
    {
        #region Parameters
        
        [Header("Parameters")]
        [SerializeField]
        private float _minBoundaryX = -8f;
        [SerializeField]
        private float _maxBoundaryX = 8f;
        [SerializeField]
        private float _boundaryY = -10f;
        [SerializeField]
        private float _bouncerVerticalOffset = 2f;
        [SerializeField]
        public float _fadeTime = 0.6f;
        [SerializeField]
        public float _curtainFadeTime = 1f;
        [SerializeField]
        public float _cameraMoveTime = 1f;
        
        /// <summary>
        /// -1 means no reward slot is selected. HandleUpgradeOptionClicked ignores clicks while it
        /// is -1.
        /// </summary>
        private int _indexSelected = -1;
        
        /// <summary>
        /// Holds the fade components of the current round's bouncers and slots, so WaitAndSpawnNav
        /// can fade them out before the navigation round.
        /// </summary>
        private List<FadeInOut> _fadeList = new List<FadeInOut>();

        #endregion

        #region Scene References

        [Header("Debug")]
        [SerializeField]
        private MapDataPegMinigame _mapDataDebug;
        [Header("Prefabs")]
        [SerializeField]
        private GameObject _dynamicSlotPrefab;

        [Header("Scene Refs")] 
        [SerializeField]
        private RelicManager _relicManager;
        [SerializeField]
        private GameObject _navigationOrb;
        [SerializeField]
        private Transform _ballStartTransform;
        [SerializeField]
        private UpgradeConfirmationPanel _upgradeConfirmationPanel;

        [SerializeField]
        private Image _fullCurtain;

        [SerializeField]
        private PredictionManager _predictionManager;
        [SerializeField]
        private GameObject _playfieldMouseDetection;
        
        /// <summary>
        /// Holds only the reward-round slots. Navigation slots are not stored here.
        /// </summary>
        private List<DynamicSlotTrigger> _slots = new List<DynamicSlotTrigger>();
        
        #endregion

        #region Private Variables
        private GameObject _ball;

        private MapDataPegMinigame _mapData;

        /// <summary>
        /// Set once a slot is hit; from then on a destroyed ball is not respawned, until the
        /// navigation phase starts.
        /// </summary>
        private bool _chooseSuccess = false;

        private float _boundaryLength;
        private float _bouncerOffset;
        // Height offset for slots to be at the bottom of the pit.
        private float _slotOffset;
        private string _selectedScene;

        #endregion

        // Called when this GameObject is activated.
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means a disabled manager stops
            // reacting to ball and upgrade-panel events.
            PachinkoBall.OnPachinkoBallDestroyed += PachinkoBallDestroyed;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            
            Initialize();
        }
        
        // Called when this GameObject is deactivated.
        private void OnDisable()
        {
            PachinkoBall.OnPachinkoBallDestroyed -= PachinkoBallDestroyed;
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        public void Initialize()
        {
            _mapData = StaticGameData.dataToLoad as MapDataPegMinigame;

            // Map data passed in from the previous scene takes priority. The serialized debug data
            // is used only when none was passed, and with neither, setup stops after logging an
            // error.
            if (_mapData == null && _mapDataDebug == null)
            {
                Debug.LogError("MapData is not MapDataPegMinigame!");
                return;
            }
            else if ((_mapData == null) && _mapDataDebug)
            {
                _mapData = _mapDataDebug;
            }

            _mapData.PopulateRewards();
            
            // Instantiate background and pegboard objects
            Instantiate(_mapData.background);
            var frame = Instantiate(_mapData.pegboardFrame);
            var pegs = Instantiate(_mapData.pegLayout);
            // The prediction manager gets the newly created pegs and frame so the trajectory
            // preview uses this board.
            _predictionManager.Initialize(pegs, frame, _relicManager);
            
            // Hide curtain of black swaths
            _fullCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            _fullCurtain.enabled = true;
            // Pausing stays blocked while the intro tweens run. Either HideMainCurtain or
            // PrepareNavigationOrbForFiring clears the block when its tween finishes.
            PauseMenu.PauseBlock = true;
            _fullCurtain.DOFade(0, _fadeTime).From(1).onComplete += HideMainCurtain;
            
            CreateRewardBouncersAndSlots();
            CreateOrb();
            
            PauseMenu.PauseBlock = true;
            // The ball is armed only after the camera has reached y = 0, so the player cannot fire
            // during the pan.
            Camera.main.transform.DOMoveY(0, _cameraMoveTime).onComplete += PrepareNavigationOrbForFiring;
        }

        // Create the pachinko ball
        private void CreateOrb()
        {
            _ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);
            // The serialized reference is replaced by whatever PredictionManager is found in the
            // scene each time a ball is made.
            _predictionManager = FindObjectOfType<PredictionManager>();

            _ball.GetComponent<PachinkoBall>().Init(_relicManager, Vector2.zero, _predictionManager, null);
        }
        
        // Created bouncers and slots based on the number of rewards.
        private void CreateBouncersAndSlots(MapDataPegMinigame mapData)
        {
            // Create a bouncer for each reward type in the map data.
            var numberOfSlots = mapData.Rewards.Count;
            // Example: bounds -8 and 8 give a length of 16. Four rewards give a spacing of 4 and a
            // slot offset of 2.
            _boundaryLength = Mathf.Abs(_minBoundaryX) + Mathf.Abs(_maxBoundaryX);
            _bouncerOffset = _boundaryLength / numberOfSlots;
            // This will evaluate to the halfway point between the slot above it -> Slot above is  1 boundary length above current slot -> _bouncerOffset * 2/2; 
            _slotOffset = _bouncerOffset / 2;
            
            for (int i = 0; i < numberOfSlots; i++)
            {
                // First bouncer is an edge piece and we already have walls in place for the sides.
                if (i > 0)
                {
                    var bouncerLocation = new Vector2(_bouncerOffset * i + _minBoundaryX, _boundaryY + _bouncerVerticalOffset);
                    var bouncer = Instantiate(mapData.bouncerPrefab, bouncerLocation, Quaternion.identity);
                }

                var slotLocation = new Vector2(_bouncerOffset * i + _minBoundaryX + _slotOffset, _boundaryY);
                var slot = Instantiate(_dynamicSlotPrefab, slotLocation, Quaternion.identity).GetComponentInChildren<DynamicSlotTrigger>();
                
                if (slot == null)
                {
                    Debug.LogError("A DynamicSlotTrigger was not in the prefab instantiated");
                    continue;
                }

                slot.Initialize(i, HandleRewardSlotTriggerActivated, _bouncerOffset / 2, mapData.Rewards[i]);
            }
        }


        /// <summary>
        /// Shared setup for both rounds. It has to run before CreateBouncers and CreateSlots, which
        /// place objects using these fields.
        /// </summary>
        private void CalculateBouncerOffsets(int numberOfSlots)
        {
            _boundaryLength = Mathf.Abs(_minBoundaryX) + Mathf.Abs(_maxBoundaryX);
            _bouncerOffset = _boundaryLength / numberOfSlots;
            // This will evaluate to the halfway point between the slot above it -> Slot above is  1 boundary length above current slot -> _bouncerOffset * 2/2; 
            _slotOffset = _bouncerOffset / 2;
        }

        private void CreateRewardBouncersAndSlots()
        {
            _fadeList.Clear();
            // Slot i receives reward i, so the slot order matches the reward list order that
            // HandleRewardSlotTriggerActivated indexes into.
            CalculateBouncerOffsets(_mapData.Rewards.Count);
            CreateBouncers(_mapData.Rewards.Count);
            
            _slots = CreateSlots(_mapData.Rewards.Count);
            for (int i = 0; i < _slots.Count; i++)
            {
                _slots[i].Initialize(i, HandleRewardSlotTriggerActivated, _bouncerOffset / 2, _mapData.Rewards[i]);
            }
        }

        /// <summary>
        /// Navigation phase always uses two slots, with icons from the first and the last child,
        /// so the current node needs at least two children.
        /// </summary>
        private void CreateNavigationBouncersAndSlots()
        {
            _fadeList.Clear();
            // Two slots over a length of 16 give a spacing of 8. That puts one bouncer at x = 0
            // and the slots at x = -4 and 4.
            CalculateBouncerOffsets(2);
            CreateBouncers(2);
            
            var navSlots = CreateSlots(2);
            for (int i = 0; i < navSlots.Count; i++)
            {
                var slot = navSlots[i];
                slot.Initialize(i, HandleNavigationSlotTriggerActivated, _bouncerOffset / 2, null);
                slot.SetSprite((i == 0 ? StaticGameData.currentNode.ChildNodes[0] : StaticGameData.currentNode.RightChild).activeIcon, Color.white, Vector3.one);
            }
        }

        private void CreateBouncers(int numberOfSlots)
        {
            // Starts at 1 because the side walls take the place of the outer bouncers. With 4
            // slots and the default bounds, bouncers sit at x = -4, 0 and 4, raised by the
            // vertical offset.
            for (int i = 1; i < numberOfSlots; i++)
            {
                var bouncerLocation = new Vector2(_bouncerOffset * i + _minBoundaryX, _boundaryY + _bouncerVerticalOffset);
                var bouncer = Instantiate(_mapData.bouncerPrefab, bouncerLocation, Quaternion.identity);
                _fadeList.Add(bouncer.GetComponent<FadeInOut>());
            }
        }

        private List<DynamicSlotTrigger> CreateSlots(int numberOfSlots)
        {
            List<DynamicSlotTrigger> createdSlots = new List<DynamicSlotTrigger>();
            
            for (int i = 0; i < numberOfSlots; i++)
            {
                // Each slot sits in the middle of its span. With a spacing of 4 the slots land at
                // x = -6, -2, 2 and 6, at the boundary height.
                var slotLocation = new Vector2(_bouncerOffset * i + _minBoundaryX + _slotOffset, _boundaryY);
                var slot = Instantiate(_dynamicSlotPrefab, slotLocation, Quaternion.identity).GetComponentInChildren<DynamicSlotTrigger>();
                
                // A prefab without the trigger is skipped, so the returned list can be shorter
                // than numberOfSlots and the callers loop over its actual count.
                if (slot == null)
                {
                    Debug.LogError("A DynamicSlotTrigger was not in the prefab instantiated");
                    continue;
                }
                
                createdSlots.Add(slot);
                _fadeList.Add(slot.gameObject.GetComponent<FadeInOut>());
            }

            return createdSlots;
        }

        private void PachinkoBallDestroyed()
        {
            // Once a slot has been hit, a destroyed ball is not replaced. WaitAndSpawnNav clears
            // the flag to allow respawns in the navigation round.
            if (!_chooseSuccess)
            {
                CreateOrb();
                PrepareNavigationOrbForFiring();
            }
        }

        private void HandleRewardSlotTriggerActivated(int index)
        {
            _indexSelected = index;
            _chooseSuccess = true;
            // The panel is filled with the selected reward, and tooltips are hidden on all reward
            // slots. The ball is deactivated so it cannot hit a second slot.
            _upgradeConfirmationPanel.gameObject.SetActive(true);
            _upgradeConfirmationPanel.PopulateDataForReward(_mapData.Rewards[index]);
            foreach (var slot in _slots)
            {
                slot.DisableTooltips();
            }
            _ball.SetActive(false);
        }

        private void HandleNavigationSlotTriggerActivated(int index)
        {
            _chooseSuccess = true;
            // Slot 0 picks child 0, and slot 1 picks the last child, matching the icons taken from
            // ChildNodes[0] and RightChild. With 3 children, slot 1 sets the index to 2.
            if (index < 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
            }
            else
            {
                StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1;
            }
            FadeAndLoad();
        }

        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            // Handle game logic.
            // If no reward slot is selected, we're in a game where this isnt in use but the upgradeoption is somehow live.
            if (_indexSelected < 0 || type == UpgradeOption.UpgradeType.INSPECT_ORB)
            {
                return;
            }

            if (type != UpgradeOption.UpgradeType.SKIP)
            {
                _mapData.Rewards[_indexSelected].Grant();
            }
            // Reset right after use, so a second click on the panel does nothing.
            _indexSelected = -1;
            _upgradeConfirmationPanel.gameObject.SetActive(false);
            
            // With no current node or a single child, the next node is known and the map loads at
            // once. Otherwise the player fires again to pick a branch.
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                // If there's only one child node then it has to be at index 0.
                StaticGameData.chosenNextNodeIndex = 0;
                FadeAndLoad();
            }
            else
            {
                StartCoroutine(WaitAndSpawnNav(.5f));
            }
        }

        private void HideMainCurtain()
        {
            PauseMenu.PauseBlock = false;
            _fullCurtain.enabled = false;
        }

        private void PrepareNavigationOrbForFiring()
        {
            PauseMenu.PauseBlock = false;
            // Arming the ball, enabling its trajectory preview and turning on mouse detection
            // together let the player aim and fire.
            _ball.GetComponent<PachinkoBall>().Arm();
            _ball.GetComponent<TrajectorySimulation>().enabled = true;
            _playfieldMouseDetection.SetActive(true);
        }
        
        public void FadeAndLoad(string selectedScene = null, float fadeTime = -1)
        {
            _selectedScene = selectedScene;
            // A fadeTime of 0 or less falls back to _fadeTime.
            fadeTime = fadeTime > 0 ? fadeTime : _fadeTime;

            var fadeImg = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();
            
            if (fadeImg == null)
            {
                Debug.LogWarning("PegMinigame Manager trying to navigate with a missing curtain fade!");
            }

            fadeImg.enabled = true;
            // DOKill stops any tween still running on the curtain, such as the intro fade-out, so
            // it cannot fight the fade to black.
            fadeImg.DOKill();
            PauseMenu.PauseBlock = true;
            fadeImg.DOFade(1, fadeTime).From(0).onComplete += LoadSelectedScene;
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;
            
            // An explicit scene wins. Otherwise the active map scene is loaded, and "ForestMap" is
            // used when that is null or empty.
            if (_selectedScene != null)
            {
                SceneManager.LoadScene(_selectedScene);
            } 
            else if (StaticGameData.activeMapScene == null || StaticGameData.activeMapScene == "")
            {
                Debug.LogWarning("No active map set in treasure/scenario room!");
                SceneManager.LoadScene("ForestMap");
            }
            else
            {
                SceneManager.LoadScene(StaticGameData.activeMapScene);
            }
        }

        private IEnumerator WaitAndSpawnNav(float waitTime)
        {
            if (_fadeList != null && _fadeList.Count > 0)
            {
                // Null entries are skipped, which covers bouncer or slot objects that have no
                // FadeInOut component.
                foreach (var fade in _fadeList)
                {
                    if (fade != null)
                    {
                        fade.FadeOut(true);
                    }
                }
            }
            
            yield return new WaitForSeconds(waitTime);

            // The order matters: clearing the flag allows ball respawns again.
            // CreateNavigationBouncersAndSlots also clears _fadeList, so only the navigation
            // objects are tracked from here on.
            _chooseSuccess = false;
            CreateOrb();
            PrepareNavigationOrbForFiring();
            CreateNavigationBouncersAndSlots();
        }
    }
}
