using System;
using ToolBox.Serialization;
using UnityEngine;

namespace Worldmap
{
    /// <summary>
    /// Saved under one fixed key, so each save overwrites the previous map progress instead of
    /// adding a new entry.
    /// </summary>
    [Serializable]
    public class MapControllerSaveData : SaveObjectData //Container for data that needs to be saved for MapController to work
    {
        /// <summary>
        /// Changing this key orphans any map progress already saved under the old one.
        /// </summary>
        public static readonly string MAP_CONTROLLER_SAVE_KEY = "MapController";
        /// <summary>
        /// Marks that no node has been traversed yet, so the map starts from its entry stop.
        /// </summary>
        public static readonly string STARTING_NODE = "START";
        public override string Name { get { return MAP_CONTROLLER_SAVE_KEY; } }
        public string SceneName { get { return _sceneName; } }
        public string PreviousNodeName { get { return _previousNodeName; } }
        public int ChosenNextNodeIndex { get { return _chosenNextNodeIndex; } }
        public int BackgroundIndex { get { return _backgroundIndex; } }

        [SerializeField]
        private string _sceneName;
        [SerializeField]
        private string _previousNodeName; //name of the last traversed node
        [SerializeField]
        private int _chosenNextNodeIndex; //index of the next node a player has selected to move to
        [SerializeField]
        private int _backgroundIndex;
        public int CurrentRoomCount => _currentRoomCount;
        public int BombChestsOpened => _bombChestsOpened;
        [SerializeField]
        private int _currentRoomCount;
        [SerializeField]
        private int _bombChestsOpened;
        public int NumEasyBattles => _numEasyBattles;
        [SerializeField]
        private int _numEasyBattles;

        //Data can only be initialised once and is supposed to be read only outside of this class
        public MapControllerSaveData(string sceneName, string previousNodeName, int chosenNextNodeIndex, int backgroundIndex, int currentRoomCount, int bombChestsOpened, int numEasyBattles) : base(true)
        {
            this._sceneName = sceneName;
            this._previousNodeName = previousNodeName;
            this._chosenNextNodeIndex = chosenNextNodeIndex;
            this._backgroundIndex = backgroundIndex;
            this._currentRoomCount = currentRoomCount;
            this._bombChestsOpened = bombChestsOpened;
            this._numEasyBattles = numEasyBattles;
        }
    }

}
