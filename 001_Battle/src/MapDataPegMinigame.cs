/*
 * Abstract map asset for the peg minigame scene; each subclass fills its Rewards list through
 * PopulateRewards.
 */
using System.Collections.Generic;
using Data;
using UnityEngine;
using Peglin.PegMinigame;
using ToolBox.Pools;

public abstract class MapDataPegMinigame : MapData
{
    public GameObject bouncerPrefab;
    public GameObject pegLayout;
    public List<Reward> Rewards;

    public override SceneType GetSceneType()
    {
        return SceneType.PEG_MINIGAME;
    }

    public abstract void PopulateRewards();
}
