/*
 * Declares an empty MonoBehaviour, so attaching it adds no behaviour of its own.
 */
using UnityEngine;

namespace Battle.Pachinko
{
    public class NavigationOrb : MonoBehaviour
    {
    }
}
