/*
 * Drives one node of a world map graph: its room type, its displayed state, the lines to its child
 * nodes and the map data it will launch. SetActiveState sets a node's state and pushes derived
 * states down to its children, rolls a real room type for UNKNOWN nodes and picks a boss variant
 * once. GenerateMapData then takes the node's map data from its own list or hands the node to the
 * parent MapController, and ActivateNode passes a NEXT node to the controller after setting static
 * scene values. SaveNode and LoadNode persist each node under its GameObject name, so those names
 * must be distinct.
 */
using System;
using DG.Tweening;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Worldmap
{
    public class MapNode : MonoBehaviour
    {
        public bool canBeMiniboss => _canBeMiniboss;
        /// <summary>
        /// For a boss node with a non-empty list, returns the chosen boss battle's override icon
        /// when it has one; otherwise returns the sprite stored by the last icon pass of
        /// SetActiveState. The boss branch indexes with _selectedBossIndex, which SetActiveState or
        /// LoadNode sets.
        /// </summary>
        public Sprite activeIcon
        {
            get
            {
                if (RoomType == RoomType.BOSS && _potentialMapData.Length > 0)
                {
                    if (_potentialMapData[_selectedBossIndex] is MapDataBattle bossBattle && bossBattle.mapIconOverride != null)
                    {
                        return bossBattle.mapIconOverride;
                    }
                }
                return _activeIcon;
            }
        } 
        public MapNode[] ChildNodes => _childNodes;
        /// <summary>
        /// Last element: the right child with two or three children, or the only child when there
        /// is one. An empty array throws IndexOutOfRangeException.
        /// </summary>
        public MapNode RightChild => _childNodes[_childNodes.Length - 1];
        public MapData MapData {
            get => _mapData;
            set
            {
                _mapData = value;
            }
        }

        public MapDataType MapDataType
        {
            get => _mapDataType;
            set
            {
                _mapDataType = value;
            }
        }

        private MapController _mapController;

        private SpriteRenderer _rend;

        [Tooltip("Just used to prevent the first few rows from spawning minibosses.")]
        [SerializeField]
        private bool _canBeMiniboss = true;

        [Header("Prefab/Generic Fields")]
        public float lineOffset = 0.9f; //End of the line renderer offset on the y axis 

        public RoomType RoomType;

        [Tooltip("Left, Right or Left, Middle, Right")]
        [SerializeField]
        private MapNode[] _childNodes;

        [Tooltip("If empty, will be randomly selected")]
        [SerializeField]
        private MapData[] _potentialMapData;

        [Tooltip("Needs to correspond to the number of States in RoomState")]
        [SerializeField]
        private Color[] _stateColours;
        /// <summary>
        /// The icon at position (int)RoomType - 1 is the one SetActiveState shows.
        /// </summary>
        [SerializeField]
        private GameObject[] _icons;
        [SerializeField]
        private Color _unavailableColor = Color.grey;
        [SerializeField]
        private LineRenderer _leftRenderer, _middleRenderer, _rightRenderer;

        public bool isFinalNode = false;
        /// <summary>
        /// Alpha given to line end colours in DrawLinesToChildren; it stays 1 in this class.
        /// </summary>
        private float _endColorAlpha = 1;
        /// <summary>
        /// Stays UPCOMING until SetActiveState or LoadNode assigns a state.
        /// </summary>
        private RoomState _roomStatus = RoomState.UPCOMING;
        private Sprite _activeIcon;
        private bool _displayIconFrame = true;
        public MapNode secretTunnelConnection;
        /// <summary>
        /// -1 means no boss variant has been chosen yet. SetActiveState picks one the first time a
        /// BOSS node sets its icon, and LoadNode restores a saved one.
        /// </summary>
        private int _selectedBossIndex = -1;

        private MapData _mapData;
        private MapDataType _mapDataType;

        private void Awake()
        {
            _rend = GetComponent<SpriteRenderer>();
            // Found among the parents, so the node must sit under a MapController for
            // GenerateMapData, ActivateNode and LoadNode to reach it.
            _mapController = transform.GetComponentInParent<MapController>();

            // An active debug hide component keeps the frame sprite off in every state.
            DebugHideSprite debugHideSprite = GetComponent<DebugHideSprite>();
            if(debugHideSprite != null && debugHideSprite.enabled)
            {
                _displayIconFrame = false;
            }

            // A non-empty list marks the node SPECIFIED before any save is loaded; LoadNode can
            // overwrite the type.
            if(_potentialMapData != null && _potentialMapData.Length > 0)
            {
                MapDataType= MapDataType.SPECIFIED;
            }
            
        }

        /// <summary>
        /// Sets this node's state and colours its frame. When recursive, passes a derived state to
        /// its children. Then redraws the child lines and, with setIcon, resolves the room type and
        /// shows its icon.
        /// </summary>
        public void SetActiveState(RoomState activeData, bool recursive = true, bool setIcon = true)
        {
            _roomStatus = activeData;
            // Boss nodes leave the frame renderer alone here. Other nodes show the frame unless it
            // is debug-hidden, and take the colour at _stateColours[(int)state].
            if (RoomType != RoomType.BOSS)
            {
                _rend.enabled = _displayIconFrame;
                _rend.color = _stateColours[(int)_roomStatus];
            }

            switch (_roomStatus)
            {
                // Hidden nodes skip the icon pass whatever setIcon was, so they never roll a type.
                case RoomState.HIDDEN:
                    setIcon = false;
                    _rend.enabled = false;
                    break;
                case RoomState.TRAVERSED:
                    //State only used for currently visited node. 1 generation of children nodes are then activated as UNAVAILABLE
                    if (recursive)
                    {
                        foreach (MapNode item in ChildNodes)
                        {
                            item.SetActiveState(RoomState.UNAVAILABLE, recursive, setIcon);
                        }
                    }
                    break;
                case RoomState.NEXT:
                    //Activate 1 generation of children as UPCOMING
                    if (recursive)
                    {
                        foreach (MapNode item in ChildNodes)
                        {
                            item.SetActiveState(RoomState.UPCOMING, recursive, setIcon);
                        }
                    }
                    break;
                case RoomState.UPCOMING:
                case RoomState.FUTURE_CHILDREN:
                    if (recursive)
                    {
                        foreach (MapNode item in ChildNodes)
                        {
                            item.SetActiveState(RoomState.FUTURE_CHILDREN, recursive, setIcon);
                        }
                    }
                    break;
                default:
                    break;
            }

            DrawLinesToChildren();
            if (setIcon)
            {
                // Roll below .35 keeps UNKNOWN, .35 to .44 gives SCENARIO (9%), .44 to .57 gives
                // MINI_BOSS (13%) if allowed, up to .925 BATTLE, up to .975 TREASURE (5%), and
                // above that PEG_MINIGAME (2.5%). Example: a roll of .50 gives MINI_BOSS, or
                // BATTLE on a node with _canBeMiniboss false. A result of UNKNOWN can roll again
                // on the next call with setIcon.
                if(RoomType == RoomType.UNKNOWN)
                {
                    float roll = UnityEngine.Random.value;
                    if (roll < .35f)
                    {
                       RoomType = RoomType.UNKNOWN;
                    } else if (roll < .44f)
                    {
                        RoomType = RoomType.SCENARIO;
                    }
                    else if (roll < .57f && _canBeMiniboss)
                    {
                        RoomType = RoomType.MINI_BOSS;
                    }
                    else if (roll <= .925f)
                    {
                        RoomType = RoomType.BATTLE;
                    }
                    else if (roll <= .975f)
                    {
                        RoomType = RoomType.TREASURE;
                    }
                    else
                    {
                        RoomType = RoomType.PEG_MINIGAME;
                    }
                }

                // Example: if RoomType's value is 3, _icons[2] is shown and every other icon
                // hidden. A value with no matching position hides all icons and leaves _activeIcon
                // as it was.
                int roomIndex = (int)RoomType - 1;
                for (int i = 0; i < _icons.Length; i++)
                {
                    if (i == roomIndex)
                    {
                        _icons[i].SetActive(true);
                        _activeIcon = _icons[roomIndex].GetComponent<SpriteRenderer>().sprite;
                    }
                    else
                    {
                        _icons[i].SetActive(false);
                    }
                }

                // The boss variant is fixed on first use, so later calls and GenerateMapData use
                // the same entry. That entry is cast to MapDataBattle to supply the icon sprite
                // and tint.
                if(RoomType == RoomType.BOSS)
                {
                    if(_selectedBossIndex == -1) //only allow this to generate once for a given instance
                    {
                        _selectedBossIndex = UnityEngine.Random.Range(0, _potentialMapData.Length);
                    }

                    MapDataBattle battle = _potentialMapData[_selectedBossIndex] as MapDataBattle;
                    SpriteRenderer icon = _icons[roomIndex].GetComponent<SpriteRenderer>();
                    icon.sprite = battle.mapIconOverride;
                    icon.color = battle.mapIconColor;
                }
            }
        }

        /// <summary>
        /// Draws the left line to _childNodes[0] and the right line to the last child; with three
        /// children the middle line goes to _childNodes[1].
        /// </summary>
        private void DrawLinesToChildren()
        {
            if (_childNodes != null && _childNodes.Length > 0)
            {
                // Lines start lineOffset below this node and 0.05 toward -z, and end lineOffset
                // above each child.
                Vector3 startPos = transform.position + Vector3.back * .05f + Vector3.down * lineOffset;
                Vector3 endPos = _childNodes[0].transform.position + Vector3.up * lineOffset;

                Color endColor = GetColorForNodeType(_childNodes[0].RoomType);
                endColor.a = _endColorAlpha;

                _leftRenderer.gameObject.SetActive(true);
                _leftRenderer.SetPosition(0, startPos);
                _leftRenderer.SetPosition(1, endPos);
                // Only lines from a NEXT or PREVIOUS node are coloured, running from this room's
                // colour to the child's. All other states draw them in _unavailableColor.
                if (_roomStatus != RoomState.NEXT && _roomStatus != RoomState.PREVIOUS)
                {
                    _leftRenderer.startColor = _unavailableColor;
                    _leftRenderer.endColor = _unavailableColor;
                }
                else
                {
                    _leftRenderer.startColor = GetColorForNodeType(this.RoomType);
                    _leftRenderer.endColor = endColor;
                }

                for (int idx = 1; idx < ChildNodes.Length; idx++)
                {
                    // With two children, index 1 uses the right line; with three, index 1 uses the
                    // middle line and index 2 the right. Renderers not reached keep their earlier
                    // active state.
                    LineRenderer line = idx == 1 && ChildNodes.Length == 3 ? _middleRenderer : _rightRenderer;
                    endPos = _childNodes[idx].transform.position + Vector3.up * lineOffset;
                    line.gameObject.SetActive(true);
                    line.SetPosition(0, startPos);
                    line.SetPosition(1, endPos);

                    if (_roomStatus != RoomState.NEXT && _roomStatus != RoomState.PREVIOUS)
                    {
                        line.startColor = _unavailableColor;
                        line.endColor = _unavailableColor;
                    }
                    else
                    {
                        line.startColor = GetColorForNodeType(this.RoomType);
                        endColor = GetColorForNodeType(_childNodes[idx].RoomType);
                        endColor.a = _endColorAlpha;
                        line.endColor = endColor;
                    }
                }
            }
        }

        /// <summary>
        /// Tweens the end colour of the line to child index toward that child's room colour over
        /// animTime, using the same slot mapping as DrawLinesToChildren. GetColorForNodeType gives
        /// full alpha, so a line drawn with _endColorAlpha ends opaque.
        /// </summary>
        public void AnimateNextLine(int index, float animTime)
        {
            Color startColor = GetColorForNodeType(_childNodes[index].RoomType);
            switch (index)
            {
                case 0:
                    DOTween.To(() => _leftRenderer.endColor, x => _leftRenderer.endColor = x, startColor, animTime); 
                    break;
                case 1:
                    if(_childNodes.Length == 2)
                    {
                        DOTween.To(() => _rightRenderer.endColor, x => _rightRenderer.endColor = x, startColor, animTime);
                    }
                    else
                    {
                        DOTween.To(() => _middleRenderer.endColor, x => _middleRenderer.endColor = x, startColor, animTime);
                    }
                    
                    break;
                case 2:
                    DOTween.To(() => _rightRenderer.endColor, x => _rightRenderer.endColor = x, startColor, animTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns off all three line objects; DrawLinesToChildren reactivates only the ones it uses.
        /// </summary>
        private void HideLines()
        {
            _leftRenderer.gameObject.SetActive(false);
            _middleRenderer.gameObject.SetActive(false);
            _rightRenderer.gameObject.SetActive(false);
        }

        public void GenerateMapData()
        {
            // Any existing _mapData ends the method, including data restored by LoadNode, so each
            // node generates at most once.
            if(_mapData != null)
            {
                return; //Generate map only once
            }

            if (_potentialMapData != null && _potentialMapData.Length != 0)
            {
                // Boss nodes take the variant chosen in SetActiveState, so a call with setIcon
                // must come first. Other nodes pick uniformly from the list.
                if (RoomType == RoomType.BOSS)
                {
                    _mapData = _potentialMapData[_selectedBossIndex];
                }
                else
                {
                    _mapData = _potentialMapData[UnityEngine.Random.Range(0, _potentialMapData.Length)];
                }

                _mapDataType = MapDataType.SPECIFIED;
            }
            else
            {
                // Without a list, this node is handed to the controller to get random data.
                _mapController.GenerateRandomMapData(this);
            }

        }

        public void ActivateNode()
        {
            // -1 restarts the current scene. A boss node points instead at the next build index.
            // Battle-like rooms, including UNKNOWN or SCENARIO nodes whose data type passes
            // IsMapDataBattleType, store this scene's name in battleVictorySceneOverride.
            StaticGameData.loadNextSceneIndex = -1; //-1 signifies loads the curr scene on restart
            if(RoomType == RoomType.BOSS)
            {
                StaticGameData.loadNextSceneIndex = SceneManager.GetActiveScene().buildIndex + 1;
            }
            else if(RoomType == RoomType.BATTLE || RoomType == RoomType.MINI_BOSS || ((RoomType == RoomType.UNKNOWN || RoomType == RoomType.SCENARIO) && IsMapDataBattleType(MapDataType)))
            {
                StaticGameData.battleVictorySceneOverride = SceneManager.GetActiveScene().name;
            }

            // Only a NEXT node is passed to the controller; any other state is only logged.
            if (_roomStatus == RoomState.NEXT)
            {
                _mapController.ResolveNode(this);
            }
            else
            {
                Debug.Log("Room Not Available: " + _roomStatus);
            }
        }

        /// <summary>
        /// MINI_BOSS and BOSS share a dark red (159, 33, 31 on a 0-255 scale). Types without a
        /// case, such as SCENARIO and PEG_MINIGAME, get white.
        /// </summary>
        public static Color GetColorForNodeType(RoomType roomType)
        {
            switch (roomType)
            {
                case RoomType.UNKNOWN:
                    return Color.white;
                case RoomType.TREASURE:
                    return Color.yellow;
                case RoomType.BATTLE:
                    return Color.red;
                case RoomType.MINI_BOSS:
                   return new Color(159.0f / 255, 33.0f / 255, 31.0f / 255);
                case RoomType.BOSS:
                    return new Color(159.0f / 255, 33.0f / 255, 31.0f / 255);
                default:
                    return Color.white;
            }
        }

        #region save_and_load

        //Maintain save states
        public void SaveNode()
        {
            // Stored under the GameObject name, which LoadNode uses as the key. Map data is kept
            // only by asset name, or null when none has been generated.
            MapNodeSaveData mapNodeSaveData = new MapNodeSaveData(gameObject.name, RoomType, _roomStatus, _mapData?.name, _mapDataType, _selectedBossIndex);

            mapNodeSaveData.Save();
        }

        public void LoadNode()
        {
            //We're resetting a save so don't load saved data
            //So far it's only needed to restart for when we go back to main menu
            if (!DataSerializer.HasKey(gameObject.name))
            {
                return;
            }

            // The record is loaded as the base type and cast. State fields are applied before map
            // data, so the SPECIFIED check below sees the saved type.
            MapNodeSaveData nodeData = (MapNodeSaveData)DataSerializer.Load<SaveObjectData>(gameObject.name);
            if (nodeData == null)
            {
                Debug.LogError("Null mapdata");
            }

            RoomType = nodeData.RoomType;
            _roomStatus = nodeData.RoomStatus;
            _mapDataType = nodeData.MapDataType;

            // With a local list, the entry whose name matches is used, and no match leaves
            // _mapData unchanged. Without a list, non-SPECIFIED data is fetched from the
            // controller by name and type.
            if (_potentialMapData.Length > 0)
            {
                for (int i = 0; i < _potentialMapData.Length; i++)
                {
                    if (_potentialMapData[i].name == nodeData.MapDataName)
                    {
                        _mapData = _potentialMapData[i];
                    }
                }
            }
            else if (nodeData.MapDataName != null && _mapDataType != MapDataType.SPECIFIED)
            {
                _mapData = _mapController.GetMapDataByName(nodeData.MapDataName, _mapDataType);
            }

            // Restored before SetActiveState, so a boss node reuses its saved variant and does not
            // roll a new one.
            _selectedBossIndex = nodeData.SelectedBossIndex;

            // Non-recursive because each node restores its own saved state; a recursive call would
            // overwrite the children's loaded states.
            SetActiveState(_roomStatus, recursive: false);
        }

        #endregion

        /// <summary>
        /// Only EASY_BATTLE, RANDOM_BATTLE and ELITE_BATTLE count. ActivateNode uses this for
        /// UNKNOWN and SCENARIO rooms.
        /// </summary>
        public static bool IsMapDataBattleType(MapDataType type)
        {
            return type == MapDataType.EASY_BATTLE || type == MapDataType.RANDOM_BATTLE || type == MapDataType.ELITE_BATTLE;
        }
    }
}
