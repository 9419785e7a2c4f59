/*
 * Base for enemies with custom movement, with a public isMoving flag; subclasses override
 * StartSpecialMove, which gets the ground and flying slot arrays, while the base only logs a
 * warning.
 */
using UnityEngine;

namespace Battle.Enemies
{
    public class SpecialMovementEnemy : Enemy
    {
        public bool isMoving;

        public virtual void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            Debug.LogWarning("SpecialMove not implemented in base class.");
        }
    }
}
