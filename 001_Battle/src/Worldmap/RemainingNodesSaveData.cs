using System;
using System.Collections.Generic;
using ToolBox.Serialization;
using UnityEngine;

namespace Worldmap
{
    /// <summary>
    /// One entry per node list, since the key includes the list name.
    /// </summary>
    [Serializable]
    public class RemainingNodesSaveData : SaveObjectData //Data about remaining nodes of a level containing the list of names corresponding to them
    {
        /// <summary>
        /// Concatenated with the node list name, so two lists with the same name share one save
        /// slot.
        /// </summary>
        public static readonly string REMAINING_NODES_SAVE_KEY = "RemainingNodes_";

        public override string Name { get { return REMAINING_NODES_SAVE_KEY + _nodeListName; } }
        public string NodeListName { get { return _nodeListName; } }
        public List<string> MapNameList { get { return _mapNameList; } }
        public MapDataType MapType { get { return _mapType; } }


        [SerializeField]
        private string _nodeListName; //Identifier of where to save/load level data from (both worldmap name and level number)
        [SerializeField]
        private List<string> _mapNameList; //1000-battle1, 1000-treasure2, etc
        [SerializeField]
        private MapDataType _mapType;

        /// <summary>
        /// Stores the list reference as given, so later edits to that list by the caller also
        /// change this data.
        /// </summary>
        public RemainingNodesSaveData(string nodeListName, List<string> mapNameList, MapDataType mapType) : base(true)
        {
            this._nodeListName = nodeListName;
            this._mapNameList = mapNameList;
            this._mapType = mapType;
        }


    }
}
