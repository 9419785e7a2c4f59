using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// An enemy that does not move, but instead attacks on its turn
    /// Simply overriding the Move method with an empty does the trick
    /// </summary>
    public class StationaryEnemy : Enemy
    {
        /// <summary>
        /// Always returning false means the enemy never moves.
        /// </summary>
        public override bool Move(Vector3 position, int slotIndex = -1) => false;
    }
}
