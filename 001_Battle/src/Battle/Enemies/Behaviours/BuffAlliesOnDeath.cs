using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    /// <summary>
    /// Buffs damage for (or reduces damage from) all enemies on death
    /// </summary>
    public class BuffAlliesOnDeath : MonoBehaviour
    {
        /// <summary>
        /// Negative by default; per the summary, negative values reduce the damage enemies take.
        /// </summary>
        public int buffAmount = -1;
    }
}
