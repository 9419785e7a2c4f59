/*
 * Builds a configured spawner for one wave group. It clones the group's spawn point prefab, or
 * creates an empty object when there is none. Any Spawner component already on the clone is kept
 * whatever its type. Otherwise the component is added: SpawnerStationary for STATIONARY groups and
 * the base Spawner for all other types. Flying enemies need no separate class, because the base
 * spawner checks each enemy's IsFlying.
 */
using System.Linq;
using UnityEngine;
using Relics;

public class SpawnerFactory : MonoBehaviour
{
    public static Spawner CreateSpawner(WaveGroup waveGroup, EnemyManager enemyManager, Battle.StatusEffects.StatusEffectData statusEffectData, RelicManager relicManager, Battle.EnemyInfoManager enemyInfoManager)
    {
        // An empty object has no Spawner, so every branch below adds one.
        GameObject spawnObject = waveGroup.spawnPoint == null ? new GameObject() : Instantiate(waveGroup.spawnPoint);
        Spawner spawner = spawnObject.GetComponent<Spawner>();

        // FLYING and unknown types differ from GROUND only in the object's name.
        switch (waveGroup.waveType)
        {
            case WaveGroup.WaveType.GROUND:
                spawnObject.name = "Ground Spawner";
                if (spawner == null)
                {
                    spawner = spawnObject.AddComponent<Spawner>();
                }
                // ToArray hands Initialize a separate array, which Initialize appends to the
                // spawner's own list.
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);
                break;

            case WaveGroup.WaveType.STATIONARY:
                spawnObject.name = "Stationary Spawner";
                if (spawner == null)
                {
                    spawner = spawnObject.AddComponent<SpawnerStationary>();
                }
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);
                break;

            case WaveGroup.WaveType.FLYING:
                spawnObject.name = "Flying Spawner";
                if (spawner == null)
                {
                    spawner = spawnObject.AddComponent<Spawner>();
                }
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);
                break;

            default:
                spawnObject.name = "Ground Spawner";
                if (spawner == null)
                {
                    spawner = spawnObject.AddComponent<Spawner>();
                }
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);
                break;
        }
        return spawner;
    }
}
