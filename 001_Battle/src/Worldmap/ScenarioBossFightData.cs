/*
 * Component holding a public list of MapDataBattle entries for boss fights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Worldmap
{
    public class ScenarioBossFightData : MonoBehaviour
    {
        public List<MapDataBattle> availableBossFights;
    }
}
