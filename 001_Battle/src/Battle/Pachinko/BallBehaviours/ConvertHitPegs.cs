using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Turns pegs that can become bombs into convertTo, either the first such peg hit or every
    /// hitsUntilConversion-th one.
    /// </summary>
    public class ConvertHitPegs : MonoBehaviour
    {

        PachinkoBall _pachinkoBall;

        [Header("Conversion Params")]
        public Peg.PegType convertTo = Peg.PegType.BOMB;
        public int hitsUntilConversion = 8;
        public bool convertsFirstPeg;

        /// <summary>
        /// The number of hits we've made
        /// </summary>
        private int _currentHits;
        private bool _hasHitPeg;

        private void OnValidate()
        {
            GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("CONVERT_COUNT", hitsUntilConversion.ToString(), true);
        }

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        /// <summary>
        /// Subscribe to the OnPachinkoBallPegHit event delegate.
        /// </summary>
        private void OnEnable()
        {
            _pachinkoBall.OnPachinkoBallPegHit += PegHit;
        }

        private void OnDisable()
        {
            _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
        }

        /// <summary>
        /// We can tell a peg to handle its hit effect, or even that it was hit.
        /// 
        /// PegHit is a good indication current state wise to perform the action.
        /// </summary>
        /// <param name="peg">The peg that was hit.</param>
        private void PegHit(Peg peg)
        {
            // Only hits on pegs that support BOMB are counted, whatever type convertTo is.
            if (!_pachinkoBall.IsDummy && peg.SupportsPegType(Peg.PegType.BOMB))
            {
                //Single use behaviour, convert the first hit peg who's not a bomb
                //This one will not look at hits until conversion, and simply work on the first hit
                if (convertsFirstPeg && !_hasHitPeg)
                {
                    // After this first conversion, later hits fall through to the normal counter.
                    DoConversion(peg);
                    _hasHitPeg = true;
                }
                //Standard behaviour, convert each time she hits the hit-until-conversion counter
                else
                {
                    // With 8 hits needed, the 8th, 16th and so on qualifying hits convert a peg.
                    if (++_currentHits >= hitsUntilConversion)
                    {
                        DoConversion(peg);
                        _currentHits = 0;
                    }
                }
            }
        }

        private void DoConversion(Peg peg)
        {
            // Bomb conversion goes through the peg's delayed path, while other types convert right
            // away.
            if (convertTo == Peg.PegType.BOMB)
                peg.StartDelayedBombConversion();
            else
                peg.ConvertPegToType(convertTo);
        }
    }
}
