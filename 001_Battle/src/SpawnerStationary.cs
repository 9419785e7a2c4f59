/*
 * Variant of the spawner that places each enemy in the numbered stationary slot named by its spawn
 * data, instead of the shared ground or flying points. It checks and fills only that slot,
 * registers the enemy for it, and skips the flying placement step.
 */
using UnityEngine;
using Battle.Enemies;
using Relics;

public class SpawnerStationary : Spawner
{
    protected override bool CanSpawn(SpawnData spawnData)
    {
        if (IsSpawning())
        {
            return false;
        }

        // The slot check alone decides; the enemy's flying flag is ignored here.
        return _enemyManager.IsStationarySlotClear(spawnData.spawnSlot);
    }

    protected override void SpawnEnemyObject()
    {
        _currentEnemy = Instantiate(_currentSpawnData.enemyPrefab, _enemyManager.GetSpawnPointForStationarySlot(_currentSpawnData.spawnSlot), Quaternion.identity, transform).GetComponent<Enemy>();
        if (_currentEnemy == null)
        {
            return;
        }
        _currentEnemy.Initialize(_statusEffectData, _enemyManager, _relicManager);
        _enemyManager.AddStationaryEnemy(_currentEnemy, _currentSpawnData.spawnSlot);
        _enemyInfoManager.PopSpawn();
    }
}
