using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;

namespace Battle.Pachinko
{
    /// <summary>
    /// An empty marker component.
    /// </summary>
    public class NavigationOrb : MonoBehaviour
    {
    }
}
