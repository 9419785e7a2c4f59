/*
 * Drives a queue of enemy waves through a timed spawn sequence, advancing one turn per call to
 * Spawn. Spawn picks a wave that is due or, when forced, the soonest future one, then plays the
 * spawn point's opening trigger. Update polls the state each frame: once that animation ends, it
 * instantiates the enemy and waits for the enemy's own spawn animation callback. The callback then
 * plays the closing trigger, and after it ends the spawner returns to IDLE. Subclasses change only
 * the placement check and the instantiation.
 */
using System.Collections.Generic;
using UnityEngine;
using Battle.Enemies;
using Relics;

/// <summary>
///     This script spawns waves of enemies for the specified location.
/// </summary>
public class Spawner : MonoBehaviour
{
    [Header("Scene Elements")]
    public Transform SpawnPointPosition;

    /// <summary>
    /// Every enemy this spawner has produced, kept for its whole life; nothing here removes
    /// entries.
    /// </summary>
    protected List<Enemy> _enemies = new List<Enemy>();
    protected RelicManager _relicManager = null;
    protected Animator _animator;
    protected Battle.StatusEffects.StatusEffectData _statusEffectData;
    /// <summary>
    /// Pending waves; a wave leaves this list only when it starts spawning.
    /// </summary>
    protected List<WaveData> _upcomingSpawns = new List<WaveData>();

    protected SpawnerState _spawnerState = SpawnerState.IDLE;
    protected SpawnData _currentSpawnData;
    protected Enemy _currentEnemy = null;
    protected EnemyManager _enemyManager = null;
    protected Battle.EnemyInfoManager _enemyInfoManager = null;

    protected int _currentTurn = 0;
    /// <summary>
    /// Set by AnimationEnded, or set at once when a trigger is missing, so the state machine never
    /// waits on an animation that will not play.
    /// </summary>
    protected bool _currentAnimationEnded = false;

    public void Initialize(WaveData[] spawns, EnemyManager enemyManager, Battle.StatusEffects.StatusEffectData statusEffectData, RelicManager relicManager, Battle.EnemyInfoManager enemyInfoManager)
    {
        _animator = this.GetComponent<Animator>();

        // Appends rather than replaces, so calling Initialize twice queues both sets of waves.
        _upcomingSpawns.AddRange(spawns);
        _enemyManager = enemyManager;
        _statusEffectData = statusEffectData;
        _relicManager = relicManager;
        _enemyInfoManager = enemyInfoManager;
    }

    void Update()
    {
        HandleCurrentSpawnState();
    }

    public bool IsSpawning()
    {
        return _spawnerState != SpawnerState.IDLE;
    }

    /// <summary>
    /// Each call is one turn. Example: turn 0 with waves due at turns 0 and 2 spawns the first, and
    /// the turn becomes 1. The next unforced call finds nothing due, stays IDLE, and the turn
    /// becomes 2.
    /// </summary>
    public void Spawn(bool force = false)
    {
        _currentSpawnData = null;
        int spawnsSoonestTurn = int.MaxValue;
        WaveData soonestWave = null;
        foreach (WaveData spawn in _upcomingSpawns)
        {
            if (_currentTurn >= spawn.turnNumber)
            {
                _currentSpawnData = spawn.spawnData;

                // A due wave that cannot be placed stops the search and stays queued. Its data
                // stays set and the turn does not advance, so the unforced and forced branches
                // below are both skipped.
                if (CanSpawn(_currentSpawnData) == false)
                {
                    break;
                }

                _spawnerState = SpawnerState.SPAWNING_START;
                _upcomingSpawns.Remove(spawn);
                PlayAnimation(_currentSpawnData.SpawnPointInitialAnimationTrigger);
                // Removing inside the foreach is followed at once by break, so the enumerator is
                // never advanced after the list changes.
                _currentTurn++;
                break;
            }
            else if (spawn.turnNumber < spawnsSoonestTurn)
            {
                spawnsSoonestTurn = spawn.turnNumber;
                soonestWave = spawn;
            }
        }

        if (_currentSpawnData == null && force == false)
        {
            _spawnerState = SpawnerState.IDLE;
            _currentTurn++;
            return;
        }

        // Forcing jumps the turn counter to the soonest wave's turn instead of incrementing it. If
        // that wave cannot be placed, nothing changes.
        if (_currentSpawnData == null && soonestWave != null && force == true)
        {
            if (CanSpawn(soonestWave.spawnData))
            {
                _currentTurn = spawnsSoonestTurn;
                _currentSpawnData = soonestWave.spawnData;
                PlayAnimation(_currentSpawnData.SpawnPointInitialAnimationTrigger);
                _upcomingSpawns.Remove(soonestWave);
                _spawnerState = SpawnerState.SPAWNING_START;
            }
        }
    }

