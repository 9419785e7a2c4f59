/*
 * Turn counter for a healing enemy: CheckForHeal returns true and resets once turnsSinceHeal
 * reaches healInterval, and otherwise adds one; with interval 1 it fires every second call.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class HealAlliesBehaviour : MonoBehaviour
    {
        public float healAmount = 30f;
        public float numDamagedAlliesRequired = 2f;
        public float healInterval = 1f;
        public float turnsSinceHeal = 0f;

        public bool CheckForHeal()
        {
            if (turnsSinceHeal >= healInterval)
            {
                turnsSinceHeal = 0f;
                return true;
            }

            turnsSinceHeal++;
            return false;
        }
    }
}
