// The run's hand-off between the map scene and the room scenes: what to load next and where to return.
using Relics;
using UnityEngine;
using Worldmap;

public static class StaticGameData
{
    /// <summary>
    /// The room the map sends the player into; null when none is pending.
    /// </summary>
    public static MapData dataToLoad;

    public static MapNode currentNode;

    /// <summary>
    /// Set to force the next node (secret tunnel); null when the map chooses as usual.
    /// </summary>
    public static MapNode specificNodeOverride;

    public static string activeMapScene;

    /// <summary>
    /// "" means no override: callers test against "", so it must never start as null.
    /// </summary>
    public static string battleVictorySceneOverride = "";

    public static int chosenNextNodeIndex;

    /// <summary>
    /// -1 reloads the current map scene after a battle; a positive build index moves on to that scene.
    /// </summary>
    public static int loadNextSceneIndex = -1;

    public static bool hasReachedBoss;

    /// <summary>
    /// One-shot rarity for the next relic reward; NONE means no override.
    /// </summary>
    public static RelicRarity relicRarityOverride = RelicRarity.NONE;

    /// <summary>
    /// Left (x) and right (y) limits for multiball spawns; outside them a spawn is pulled back to x = ±7.75.
    /// </summary>
    public static Vector2 battleXBounds = new Vector2(-7.75f, 7.75f);
}
