using UnityEngine;

namespace Battle.Enemies
{
    public class FodderEnemy : WalkEnemy
    {
        /// <summary>
        /// Always returns false, so normal turn movement never moves this enemy.
        /// </summary>
        public override bool Move(Vector3 position, int slotIndex = -1) => false;

        /// <summary>
        /// Has no animation control, so doesn't use the StartMove coroutine.
        /// </summary>
        public float ForceMoveToPoint(Vector3 position) => StartMove(position);
    }
}
