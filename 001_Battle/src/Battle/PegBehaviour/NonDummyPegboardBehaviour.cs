/*
 * Abstract base giving derived peg-board behaviours an inspector-settable dummy flag.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public abstract class NonDummyPegboardBehaviour : MonoBehaviour
    {
        public bool isDummy = false;
    }
}
