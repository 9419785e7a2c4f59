/*
 * Counts peg hits between attack starts, and when an attack starts, unlocks the many-pegs
 * achievement if the previous attack reached the threshold, then resets.
 */
using Battle;
using UnityEngine;

namespace Peglin.Achievements
{
    public class PegCountAchievementChecker : MonoBehaviour
    {
        static readonly int PEGS_FOR_ACHIEVEMENT = 1000;
        int _pegCounter = 0;

        private void OnEnable()
        {
            Peg.OnPegHit += CountUp;
            BattleController.OnAttackStarted += Reset;
        }

        private void OnDisable()
        {
            Peg.OnPegHit -= CountUp;
            BattleController.OnAttackStarted -= Reset;
        }

        private void CountUp(Peg.PegType pegType, Peg peg)
        {
            _pegCounter++;
        }

        /// <summary>
        /// The check runs when the next attack starts, so a 1000-hit shot unlocks only then, while
        /// 999 hits just reset the counter to 0.
        /// </summary>
        private void Reset()
        {
            if (_pegCounter >= PEGS_FOR_ACHIEVEMENT)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT]);
            }

            _pegCounter = 0;
        }
    }
}
