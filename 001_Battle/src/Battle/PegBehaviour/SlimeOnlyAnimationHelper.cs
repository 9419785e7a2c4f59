/*
 * Provides a SlimeOffFinished method that does nothing, so calling it here has no effect.
 */
using UnityEngine;


namespace Battle.PegBehaviour
{
    public class SlimeOnlyAnimationHelper : MonoBehaviour
    {
        public void SlimeOffFinished()
        {
        }
    }
}
