/*
 * Stores the peg types, CRIT by default, that can be edited as flags in the Inspector.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
  public class DontPopSpecialPegsOnHit : MonoBehaviour
  {
    [EnumFlags] public Peg.PegType dontPopTheseTypes = Peg.PegType.CRIT;
  }
}
