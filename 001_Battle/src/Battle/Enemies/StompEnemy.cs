/*
 * Drives an enemy that moves and attacks by jumping. Move and Attack set a stomp state and fire
 * the jump trigger, StartJumpDust launches a DOTween jump, and on landing the state chooses the
 * next step. An attack jumps onto the target, deals melee damage and applies melee status effects
 * once the landing animation ends, then jumps back to the saved spot. Plain moves and returns
 * simply end the action. A separate dust animator is detached while jumping and destroyed along
 * with the enemy.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies
{
    public class StompEnemy : Enemy
    {
        /// <summary>
        /// The first two hashes drive the enemy's own animator and the last two drive the dust
        /// animator.
        /// </summary>
        private static readonly int StartJump = Animator.StringToHash("StartJump");
        private static readonly int StartLand = Animator.StringToHash("StartLand");
        private static readonly int Jump = Animator.StringToHash("Jump");
        private static readonly int Land = Animator.StringToHash("Land");

        [Header("Stomp Params")]
        public float moveTime = 1f;

        public float attackTime = 0.65f;
        public float jumpForce = 4f;
        public float landingScreenshakeWeight = .5f;
        public float landingScreenshakeTime = .25f;

        [Header("Stomp Refs")]
        [SerializeField]
        private Animator _dustEffectAnim;

        private Vector2 _returnToPos;
        private Vector2 _targetPos;
        /// <summary>
        /// Captured as a local offset at Start and reused as a world offset once the dust has been
        /// unparented.
        /// </summary>
        private Vector3 _dustEffectOffset;

        // To facilitate anim event callbacks
        private StompState _stompState;
        /// <summary>
        /// The state is the only thing carried from Move or Attack through the jump to the landing,
        /// so it must be set before StartMove.
        /// </summary>
        private enum StompState
        {
            JumpingToMove,
            JumpingToAttack,
            JumpingToReturn
        }

        private void Start()
        {
            // Read before the dust is ever unparented, so it holds the dust's offset from the
            // enemy.
            _dustEffectOffset = _dustEffectAnim.transform.localPosition;
        }

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            // Can't telegraph if thorned or stunned
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return false;
            }

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return false;
            }

            _stompState = StompState.JumpingToMove;
            // This only flags the action and fires the animation trigger; the body moves once
            // StartJumpDust runs.
            StartMove(position);
            return true;
        }

        private void StartMove(Vector3 targetPos)
        {
            // Stays true until EndAction runs after the final landing.
            CurrentlyActing = true;
            _targetPos = targetPos;
            
            _anim.SetTrigger(StartJump);
        }

        private void StartJumpDust()
        {
            var dustTransform = _dustEffectAnim.transform;
            // Detached so the dust stays where the jump began while the enemy moves away.
            dustTransform.SetParent(null);
            dustTransform.position = transform.position + _dustEffectOffset;

            _dustEffectAnim.SetTrigger(Jump);
            
            // The jump starts here, in step with the jump dust, not when the trigger is set.
            JumpToLocation(_targetPos);
        }

        private void JumpToLocation(Vector3 targetPos)
        {
            // Only plain moves use moveTime; attack jumps and return jumps both use attackTime.
            var time = _stompState == StompState.JumpingToMove ? moveTime : attackTime;
            
            // One jump of power jumpForce at linear pace; its completion goes to JumpComplete.
            transform.DOJump(targetPos, jumpForce, 1, time)
                .SetEase(Ease.Linear)
                .onComplete += JumpComplete;
        }

        private void JumpComplete()
        {
            _anim.SetTrigger(StartLand);

            switch (_stompState)
            {
                case StompState.JumpingToMove:
                    // Moves and returns just wait for landing and end, while attacks strike after
                    // landing.
                    StartCoroutine(WaitForLandingAndFinishMove());
                    break;
                case StompState.JumpingToAttack:
                    StartCoroutine(WaitForLandingAndAttack());
                    break;
                case StompState.JumpingToReturn:
                    StartCoroutine(WaitForLandingAndFinishMove());
                    break;
            }
        }

        private void StartLandingDust()
        {
            _dustEffectAnim.transform.position = transform.position + _dustEffectOffset;
                
            _dustEffectAnim.SetTrigger(Land);

            // Only plain moves shake the camera; attack and return landings do not.
            if (_stompState == StompState.JumpingToMove)
            {
                LandingScreenshake();
            }
        }

        private IEnumerator WaitForLandingAndAttack()
        {
            while (!_animationHasFinished)  yield return null;
            _animationHasFinished = false;

            _audioSource?.PlayOneShot(_enemySfx.MeleeAttackClip);

            // Deals DamagePerMeleeAttack through the attack event, then applies the melee status
            // effects only if there are any.
            OnEnemyAttack?.Invoke(DamagePerMeleeAttack);

            if (_meleeAppliedStatusEffects.Length > 0)
            {
                Battle.StatusEffects.PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_meleeAppliedStatusEffects);
            }

            // Chains the return jump to the spot saved in RangedAttack; when it lands, the action
            // ends.
            _stompState = StompState.JumpingToReturn;
            StartMove(_returnToPos);
        }

        private IEnumerator WaitForLandingAndFinishMove()
        {
            while (!_animationHasFinished) yield return null;
            _animationHasFinished = false;
            
            EndAction();
        }

        private void LandingScreenshake()
        {
            // Skipped when the weight is zero or less or shaking is blocked; the shake is downward
            // only.
            if (landingScreenshakeWeight > 0 && !screenShakeBlocked)
            {
                _camera.DOShakePosition(landingScreenshakeTime, Vector3.down * landingScreenshakeWeight);   
            }
        }

        public override void Attack(int range, Vector3 targetPos)
        {
            // Can't telegraph if thorned or stunned
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return;
            }

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            // Out of range, nothing happens and no action is started.
            if (range <= _enemyAttack.AttackRange)
            {
                StartCoroutine(RangedAttack(targetPos));
            }
        }

        protected override IEnumerator RangedAttack(Vector3 targetPos)
        {
            CurrentlyActing = true;
            // The ranged attack becomes a jump onto targetPos; the current position is saved first
            // for the return trip.
            _returnToPos = transform.position;
            _stompState = StompState.JumpingToAttack;
            StartMove(targetPos);
            yield return null;
        }

        protected void OnDestroy()
        {
            // The dust may have been unparented during a jump, so it is destroyed explicitly.
            if (_dustEffectAnim != null)
            {
                Destroy(_dustEffectAnim.gameObject);
                _dustEffectAnim = null;
            }
        }
    }
}
