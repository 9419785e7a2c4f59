/*
 * Declares a component with no fields or methods.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
  public class DestroyPegsOnHit : MonoBehaviour
  {
  }
}
