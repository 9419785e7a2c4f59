/*
 * Moves a projectile along x only, from an offset start to the target's x at a fixed speed. It can
 * spin the projectile through a Rigidbody2D and hides it on arrival.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class StraightProjectile : Projectile
    {
        public float Speed = 1;
        public Vector3 FiringOffset = new Vector3(-1f, 0.5f);
        public float rotateForce = -1f;

        protected Vector3 _target;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            
            // Move projectile to start position
            transform.position += FiringOffset + projectileStartOffset;
            _target = target;

            // Go to target
            var time = (transform.position.x - target.x) / Speed;
            transform.DOMoveX(target.x, time).SetEase(Ease.Linear).onComplete += MoveComplete;
            
            // Rotate
            if (rotateForce > 0)
            {
                var rb = GetComponent<Rigidbody2D>();
                if (rb != null)
                    rb.AddTorque(-rotateForce);
            }
        }

        /// <summary>
        /// Tween completion callback: it flags arrival and deactivates the object rather than
        /// destroying it.
        /// </summary>
        protected void MoveComplete()
        {
            HasHitDestination = true;
            gameObject.SetActive(false);
        }
    }
}
