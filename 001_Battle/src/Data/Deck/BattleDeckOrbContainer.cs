/*
 * Component with no members; everything it has comes from MonoBehaviour.
 */
using UnityEngine;

namespace Data.Deck
{
    public class BattleDeckOrbContainer : MonoBehaviour
    {
    }
}
