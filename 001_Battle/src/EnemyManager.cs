/*
 * Lays out three parallel lanes of enemy slots (ground, flying and stationary), all the same
 * length, between the player and the spawn point. It records which enemy holds each slot, keeping
 * a flat Enemies list and per-type counts alongside. Initialize must run first: it creates the
 * arrays, places the slots and spawns the starter enemies. TakeTurns runs special movers until
 * none is moving, then gives each slot one action, from nearest the player outward. Each action
 * chooses between attacking and moving through TellEnemyToTakeAction, and a counter tracks
 * operations that should hold back victory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using MoreMountains.Feedbacks;
using Battle.StatusEffects;
using DG.Tweening;
using Rewired;
using UnityEngine;
using Relics;
using UnityEngine.Events;
using UnityEngine.UI;

public class EnemyManager : MonoBehaviour
{
   
    /// <summary>
    /// Index 0 of each lane is nearest the player, and the last index is the spawn point used by
    /// the spawn-point methods.
    /// </summary>
    private EnemySlot[] _groundSlots;
    private EnemySlot[] _flyingSlots;
    private EnemySlot[] _stationarySlots;

    [SerializeField]
    private int _debugNumberOfSlots = 7;
    [SerializeField]
    private float _groundEnemiesHeight;
    [SerializeField]
    private float _flyingEnemiesHeight = 1;
    [SerializeField] 
    private float _meleeRangeOffset = 1;
    // Give stationary enemies their own height, to not have their hit boxes cause weirdness with normal grid placement.
    private float _stationaryOffset = 1.3f;
    private Vector2 _playerPosition;
    private Vector2 _spawnPosition;
    /// <summary>
    /// Every enemy tracked in any lane; EnemiesAnimating, AllValidEnemiesDead and NumDamagedEnemies
    /// iterate it.
    /// </summary>
    public List<Enemy> Enemies = new List<Enemy>();
    /// <summary>
    /// Lanes in the order ground, flying, stationary; RemoveEnemy searches them in that order.
    /// </summary>
    private List<EnemySlot[]> _allSlots = new List<EnemySlot[]>();
    public int FlyingEnemyCount { get; protected set; }
    /// <summary>
    /// Stationary enemies are counted here as well, since AddStationaryEnemy increments this count.
    /// </summary>
    public int GroundEnemyCount { get; protected set; }
    /// <summary>
    /// Enemies in any lane that are SpecialMovementEnemy; each gets StartSpecialMove at the
    /// beginning of every turn.
    /// </summary>
    private List<SpecialMovementEnemy> _specialMovementEnemies = new List<SpecialMovementEnemy>();

    /// <summary>
    /// True from the start of ResolveEnemyTurns until every slot has acted; TakeTurns returns at
    /// once, so callers watch this.
    /// </summary>
    public bool EnemiesActing { get; protected set; }
    public float groundEnemiesHeight => _groundEnemiesHeight;
    public float flyingEnemiesHeight => _flyingEnemiesHeight;
    public Vector2 playerPosition => _playerPosition;
    public int ongoingVictoryBlockingOperations => _ongoingVictoryBlockingOperations;

    /// <summary>
    /// A numberOfSlots of zero or less falls back to _debugNumberOfSlots; the lookup methods below
    /// index arrays that are null until this runs.
    /// </summary>
    public void Initialize(Vector2 playerPosition, Vector2 spawnPosition, int numberOfSlots, 
        List<StarterSpawn> starterSpawns, StatusEffectData statusEffectData, RelicManager relicManager)
    {
        int slots = numberOfSlots > 0 ? numberOfSlots : _debugNumberOfSlots;
        _groundSlots = new EnemySlot[slots];
        _flyingSlots = new EnemySlot[slots];
        _stationarySlots = new EnemySlot[slots];
        // The same array objects are stored, so slot writes made through either reference are seen
        // by both.
        _allSlots.Add(_groundSlots);
        _allSlots.Add(_flyingSlots);
        _allSlots.Add(_stationarySlots);

        _playerPosition = playerPosition;
        _spawnPosition = spawnPosition;
        
        GenerateSlots(_playerPosition, _spawnPosition, slots);
        AddStarterEnemies(starterSpawns, statusEffectData, relicManager);
    }

    /// <summary>
    /// Places each starter spawn in its lane, logging and skipping entries with an out-of-range
    /// slot, missing spawn data, or a prefab with no Enemy component.
    /// </summary>
    private void AddStarterEnemies(List<StarterSpawn> starterSpawns, StatusEffectData statusEffectData, RelicManager relicManager)
    {
        int bossIconIndex = 0;
        foreach (var starterSpawn in starterSpawns)
        {
            Vector3 spawnPos;
            bool isStationary = false;
            switch (starterSpawn.spawnerType)
            {
                case WaveGroup.WaveType.STATIONARY:
                    if (starterSpawn.slot >= _stationarySlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }
                    spawnPos = GetSpawnPointForStationarySlot(starterSpawn.slot);
                    isStationary = true;
                    break;
                case WaveGroup.WaveType.FLYING:
                    if (starterSpawn.slot >= _flyingSlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }
                    spawnPos = GetSpawnPointForFlyingSlot(starterSpawn.slot);
                    break;
                case WaveGroup.WaveType.GROUND:
                    if (starterSpawn.slot >= _groundSlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }
                    spawnPos = GetSpawnPointForGroundSlot(starterSpawn.slot);
                    break;
                // Any other wave type takes a ground slot position and is added through AddEnemy
                // without the flying override.
                default:
                    spawnPos = GetSpawnPointForGroundSlot(starterSpawn.slot);
                    break;
            }

            // An entry without spawn data or prefab is logged and skipped.
            if (starterSpawn?.spawnData?.enemyPrefab == null)
            {
                Debug.LogError("Incorrectly formatted starter spawns causing issues. Verify this battle's spawn config. Spawn data: " + starterSpawn);
                continue;
            }
            
            GameObject spawned = Instantiate(starterSpawn.spawnData.enemyPrefab, spawnPos, Quaternion.identity, transform);
            Enemy newEnemy = spawned?.GetComponentInChildren<Enemy>();

            if (newEnemy == null)
            {
                Debug.LogError("Incorrectly formatted starter spawns causing issues. Verify this battle's spawn config." + starterSpawn);
                // Only this spawn is dropped; the starter spawns after it still come.
                Destroy(spawned);
                continue;
            }

            if (newEnemy.HealthBarObj == null)
            {
                // Only enemies without a health bar use this index, numbered in spawn order; three
                // such enemies get 0, 1 and 2.
                newEnemy.currentBossIconIndex = bossIconIndex++;
            }
            
            newEnemy.Initialize(statusEffectData, this, relicManager);
            
            if (isStationary)
            {
                AddStationaryEnemy(newEnemy, starterSpawn.slot);
            }
            else
            {
                // The FLYING wave type forces the flying lane even when the prefab is not marked
                // as flying.
                AddEnemy(newEnemy, starterSpawn.slot, starterSpawn.spawnerType == WaveGroup.WaveType.FLYING);
            }
        }
    }

    /// <summary>
    /// Slots are spaced evenly from just past the player toward the spawn point. With the player at
    /// x 0, the spawn at x 14, 7 slots and an offset of 1, the width is 2 and the slots sit at x 1,
    /// 3, 5 and so on up to 13. When the spawn lies left of the player, sign is -1 and the slots
    /// extend left.
    /// </summary>
    private void GenerateSlots(Vector3 playerPosition, Vector2 spawnPosition, int numberOfSlots)
    {
        float penaltyZoneWidth = Mathf.Abs(playerPosition.x - spawnPosition.x)/numberOfSlots;
        int sign = playerPosition.x < spawnPosition.x ? 1 : -1;

        for (int i = 0; i < numberOfSlots; i++)
        {
            float xValue = playerPosition.x + _meleeRangeOffset*sign + (penaltyZoneWidth*i)*sign;
            Vector2 slotPosition = new Vector2(xValue, _groundEnemiesHeight);
            Vector2 flyingSlotPosition = new Vector2(xValue, _flyingEnemiesHeight);
            // The stationary offset is always added in +x, whichever side the spawn is on.
            Vector2 stationarySlotPosition = new Vector2(xValue + _stationaryOffset, _groundEnemiesHeight);
            _groundSlots[i] = new EnemySlot(slotPosition, null, i);
            _flyingSlots[i] = new EnemySlot(flyingSlotPosition, null, i);
            _stationarySlots[i] = new EnemySlot(stationarySlotPosition, null, i);
        }
    }
    
    // This is useful for editor visualization, to help us see our slots.
    private void OnDrawGizmos()
    {
        if (_groundSlots != null && _groundSlots.Length != 0)
        {
            for (int i = 0; i < _groundSlots.Length; i++)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawCube(_groundSlots[i].Position, Vector2.one*.5f);    
            }
        }
        
        Gizmos.color = Color.red;
        // The red cube marks the melee point at +x from the player position.
        Gizmos.DrawCube(_playerPosition + new Vector2(_meleeRangeOffset, 0), Vector2.one*.5f);    
    }

    /// <summary>
    /// A negative atSlot places the enemy at the spawn point, which is the lane's last slot. An
    /// occupied target slot logs and leaves the enemy untracked, in no list.
    /// </summary>
    public void AddEnemy(Enemy enemy, int atSlot = -1, bool isFlyingOverride = false)
    {
        EnemySlot slot;
        if (enemy.IsFlying || isFlyingOverride)
        {
            // Setting both flags makes the counting below and the later removal treat the enemy as
            // flying.
            enemy.enemyTypes |= Enemy.EnemyType.Flying;
            enemy.IsFlying = true;
            // A negative atSlot picks the last slot, which is the spawn point.
            slot = atSlot >= 0 ? _flyingSlots[atSlot] : _flyingSlots[_flyingSlots.Length - 1];
        }
        else
        {
            slot = atSlot >= 0 ? _groundSlots[atSlot] : _groundSlots[_groundSlots.Length - 1];
        }
        
        if (slot.Enemy != null)
        {
            Debug.LogError("EnemyManager::AddEnemy(): Attempted to overwrite existing enemy! " + slot.Enemy.name);
            return;
        }

        if (enemy is SpecialMovementEnemy special)
        {
            _specialMovementEnemies.Add(special);
        }
        
        slot.Enemy = enemy;
        Enemies.Add(enemy);
        if (enemy.IsFlying)
        {
            FlyingEnemyCount++;
        } else
        {
            GroundEnemyCount++;
        }
    }

    /// <summary>
    /// Returns -1 for an enemy not in the ground lane, such as a flying or stationary one.
    /// </summary>
    public int GetSlotIndexForGroundEnemy(Enemy enemy)
    {
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            if (_groundSlots[i].Enemy == enemy)
            {
                return i;
            }
        }

        return -1;
    }

    public int GetSlotIndexForFlyingEnemy(Enemy enemy)
    {
        for (int i = 0; i < _flyingSlots.Length; i++)
        {
            if (_flyingSlots[i] != null && _flyingSlots[i].Enemy == enemy)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// These three getters do not bounds-check, so the index must lie within the lane length.
    /// </summary>
    public Enemy GetFlyingEnemyAtSlot(int index)
    {
        return _flyingSlots[index].Enemy;
    }

    public Enemy GetGroundEnemyAtSlot(int index)
    {
        return _groundSlots[index].Enemy;
    }

    public Enemy GetStationaryEnemyAtSlot(int index)
    {
        return _stationarySlots[index].Enemy;
    }

    /// <summary>
    /// Counted as a ground enemy; a slot that is already taken logs and leaves the enemy untracked.
    /// </summary>
    public void AddStationaryEnemy(Enemy enemy, int slot)
    {
        if (_stationarySlots[slot].Enemy != null)
        {
            Debug.LogError("EnemyManager::AddEnemy(): Attempted to overwrite enemy in stationary slot " + slot);
            return;
        }

        if (enemy is SpecialMovementEnemy special)
        {
            _specialMovementEnemies.Add(special);
        }

        _stationarySlots[slot].Enemy = enemy;
        Enemies.Add(enemy);
        GroundEnemyCount++;
    }

    /// <summary>
    /// Stops at the first lane that held the enemy. An enemy found in no slot is also not removed
    /// from Enemies.
    /// </summary>
    public void RemoveEnemy(Enemy enemy)
    {
        if (enemy is SpecialMovementEnemy special)
        {
            _specialMovementEnemies.Remove(special);
        }
        
        foreach (EnemySlot[] slots in _allSlots)
        {
            if (RemoveEnemyFromSlots(enemy, slots)) return;
        }
    }

    private bool RemoveEnemyFromSlots(Enemy enemy, EnemySlot[] slots)
    {
        // An enemy with a death spawner has its slot refilled by a stationary enemy, unless the
        // stationary slot at that index is already taken. Either way its own count drops.
        SpawnEnemyOnDeath spawner = enemy.GetComponent<SpawnEnemyOnDeath>();
        foreach (EnemySlot slot in slots)
        {
            if (slot.Enemy == enemy)
            {
                slot.Enemy = null;
                Enemies.Remove(enemy);
                if (spawner != null)
                {
                    // The refill goes in the stationary lane at the same index and is positioned
                    // at the dying enemy's own slot position. It takes its status-effect data from
                    // the dying enemy.
                    if (!GetStationaryEnemyAtSlot(slot.Index))
                    {
                        GameObject spawnedObject = Instantiate(spawner.enemyPrefabToSpawn, slot.Position, Quaternion.identity);
                        Enemy newEnemy = spawnedObject.GetComponent<Enemy>();
                        newEnemy.Initialize(enemy.GetComponentInChildren<StatusEffectIconManager>().EffectData, this,
                            enemy.relicManager);
                        // This increments GroundEnemyCount before the decrement below, so a ground
                        // enemy replaced this way leaves the count unchanged.
                        AddStationaryEnemy(newEnemy, slot.Index);
                    }
                }
                if (enemy.IsFlying)
                {
                    FlyingEnemyCount--;
                }
                else
                {
                    GroundEnemyCount--;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The spawn point is the last slot of the lane.
    /// </summary>
    public bool IsGroundSpawnPointClear()
    {
        return _groundSlots[_groundSlots.Length - 1].Enemy == null;
    }

    public bool IsFlyingSpawnPointClear()
    {
        return _flyingSlots[_flyingSlots.Length - 1].Enemy == null;
    }

    /// <summary>
    /// Out-of-range indices, negative ones included, report not clear.
    /// </summary>
    public bool IsGroundSlotClear(int slot)
    {
        return slot >= 0 && slot < _groundSlots.Length && _groundSlots[slot].Enemy == null;
    }

    public bool IsStationarySlotClear(int slot)
    {
        // An index past the end logs and counts as not clear.
        if (slot >= _stationarySlots.Length)
        {
            Debug.LogError($"Attempting to place a stationary enemy in slot {slot} when array is only size {_stationarySlots.Length}.");
            return false;
        }
        
        return _stationarySlots[slot].Enemy == null;
    }

    public Vector3 GetGroundSpawnPoint()
    {
        return _groundSlots[_groundSlots.Length - 1].Position;
    }

    public Vector3 GetFlyingSpawnPoint()
    {
        return _flyingSlots[_flyingSlots.Length - 1].Position;
    }

    public Vector3 GetSpawnPointForGroundSlot(int slot)
    {
        return _groundSlots[slot].Position;
    }

    public Vector3 GetSpawnPointForStationarySlot(int slot)
    {
        // An index outside the lane logs and falls back to the last slot's position.
        if (slot >= 0 && slot < _stationarySlots.Length)
        {
            return _stationarySlots[slot].Position;
        }
        
        Debug.LogError("EnemyManager::GetSpawnPointForStationarySlot(): Slot requested was out of bounds, returning last slot position");
        return _stationarySlots[_stationarySlots.Length - 1].Position;
    }

    public Vector3 GetSpawnPointForFlyingSlot(int slot)
    {
        return _flyingSlots[slot].Position;
    }

    /// <summary>
    /// Starts the turn coroutine and returns at once; EnemiesActing reports when the turn is over.
    /// </summary>
    public void TakeTurns()
    {
        StartCoroutine(ResolveEnemyTurns());
    }

    /// <summary>
    /// Updates slot occupancy itself and returns the position the caller should move to. With 7
    /// slots, an enemy at slot 2 and slots 3 and 5 empty, the search runs down from 5 and picks 5.
    /// The last slot, the spawn point, is never chosen, and Vector3.zero comes back for an enemy
    /// not in the ground lane.
    /// </summary>
    public Vector3 MoveEnemyToFarthestEmptyGroundSlot(Enemy enemy)
    {
        int slot = -1;
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            if (enemy == _groundSlots[i].Enemy)
            {
                slot = i;
                break;
            }
        }

        if (slot == -1)
        {
            Debug.LogWarning("EnemyManager::MoveEnemyToFarthestEmptyGroundSlot(): Asked to move enemy that is not in our slots");
            return Vector3.zero;
        }
        
        int newSlot = GetFarthestEmptyGroundSlot(slot);
        
        // If the return value is negative, there weren't any empty slots, so return current position.
        if (newSlot < 0)
        {
            // The occupancy is unchanged here, so the enemy keeps its current position.
            return _groundSlots[slot].Position;
        }
        
        // If we are here, move our enemy and return its new position.
        _groundSlots[slot].Enemy = null;
        _groundSlots[newSlot].Enemy = enemy;

        return _groundSlots[newSlot].Position;
    }

    public bool EnemiesAnimating()
    {
        foreach (var enemy in Enemies)
        {
            if (enemy.CurrentlyActing)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when every remaining enemy is flagged ignoreForVictoryCheck; an empty list also returns
    /// true.
    /// </summary>
    public bool AllValidEnemiesDead()
    {
        foreach (var enemy in Enemies)
        {
            if (!enemy.ignoreForVictoryCheck)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scans from the second-to-last slot down to minSlot and returns the first empty one, or -1.
    /// The enemy's own slot is occupied, so it is never returned.
    /// </summary>
    private int GetFarthestEmptyGroundSlot(int minSlot)
    {
        for (int i = _groundSlots.Length - 2; i >= minSlot; i--)
        {
            if (_groundSlots[i].Enemy == null)
            {
                return i;
            }
        }

        return -1;
    }

    private IEnumerator ResolveEnemyTurns()
    {
        EnemiesActing = true;
        
        // Special movers all start together and finish before any slot takes its normal action.
        foreach (SpecialMovementEnemy special in _specialMovementEnemies)
        {
            special.StartSpecialMove(_groundSlots, _flyingSlots);
        }

        bool anySpecialEnemiesMoving = true;
        if (_specialMovementEnemies.Count > 0)
        {
            // Whenever there is at least one special mover, this loop waits at least one frame,
            // even if none of them is moving.
            while (anySpecialEnemiesMoving)
            {
                anySpecialEnemiesMoving = false;
                foreach (SpecialMovementEnemy special in _specialMovementEnemies)
                {
                    if (special.isMoving)
                    {
                        anySpecialEnemiesMoving = true;
                        break;
                    }
                }

                yield return null;
            }
        }

        // Each index runs ground, then flying, then stationary, waiting for each enemy to stop
        // acting. Moves only ever go to lower indices, and those indices have already been
        // processed, so each enemy acts at most once per turn.
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            Enemy groundEnemy = TellEnemyToTakeAction(_groundSlots, i);
            while (groundEnemy != null && groundEnemy.CurrentlyActing)
            {
                yield return new WaitForEndOfFrame();
            }
            Enemy flyingEnemy = TellEnemyToTakeAction(_flyingSlots, i);
            while (flyingEnemy != null && flyingEnemy.CurrentlyActing)
            {
                yield return new WaitForEndOfFrame();
            }  
            
            Enemy stationaryEnemy = TellEnemyToTakeAction(_stationarySlots, i);
            while (stationaryEnemy != null && stationaryEnemy.CurrentlyActing)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        EnemiesActing = false;
    }

    /// <summary>
    /// spacesToPlayer is slotIndex + 1. At slot 0 a melee-capable enemy attacks. Elsewhere an enemy
    /// attacks when it is in range and either its lane's front slot is occupied or it prefers
    /// range; a ranged-only enemy attacks regardless. Otherwise it moves. For example, an enemy at
    /// slot 2 with AttackRange 3 is in range, but with slot 0 empty and no range preference it
    /// advances instead.
    /// </summary>
    private Enemy TellEnemyToTakeAction(EnemySlot[] slots, int slotIndex)
    {
        Enemy enemyToActThisSlot = slots[slotIndex].Enemy;

        if (enemyToActThisSlot == null)
        {
            return null;
        }
        
        // See if the enemy has any turn start logic it should try before moving.
        // Moving entirely depends on this logic not issuing any actions could 
        // result in the enemy not doing anything or bugging out.
        enemyToActThisSlot.PreMoveTurnAction();
        
        int spacesToPlayer = slotIndex + 1;
        
        if (slotIndex == 0 && !enemyToActThisSlot.IsOnlyRanged)
        {
            enemyToActThisSlot.Attack(spacesToPlayer, _playerPosition);
        }
        else
        {
            // Always attack a player directly in front, rather than moving.
            if (IsInAttackRange(slotIndex, enemyToActThisSlot.AttackRange) &&
                (slots[0].Enemy != null || enemyToActThisSlot.RangeOverMelee))
            {
                enemyToActThisSlot.Attack(spacesToPlayer, _playerPosition);
            }
            else
            {
                if (enemyToActThisSlot.IsOnlyRanged)
                {
                    enemyToActThisSlot.Attack(spacesToPlayer, _playerPosition);
                    return enemyToActThisSlot;
                }

                int targetSlot;
                if (enemyToActThisSlot.FreeMovement)
                {
                    targetSlot = CalculateFreeMovement(slots, slotIndex, enemyToActThisSlot.MaxMovement);
                }
                else
                {
                    targetSlot = CalculateMovement(slots, slotIndex, enemyToActThisSlot.defaultMovement, enemyToActThisSlot.MaxMovement);
                }
                // Slot occupancy changes only when Move accepts; a refused move leaves the lane as
                // it was.
                if (targetSlot != slotIndex)
                {
                    if (enemyToActThisSlot.Move(slots[targetSlot].Position, targetSlot))
                    {
                        slots[targetSlot].Enemy = enemyToActThisSlot;
                        slots[slotIndex].Enemy = null;
                    }
                }
                // Enemy could not move.
                else
                {
                    bool moveAndShoot = false;
                    WalkEnemy walkEnemy = enemyToActThisSlot as WalkEnemy;
                    if (walkEnemy != null)
                    {
                        moveAndShoot = walkEnemy.MoveAndShoot;
                    }
                    
                    if (moveAndShoot)
                    {
                        walkEnemy.DoMoveAndShootAttack();
                    }
                }
            }
        }

        return enemyToActThisSlot;
    }

    /// <summary>
    /// Checks only the target slot, so an enemy can pass over occupied slots. Within defaultMove it
    /// tries the farthest forward slot first, then extends up to maxMove. For example, at slot 5
    /// with defaultMove 2 and maxMove 4, it checks slots 3 and 4, then 2 and 1, and otherwise stays
    /// at 5.
    /// </summary>
    private int CalculateMovement(EnemySlot[] slots, int slot, int defaultMove, int maxMove)
    {
        if (slot == 0)
        {
            return 0;
        }
        
        // Capping at slot keeps slot - i from going below 0.
        for (int i = Math.Min(slot, defaultMove); i > 0; i--)
        {
            if (slots[slot - i].Enemy == null)
            {
                return slot - i;
            }
        }

        maxMove = Math.Min(slot, maxMove);
        if (maxMove > defaultMove)
        {
            for (int i = defaultMove + 1; i <= maxMove; i++)
            {
                if (slots[slot - i].Enemy == null)
                {
                    return slot - i;
                }
            }
        }

        return slot;
    }

    private int CalculateFreeMovement(EnemySlot[] slots, int currentSlot, int enemyMovementSpeed)
    {
        if (currentSlot == 0)
        {
            return 0;
        }

        // Takes the empty slot closest to the player within range. With currentSlot 5 and a speed
        // of 2, it looks at slot 3 up to slot 5.
        for (int i = Math.Max(0, currentSlot - enemyMovementSpeed); i <= currentSlot; i++)
        {
            if (slots[i].Enemy == null)
            {
                return i;
            }
        }
            
        // Reached when every slot in range is full; the enemy's own slot is never empty, so the
        // loop cannot return it.
        return currentSlot;
    }

    private bool IsInAttackRange(int slot, int attackRange)
    {
        // Slot 0 is one space from the player, so an enemy at slot 2 needs an attack range of at
        // least 3.
        return slot + 1 <= attackRange;
    }

    public int NumDamagedEnemies()
    {
        int numDamaged = 0;
        foreach (Enemy enemy in Enemies)
        {
            // Counts only enemies below their starting health that can be healed.
            if (enemy.CurrentHealth < enemy.StartingHealth && enemy.CanBeHealed) numDamaged++;
        }

        return numDamaged;
    }

    /// <summary>
    /// Raised by CreateVictoryBlockingOperation and lowered by ResolveVictoryBlockingOperation or
    /// WaitAndResolveVictoryBlocker; exposed through ongoingVictoryBlockingOperations.
    /// </summary>
    private int _ongoingVictoryBlockingOperations = 0;

    public void CreateVictoryBlockingOperation()
    {
        _ongoingVictoryBlockingOperations++;
    }

    public void ResolveVictoryBlockingOperation()
    {
        _ongoingVictoryBlockingOperations--;
    }

    /// <summary>
    /// Must be run as a coroutine; the decrement happens only after the delay in seconds has
    /// passed.
    /// </summary>
    public IEnumerator WaitAndResolveVictoryBlocker(float delay)
    {
        yield return new WaitForSeconds(delay);
        _ongoingVictoryBlockingOperations--;
    }

    /// <summary>
    /// A class, so every lane array and caller shares the same slot object; Index equals the slot's
    /// position in its lane.
    /// </summary>
    public class EnemySlot
    {
        public Vector3 Position = Vector3.zero;
        public Enemy Enemy;
        public int Index;

        public EnemySlot(Vector3 position, Enemy enemy, int index)
        {
            Position = position;
            Enemy = enemy;
            Index = index;
        }
    }
}
