using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class PegboardBlackHole : MonoBehaviour, IUpdateableBySimulation
    {
        public float gravityRange = 4f;
        public float gravityStrength = 10f;

        static readonly string[] AttractLayers = {
            "PachinkoBall", "PachinkoBallTrigger(Ball)"
        };

        LayerMask _pachinkoBallLayer;

        void Awake()
        {
            _pachinkoBallLayer = LayerMask.GetMask(AttractLayers);
        }

        void FixedUpdate()
        {
            DoUpdate(Physics2D.defaultPhysicsScene);
        }

        /// <summary>
        /// FixedUpdate passes the default scene; a simulation can pass another.
        /// </summary>
        public void DoUpdate(PhysicsScene2D physicsScene2D)
        {
            // create an array to store the results of the overlap circle
            var colliders = new Collider2D[16];

            physicsScene2D.OverlapCircle(
                transform.position, gravityRange,
                colliders, _pachinkoBallLayer);

            if (colliders.Length == 0) return;

            // apply the gravity to all the balls found
            foreach (var col in colliders)
            {
                // Only the first 16 hits are written; the other slots stay null.
                if (col == null) continue;

                var ball = col.gameObject.GetComponentInParent<PachinkoBall>();
                var body = col.gameObject.GetComponentInParent<Rigidbody2D>();

                // Dummy balls are always pulled; real balls only while firing.
                var alive = (!ball.IsDummy && ball.IsFiring()) || ball.IsDummy;
                if (!body || !ball || !alive) continue;

                // calculate the direction from the ball to the black hole
                var diff = (Vector2) (transform.position - col.transform.position);

                // get the strength of the gravity based on 1 / (d^2 / r^2)
                var d = diff.magnitude / gravityRange;
                // d is distance over gravityRange, so the pull is gravityStrength / d²: half range
                // gives 4×, the edge 1×. Skipping d ≤ 0.005 avoids dividing by near zero at the
                // centre.
                if (d <= 0.005f) continue;

                // apply the force to the ball
                body.AddForce(diff.normalized * (gravityStrength / (d * d)));
            }
        }

        public void Disable() => gameObject.SetActive(false);

        void OnDrawGizmos()
        {
            // draw a wire sphere to represent the gravity range
            Gizmos.DrawWireSphere(transform.position, gravityRange);
        }
    }
}
