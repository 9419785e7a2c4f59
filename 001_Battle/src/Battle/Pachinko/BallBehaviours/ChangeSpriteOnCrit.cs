using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Swaps an orb between its original and dull sprite once, when a crit first becomes active.
    /// </summary>
    public class ChangeSpriteOnCrit : MonoBehaviour
    {

        [Tooltip("Should this orb swap to the dull sprite right away, and swap back to the main sprite on crit?")]
        public bool startsDull = false;
        public Sprite originalSprite;
        public Sprite dullSprite;

        private PachinkoBall _pachinkoBall;
        private SpriteRenderer _renderer;
        private bool _hasCrit;

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
            _renderer = GetComponentInChildren<SpriteRenderer>();
        }

        /// <summary>
        /// When the object is enabled, subscribe to the 'CriticalHitActivated' event delegate.
        /// </summary>
        protected void OnEnable()
        {
            BattleController.onCriticalHitActivated += HandleCriticalHit;
        }

        /// <summary>
        /// On disable of this object should unsub.
        /// </summary>
        protected void OnDisable()
        {
            BattleController.onCriticalHitActivated -= HandleCriticalHit;
        }

        /// <summary>
        /// On start we want to see if there's a crit on if we're alrady charging and change the current sprite.
        /// </summary>
        private void Start()
        {
            // An orb made while a crit is already active is treated as having crit, so a later
            // crit event does not swap it again.
            if (!BattleController.criticalActive)
            {
                //If we should begin as dull, then we're not dull and should be
                //That's basically it, if we shouldn't start as dull we're good because we started with the main sprite.
                if (startsDull)
                {
                    _renderer.sprite = dullSprite;
                }
            }
            else
            {
                _hasCrit = true;
                //Then we want to jump into the sprite
                if (!startsDull)
                {
                    _renderer.sprite = dullSprite;
                }
                //If we're already active, we would either start with the dull sprite, and then we don't have to do anything.
            }
        }


        /// <summary>
        /// <para>When there's a crit hit, the <see cref="BattleController"/> fires the <see cref="BattleController.onCriticalHitActivated"/> event delegate.  
        /// This method subscribes to that event delegate and will run whenever 'HandleCriticalHit' (calling this method) is reached.</para>
        /// <para>If the object is not already 'charged' and is not a dummy object, set the object to charged. We don't want our dummy object to have the charged effect because we need to show
        /// the initial board.</para>
        /// </summary>
        protected void HandleCriticalHit()
        {
            // Each orb swaps only once, and dummy orbs never swap, so the board preview stays
            // unchanged.
            if (!_hasCrit && !_pachinkoBall.IsDummy)
            {
                //If we started as a dull, then we flip back to the OG
                if (startsDull)
                {
                    _renderer.sprite = originalSprite;
                }
                //Otherwise we go to the initial
                else
                {
                    _renderer.sprite = dullSprite;
                }

                _hasCrit = true;
            }
        }
    }
}
