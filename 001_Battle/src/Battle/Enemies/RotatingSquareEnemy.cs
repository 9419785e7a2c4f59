/*
 * Moves an enemy around a square of four positions spanning two neighbouring columns, one flying
 * and one ground slot each, advancing one corner per special move. Start waits one frame, then
 * finds which slot list holds the enemy and sets the starting corner in _currentRotation.
 * StartSpecialMove then hands the slot over in the enemy manager's arrays, updates the flying flag
 * and tweens the enemy to the new corner. The normal Move is turned off, so the enemy only moves
 * through StartSpecialMove.
 */
using System.Collections.Generic;
using Battle.StatusEffects;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace Battle.Enemies;

public class RotatingSquareEnemy : SpecialMovementEnemy
{
    [Header("Rotating Square Params")]
    public float MoveSpeed = 1f;

    public float FlyingYOffset = 1f;

    /// <summary>
    /// Corner index: 0 and 1 are flying, 2 and 3 are ground; -1 means Start has not placed the
    /// enemy yet.
    /// </summary>
    private int _currentRotation = -1;

    /// <summary>
    /// Index of the slot the enemy holds now, in whichever array the corner uses.
    /// </summary>
    private int _previousSlotIndex = -1;

    [SerializeField]
    private string _moveAnim = "moving";

    protected virtual void Awake()
    {
        _anim = GetComponent<Animator>();
    }

    private System.Collections.IEnumerator Start()
    {
        // Waiting to the end of the frame lets the enemy manager register this enemy in its slots
        // before they are queried.
        yield return new WaitForEndOfFrame();
        if (_currentRotation < 0)
        {
            int flyingSlotIndex = _enemyManager.GetSlotIndexForFlyingEnemy(this);
            if (flyingSlotIndex >= 0)
            {
                _previousSlotIndex = flyingSlotIndex;
                IsFlying = true;
                enemyTypes |= EnemyType.Flying;
                _currentRotation = 0;
                float flyingZOffset = -0.5f;
                // If the slot to the left already holds a rotating square, this enemy starts at
                // corner 1, one step ahead. The z offset of -1 matches the offset a move into
                // corner 1 uses.
                if (flyingSlotIndex > 0)
                {
                    Enemy flyingEnemyAtSlot = _enemyManager.GetFlyingEnemyAtSlot(flyingSlotIndex - 1);
                    if (flyingEnemyAtSlot != null && flyingEnemyAtSlot is RotatingSquareEnemy)
                    {
                        _currentRotation = 1;
                        flyingZOffset = -1f;
                    }
                }
                transform.position += new Vector3(0f, FlyingYOffset, flyingZOffset);
            }
            else
            {
                int groundSlotIndex = _enemyManager.GetSlotIndexForGroundEnemy(this);
                if (groundSlotIndex >= 0)
                {
                    _previousSlotIndex = groundSlotIndex;
                    IsFlying = false;
                    enemyTypes &= ~EnemyType.Flying;
                    _currentRotation = 3;
                    float groundZOffset = 0f;
                    // Same rule on the ground: a rotating square on the left means corner 2, with
                    // the -0.1 z offset a move into corner 2 uses.
                    if (groundSlotIndex > 0)
                    {
                        Enemy groundEnemyAtSlot = _enemyManager.GetGroundEnemyAtSlot(groundSlotIndex - 1);
                        if (groundEnemyAtSlot != null && groundEnemyAtSlot is RotatingSquareEnemy)
                        {
                            _currentRotation = 2;
                            groundZOffset = -0.1f;
                        }
                    }
                    transform.position += new Vector3(0f, 0f, groundZOffset);
                }
            }
        }
    }

    public override void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
    {
        // When thorned or stunned, the enemy keeps its slot and corner and only plays the effect
        // animation.
        isMoving = false;
        if (HasEffect(StatusEffectType.Thorned))
        {
            PlayThornedAnimation();
            return;
        }
        if (HasEffect(StatusEffectType.Stunned))
        {
            PlayStunnedAnimation();
            return;
        }
        isMoving = true;
        Vector3 targetPosition = Vector3.zero;
        switch (_currentRotation)
        {
            // Corner 0 steps right one flying slot to corner 1. A slot is cleared only if it still
            // points to this enemy, so an enemy that took it over is not removed.
            case 0:
                if (flyingSlots[_previousSlotIndex].Enemy == this)
                {
                    flyingSlots[_previousSlotIndex].Enemy = null;
                }

                _previousSlotIndex++;
                flyingSlots[_previousSlotIndex].Enemy = this;
                targetPosition = flyingSlots[_previousSlotIndex].Position + new Vector3(0f, FlyingYOffset, -1f);
                IsFlying = true;
                enemyTypes |= EnemyType.Flying;
                _currentRotation = 1;
                break;
            // Corner 1 drops straight down to the ground slot at the same index.
            case 1:
                if (flyingSlots[_previousSlotIndex].Enemy == this)
                {
                    flyingSlots[_previousSlotIndex].Enemy = null;
                }

                groundSlots[_previousSlotIndex].Enemy = this;
                targetPosition = groundSlots[_previousSlotIndex].Position + new Vector3(0f, 0f, -0.1f);
                IsFlying = false;
                enemyTypes &= ~EnemyType.Flying;
                _currentRotation = 2;
                break;
            // Corner 2 steps left one ground slot to corner 3.
            case 2:
                if (groundSlots[_previousSlotIndex].Enemy == this)
                {
                    groundSlots[_previousSlotIndex].Enemy = null;
                }

                _previousSlotIndex--;
                groundSlots[_previousSlotIndex].Enemy = this;
                targetPosition = groundSlots[_previousSlotIndex].Position + new Vector3(0f, 0f, 0f);
                IsFlying = false;
                enemyTypes &= ~EnemyType.Flying;
                _currentRotation = 3;
                break;
            // Corner 3 rises to the flying slot at the same index, closing the square.
            case 3:
                if (groundSlots[_previousSlotIndex].Enemy == this)
                {
                    groundSlots[_previousSlotIndex].Enemy = null;
                }

                flyingSlots[_previousSlotIndex].Enemy = this;
                targetPosition = flyingSlots[_previousSlotIndex].Position + new Vector3(0f, FlyingYOffset, -0.5f);
                IsFlying = true;
                enemyTypes |= EnemyType.Flying;
                _currentRotation = 0;
                break;
        }
        _anim.SetBool(_moveAnim, value: true);
        // The Vector2 conversion drops z, so only x and y distance set the time. For example, 3
        // units at MoveSpeed 1.5 take 2 seconds.
        var time = Mathf.Abs(Vector2.Distance(targetPosition, transform.position)) / MoveSpeed;
        transform.DOMove(targetPosition, time).onComplete += SpecialMoveComplete;
    }

    private void SpecialMoveComplete()
    {
        _anim.SetBool(_moveAnim, value: false);
        isMoving = false;
    }

    /// <summary>
    /// Always false, so the regular slot movement never moves this enemy.
    /// </summary>
    public override bool Move(Vector3 position, int slotIndex = -1)
    {
        return false;
    }

    /// <summary>
    /// Only hides the vine animation. It does not end the enemy's action.
    /// </summary>
    protected override void OnVinesAnimationEnded()
    {
        _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
        _vineAnimation.gameObject.SetActive(false);
    }
}
