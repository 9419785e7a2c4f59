/*
 * An enemy that reaches the front by teleporting rather than walking, and only into slot 0. The
 * first accepted move call starts a charge animation, and the next one vanishes it. A coroutine
 * then waits for PreMoveVanishFinished before it relocates the transform. After a melee attack in
 * a turn, end-of-turn cleanup sends it back to the farthest empty ground slot through a second
 * coroutine, unless it is Thorned. Both coroutines hold CurrentlyActing while they run, and
 * TeleportingForward and TeleportingBack report the slot being left.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Enemies
{   
    public class TeleportEnemy : Enemy
    {
        /// <summary>
        /// Ground slot index read when the teleport starts and passed to TeleportingForward; -1
        /// when the enemy is not in the ground lane.
        /// </summary>
        private int _vacatedSlot = -1;
        /// <summary>
        /// True between the charging call and the teleporting call of Move; Attack clears it, so an
        /// attack cancels a pending charge.
        /// </summary>
        private bool _chargingMove;
        /// <summary>
        /// Set by a melee attack and consumed by DoEndOfTurnCleanup, which clears it.
        /// </summary>
        private bool _meleeAttackedThisTurn;
        /// <summary>
        /// Polled by both coroutines; PreMoveVanishFinished sets it, and each coroutine resets it
        /// to false before waiting.
        /// </summary>
        private bool _preMoveVanishFinished;

        /// <summary>
        /// Both events receive the slot index the enemy is leaving, raised before the transform
        /// moves.
        /// </summary>
        public System.Action<int> TeleportingForward;
        public System.Action<int> TeleportingBack;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // With FreeMovement on and a speed of 99, CalculateFreeMovement starts its search at
            // max(0, slot - 99), which is slot 0 for any realistic lane. Slot 0 is therefore
            // offered whenever it is empty; any nearer slot offered instead is refused by Move.
            FreeMovement = true;
            MaxMovement = 99;
        }

        /// <summary>
        /// Returns true only on the teleport call, and only then does the manager update slot
        /// occupancy. A move from slot 4 to slot 0 takes two turns: one to charge, one to vanish.
        /// </summary>
        public override bool Move(Vector3 targetPos, int slotIndex)
        {
            if (HasEffect(StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return false;
            }
            if (HasEffect(StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return false;
            }
            // Only a target of slot 0 is accepted; any other slot leaves the enemy where it is.
            if (slotIndex != 0)
            {
                return false;
            }

            if (!_chargingMove)
            {
                _chargingMove = true;
                _anim.SetBool("move_charge", true);
                return false;
            }
            
            // Read before the manager reassigns the slot after Move returns true, so this is still
            // the old slot.
            _vacatedSlot = _enemyManager.GetSlotIndexForGroundEnemy(this);
            _chargingMove = false;
            _anim.SetTrigger("vanish");
            _anim.SetBool("move_charge", false);
            StartCoroutine(MoveAtEndOfVanishAnimation(targetPos));
            return true;
        }

        public override void Attack(int range, Vector3 targetPos)
        {
            if (HasEffect(StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }
            
            base.Attack(range, targetPos);
            _chargingMove = false;
            // Range comes from the manager as slotIndex + 1, so a range of 1 means the attack came
            // from slot 0.
            if (range <= 1 && !_meleeAttackedThisTurn)
            {
                _meleeAttackedThisTurn = true;
            }
        }

        public override void DoEndOfTurnCleanup()
        {
            base.DoEndOfTurnCleanup();
            // The flag is cleared before the Thorned check, so a Thorned enemy stays put this turn
            // and does not retry the move back later.
            if (_meleeAttackedThisTurn)
            {
                _meleeAttackedThisTurn = false;
                if (HasEffect(StatusEffectType.Thorned))
                {
                    PlayThornedAnimation();
                    return;
                }
                StartCoroutine(MoveBack());
            }
        }
        
        /// <summary>
        /// Sets the flag that both coroutines poll each frame; until it is called, neither
        /// coroutine moves the enemy.
        /// </summary>
        public void PreMoveVanishFinished()
        {
            _preMoveVanishFinished = true;
        }
        
        private IEnumerator MoveAtEndOfVanishAnimation(Vector3 targetPos)
        {
            CurrentlyActing = true;
            _preMoveVanishFinished = false;
            
            while (!_preMoveVanishFinished)
            {
                yield return new WaitForEndOfFrame();
            }
            
            // The event fires before the transform moves.
            TeleportingForward?.Invoke(_vacatedSlot);
            transform.position = targetPos;
            
            // Checks to see if we are coming out of this position with a 'down' animation and
            // wait until that has finished in order to then complete the move.
            if (_anim.MMHasParameterOfType("is_emerging_enemy", AnimatorControllerParameterType.Bool)
                && _anim.GetBool("is_emerging_enemy"))
            {
                // Reset first so that only a completion reported after the move counts.
                _animationHasFinished = false;
                while (!_animationHasFinished)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            
            // Runs only after the vanish and any emerging animation have finished, so
            // CurrentlyActing stays true for the whole move.
            EndAction(true);
        }
        
        private IEnumerator MoveBack()
        {
            CurrentlyActing = true;
            PlayAnimation("vanish_back");
            // Stays false until the move back and its animation are done.
            CleanupHasFinished = false;
            _preMoveVanishFinished = false;

            while (!_preMoveVanishFinished)
            {
                yield return new WaitForEndOfFrame();
            }
            
            int initialSlot = _enemyManager.GetSlotIndexForGroundEnemy(this);
            // This call updates the ground slot occupancy itself and returns the position the
            // transform should take.
            Vector3 targetPos = _enemyManager.MoveEnemyToFarthestEmptyGroundSlot(this);
            int targetSlot = _enemyManager.GetSlotIndexForGroundEnemy(this);
            // When no farther empty slot exists, or the enemy is not in the ground lane, both
            // reads match, so the enemy stays in place and no event fires; the animation wait
            // below still runs.
            if (initialSlot != targetSlot)
            {
                TeleportingBack?.Invoke(initialSlot);   
                transform.position = targetPos;
            }
            
            _animationHasFinished = false;
            while (!_animationHasFinished)
            {
                yield return new WaitForEndOfFrame();
            }
            
            EndAction(false);
            CleanupHasFinished = true;
        }
    }
}
