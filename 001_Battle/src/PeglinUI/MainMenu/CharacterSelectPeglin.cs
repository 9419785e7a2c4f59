/*
 * Drives one character on the menu: it walks toward points it is given and plays an orb-drop
 * animation on request. A move requested during the drop animation is held and replayed when the
 * animator's finished event arrives, so walking never interrupts a drop. The animation's action
 * event is forwarded through the static OnDropOrbAnimationTrigger, which is what actually spawns
 * the orb elsewhere. _droppingOrb and _queuedMove are the state linking these calls.
 */
using System;
using DG.Tweening;
using Peglin;
using Peglin.ClassSystem;
using UnityEngine;

namespace PeglinUI.MainMenu
{
    public class CharacterSelectPeglin : MonoBehaviour
    {
        /// <summary>
        /// Static, so one subscriber hears the drop moment from every character instance.
        /// </summary>
        public static Action OnDropOrbAnimationTrigger = () => { };

        public Class characterClass;
        public bool unlocked;
        public float walkSpeed = 5f;

        private static readonly int MovingAnimParam = Animator.StringToHash("moving");
        private static readonly int DropOrbAnimParam = Animator.StringToHash("drop_orb");

        private Animator _anim;
        private AnimationEventBroadcaster _animBroadcaster;
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Half the sprite's world width, measured once in Awake; used to stop the character beside
        /// the target instead of centred on it.
        /// </summary>
        private float _spriteWidthHalf;

        /// <summary>
        /// Only the latest move request made during a drop is kept; earlier ones are overwritten.
        /// </summary>
        private Vector2 _queuedTarget = Vector2.zero;

        private bool _droppingOrb;
        private bool _queuedMove;

        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
            _animBroadcaster = GetComponentInChildren<AnimationEventBroadcaster>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _spriteWidthHalf = _spriteRenderer.bounds.size.x * 0.5f;
        }

        private void OnEnable()
        {
            _animBroadcaster.OnAnimationAction += DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished += AnimationFinished;
        }

        private void OnDisable()
        {
            _animBroadcaster.OnAnimationAction -= DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished -= AnimationFinished;
        }

        /// <summary>
        /// Faces the character toward pos, then tweens its x only; y and z stay unchanged.
        /// </summary>
        public void MoveToPoint(Vector2 pos)
        {
            // While the drop animation plays, the move is stored instead and replayed by
            // AnimationFinished.
            if (_droppingOrb)
            {
                _queuedTarget = pos;
                _queuedMove = true;
                return;
            }
            
            float tgtXPos = pos.x;
            if (pos.x < transform.position.x)
            {
                //move left
                _spriteRenderer.flipX = true;
                // Stops half a sprite width short on the right side when walking left, and short
                // on the left when walking right.
                tgtXPos += _spriteWidthHalf;
            }
            else
            {
                _spriteRenderer.flipX = false;
                tgtXPos -= _spriteWidthHalf;
            }

            _anim.SetBool(MovingAnimParam, true);
            // Duration uses the unadjusted distance: from x = 0 to pos.x = 4 with walkSpeed 5
            // takes 0.8 s, though the tween ends at 3.5 if the half width is 0.5.
            transform.DOMoveX(tgtXPos, Mathf.Abs(transform.position.x - pos.x) / walkSpeed).onComplete += MoveFinished;
        }

        /// <summary>
        /// Completion callback of the walk tween; returns the animator to its idle state.
        /// </summary>
        void MoveFinished()
        {
            _anim.SetBool(MovingAnimParam, false);
        }

        /// <summary>
        /// Sets the flag first so any move arriving before the animation ends is queued.
        /// </summary>
        public void PlayDropOrbAnim()
        {
            _droppingOrb = true;
            _anim.SetTrigger(DropOrbAnimParam);
        }

        /// <summary>
        /// Called when the broadcaster raises its animation action event; forwards it to the static
        /// event.
        /// </summary>
        void DropOrbTrigger()
        {
            OnDropOrbAnimationTrigger?.Invoke();
        }

        /// <summary>
        /// Clears the drop flag before replaying the queued move, otherwise MoveToPoint would queue
        /// it again.
        /// </summary>
        void AnimationFinished()
        {
            _droppingOrb = false;
            if (_queuedMove)
            {
                _queuedMove = false;
                MoveToPoint(_queuedTarget);
            }
        }
    }
}
