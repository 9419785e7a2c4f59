/*
 * Battle map asset and the serializable records it holds. It has a peg layout, wave groups that
 * each list per-turn spawns with a wave type and spawn point, and starter spawns placed in
 * numbered slots. The static import of WaveGroup lets StarterSpawn name WaveType without
 * qualifying it. Relic rarity and map icon settings sit alongside.
 */
using System.Collections.Generic;
using Relics;
using UnityEngine;
using static WaveGroup;

[CreateAssetMenu(fileName = "New BattleData", menuName = "BattleData")]
public class MapDataBattle : MapData
{
    public RelicRarity grantedRelicRarity;
    public Sprite mapIconOverride;
    public Color mapIconColor = Color.white;

    public PegLayout pegLayout;
    public WaveGroup[] waveGroups;
    public List<StarterSpawn> starterSpawns;
    public int NumberOfSlots = 7;

    public GameObject[] battleDoodads;

    public override SceneType GetSceneType()
    {
        return SceneType.BATTLE;
    }
}

[System.Serializable]
public class WaveData
{
    public int turnNumber;
    public SpawnData spawnData;
}

[System.Serializable]
public class WaveGroup
{
    public enum WaveType
    {
        GROUND,
        STATIONARY,
        FLYING
    }

    public WaveType waveType;
    public WaveData[] waveData;
    public GameObject spawnPoint;

    public WaveGroup(WaveData[] waves)
    {
        waveData = waves;
    }
}

[System.Serializable]
public class StarterSpawn
{
    public WaveType spawnerType;
    public SpawnData spawnData;
    public int slot;
}
