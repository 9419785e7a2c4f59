/*
 * Treasure room map asset with its doodad objects and a rareChance that defaults to 0.2.
 */
using ToolBox.Pools;
using UnityEngine;

[CreateAssetMenu(fileName = "New Treasure Room", menuName = "Scenarios/TreasureRoom")]
public class MapDataTreasure : MapData
{
    public GameObject[] scenarioDoodads;
    public float rareChance = 0.2f;

    public override SceneType GetSceneType()
    {
        return SceneType.TREASURE;
    }
}
