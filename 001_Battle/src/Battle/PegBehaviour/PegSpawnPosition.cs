/*
 * Empty component that marks an object purely by being attached.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegSpawnPosition : MonoBehaviour
    {
    }
}
