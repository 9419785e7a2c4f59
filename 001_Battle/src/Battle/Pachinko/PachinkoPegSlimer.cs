/*
 * Counts qualifying peg hits and reports every Nth one as due for slime, resetting the count each
 * time; the interval also feeds a localization parameter.
 */
using UnityEngine;
using I2.Loc;

namespace Battle.Pachinko
{
    public class PachinkoPegSlimer : MonoBehaviour
    {
        public Peg.SlimeType slimeType;
        public int slimeEveryXPegs = 5;

        private int _currentHits;

        private void OnValidate()
        {
            LocalizationParamsManager paramsManager = GetComponent<LocalizationParamsManager>();
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("SLIME_X_PEGS_HIT", slimeEveryXPegs.ToString(), true);
            }
        }

        public bool ShouldSlimeCurrentPeg(Peg currentPeg)
        {
            // Only pegs whose slime type is lower than this one's in enum order count toward the
            // interval.
            if (slimeType > currentPeg.slimeType)
            {
                _currentHits++;
                // With slimeEveryXPegs 5, hits 1 to 4 return false and hit 5 returns true and
                // resets to 0; a value of 0 or less makes every qualifying hit return true.
                if (_currentHits >= slimeEveryXPegs)
                {
                    _currentHits = 0;
                    return true;
                }
            }
            return false;
        }
    }
}
