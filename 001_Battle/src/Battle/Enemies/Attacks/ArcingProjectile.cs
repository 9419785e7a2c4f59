using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class ArcingProjectile : Projectile
    {
        public float ArcHeight, Speed;
        public float MinFlightTime = 0.5f, MaxFlightTime = 1f;

        private Vector3 _startPos;
        private Vector2 _targetPos;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            
            var origin = transform.position;
            _startPos = origin + projectileStartOffset;
            _targetPos = target;

            // Calculate how long the horizontal move and the up/down will take
            var xDist = Mathf.Abs(_targetPos.x - _startPos.x);
            // For example, with xDist 5 the height is capped at 1.5 even if ArcHeight is larger.
            var jumpHeight = Mathf.Min(ArcHeight, xDist*0.3f); // Jump height is capped by a percent of the move distance
            // For example, with xDist 5 and Speed 20, 0.25 is raised to MinFlightTime 0.5.
            var xTime = Mathf.Clamp(xDist / Speed, MinFlightTime, MaxFlightTime); // Flight time varies by distance
            
            transform.DOMoveX(_targetPos.x, xTime).SetEase(Ease.Linear).onComplete += FireComplete;
            // Rises for 48% of the flight, then yoyos back down over another 48%, so the
            // projectile comes back to the origin height slightly before the horizontal move ends.
            // The target y is never used.
            transform.DOMoveY(origin.y + jumpHeight, xTime * 0.48f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo);
        }
        
        private void FireComplete()
        {
            HasHitDestination = true;
            gameObject.SetActive(false);
        }
    }
}
