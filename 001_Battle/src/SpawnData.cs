/*
 * Asset naming an enemy prefab, a spawn slot (default -1) and spawn animation trigger names.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New SpawnData", menuName = "Spawn Data")]
public class SpawnData : ScriptableObject
{
    public GameObject enemyPrefab;
    public int spawnSlot = -1;
    public string SpawnPointInitialAnimationTrigger = "spawn";
    public string SpawnPointFinalAnimationTrigger = "endSpawn";
}