    protected virtual bool CanSpawn(SpawnData spawnData)
    {
        if (IsSpawning())
        {
            return false;
        }

        // A prefab without an Enemy component passes. A flying enemy needs both the flying and the
        // ground points clear; a ground enemy needs only the ground point.
        Enemy enemy = spawnData.enemyPrefab.GetComponent<Enemy>();
        if (enemy != null)
        {
            if (enemy.IsFlying && _enemyManager.IsFlyingSpawnPointClear() == false)
            {
                return false;
            }
            if (_enemyManager.IsGroundSpawnPointClear() == false)
            {
                return false;
            }
        }
        return true;
    }

    void HandleCurrentSpawnState()
    {
        // Keeps the state IDLE whenever no wave is selected, including after Spawn found nothing.
        if (_currentSpawnData == null)
        {
            _spawnerState = SpawnerState.IDLE;
            return;
        }

        switch (_spawnerState)
        {
            case SpawnerState.SPAWNING_START:
                // ENEMY_SPAWNING has no case here; it ends only through OnSpawnAnimationEnd.
                if (HasAnimationEnded())
                {
                    _currentAnimationEnded = false;
                    SpawnEnemyObject();
                    if (_currentEnemy == null)
                    {
                        Debug.LogError("Spawner::HandleSpawnState(): Spawned enemy prefab without Enemy script attached");
                        _spawnerState = SpawnerState.IDLE;
                        break;
                    }
                    _enemies.Add(_currentEnemy);
                    _spawnerState = SpawnerState.ENEMY_SPAWNING;
                    // Register before playing, so an animation that ends immediately still reaches
                    // the callback.
                    _currentEnemy.RegisterOnSpawnAnimationEnd(OnSpawnAnimationEnd);
                    _currentEnemy.PlaySpawningAnimation();
                }
                break;

            case SpawnerState.SPAWNING_END:
                if (HasAnimationEnded())
                {
                    _currentAnimationEnded = false;
                    _spawnerState = SpawnerState.IDLE;
                }
                break;
        }
    }

    public void AnimationEnded()
    {
        _currentAnimationEnded = true;
    }

    public bool HasSpawnsLeft()
    {
        // True while any queued wave remains, whether or not it is due.
        return _upcomingSpawns.Count == 0 ? false : true;
    }

    protected virtual void SpawnEnemyObject()
    {
        // Every enemy is first created at the ground point and parented to this spawner. A flying
        // enemy is moved after Initialize.
        _currentEnemy = Instantiate(_currentSpawnData.enemyPrefab, _enemyManager.GetGroundSpawnPoint(), Quaternion.identity, transform).GetComponent<Enemy>();
        if (_currentEnemy == null)
        {
            return;
        }
        _currentEnemy.Initialize(_statusEffectData, _enemyManager, _relicManager);
        if (_currentEnemy.IsFlying == true)
        {
            _currentEnemy.transform.position = _enemyManager.GetFlyingSpawnPoint();
        }
        _enemyManager.AddEnemy(_currentEnemy, -1, false);
        _enemyInfoManager.PopSpawn();
    }

    bool HasAnimationEnded()
    {
        // Without an Animator every phase counts as finished at once, so a full spawn completes
        // over consecutive frames.
        return _animator == null || _currentAnimationEnded == true;
    }

    void OnSpawnAnimationEnd()
    {
        // The state guard means a late callback cannot move a spawner that has already left
        // ENEMY_SPAWNING.
        if (_spawnerState == SpawnerState.ENEMY_SPAWNING)
        {
            _spawnerState = SpawnerState.SPAWNING_END;
        }
        PlayAnimation(_currentSpawnData.SpawnPointFinalAnimationTrigger);
        _currentEnemy.UnregisterOnSpawnAnimationEnd(OnSpawnAnimationEnd);
    }

    void PlayAnimation(string trigger)
    {
        if (_animator == null)
        {
            return;
        }
        if (AnimatorUtils.HasParameter(_animator, trigger))
        {
            // Cleared so HasAnimationEnded waits for AnimationEnded after this trigger fires.
            _currentAnimationEnded = false;
            _animator.SetTrigger(trigger);
        }
        else
        {
            _currentAnimationEnded = true;
        }
    }

    protected enum SpawnerState // Used to determine how this instance spawns
    {
        IDLE = 0,  // Doing nothing
        SPAWNING_START = 1,  // Instantiating 1st animation (particles)
        ENEMY_SPAWNING = 2,  // Instantiating 2nd animation (enemy)
        SPAWNING_END = 3,  // Instantiating 3rd animation (particles)
    }
}
