/*
 * Declares an empty MonoBehaviour, so attaching it adds no behaviour of its own.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CopyOrbOnReload : MonoBehaviour
    {

    }
}
