/*
 * Turn counter for an enemy that buffs allies; CheckForBuff returns true only once turnsSinceBuff
 * has reached buffInterval.
 */
namespace Battle.Enemies.Behaviours
{
    public class BuffAlliesBehaviour : UnityEngine.MonoBehaviour
    {
        public int turnsSinceBuff = 0;
        public int buffAmount = 1;
        public int numAlliesRequired = 2;
        public int buffInterval = 1;

        public string animOverride;

        /// <summary>
        /// With buffInterval 1, the first call returns false and raises the counter to 1; the
        /// second returns true and resets it, so buffs come every other call.
        /// </summary>
        public bool CheckForBuff()
        {
            if (turnsSinceBuff >= buffInterval)
            {
                turnsSinceBuff = 0;
                return true;
            }

            turnsSinceBuff++;
            return false;
        }
    }
}
