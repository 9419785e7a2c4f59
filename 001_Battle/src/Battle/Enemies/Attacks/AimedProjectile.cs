/*
 * Flies a projectile in a straight line to the target on both axes, turned to face it, and flags
 * arrival and hides it through the inherited MoveComplete.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class AimedProjectile : StraightProjectile
    {
        // Override
        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            
            // Move projectile to start position
            transform.position += FiringOffset + projectileStartOffset;
            _target = target;

            // Face the target
            transform.right = (transform.position - _target);
            
            // Go to target
            var time = (transform.position.x - target.x) / Speed;
            transform.DOMoveY(target.y, time).SetEase(Ease.Linear);
            transform.DOMoveX(target.x, time).SetEase(Ease.Linear).onComplete += MoveComplete;
        }
    }
}
