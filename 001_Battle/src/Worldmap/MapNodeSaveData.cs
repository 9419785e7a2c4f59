using System;
using ToolBox.Serialization;
using UnityEngine;

namespace Worldmap
{
    /// <summary>
    /// One saved entry per map node, stored under the node's GameObject name.
    /// </summary>
    [Serializable]
    public class MapNodeSaveData : SaveObjectData //All of the data for a single map node that makes up the level
    {
        public RoomType RoomType { get { return _roomType; } }
        public RoomState RoomStatus { get { return _roomStatus; } }
        public MapDataType MapDataType { get { return _mapDataType; } }
        public string MapDataName { get { return _mapDataName; } }
        /// <summary>
        /// Written back into the node when it loads, so a boss node shows the same boss after a
        /// reload.
        /// </summary>
        public int SelectedBossIndex => _isSelectedBossIndex;
        public override string Name { get { return _name; } }

        [SerializeField]
        private RoomType _roomType;
        [SerializeField]
        private RoomState _roomStatus;

        [SerializeField]
        private string _mapDataName;
        [SerializeField]
        private MapDataType _mapDataType;
        [SerializeField]
        private int _isSelectedBossIndex;

        /// <summary>
        /// The name is also the save key, so two nodes with the same name overwrite each other.
        /// </summary>
        [SerializeField]
        private string _name; //Serializer keys are stored on public fields and the mapNodeSaveData is supposed to be immutable so we have a copy of it's name on the save data

        /// <summary>
        /// mapData is the asset name, or null if no data was ever generated for the node.
        /// </summary>
        public MapNodeSaveData(string name, RoomType roomType, RoomState roomStatus, string mapData, MapDataType mapDataType, int isSelectedBossIndex) : base(true)
        {
            this._roomStatus = roomStatus;
            this._roomType = roomType;
            this._name = name;
            this._mapDataName = mapData;
            this._mapDataType = mapDataType;
            this._isSelectedBossIndex = isSelectedBossIndex;
        }
    }
}
