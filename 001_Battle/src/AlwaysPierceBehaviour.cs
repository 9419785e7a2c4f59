/*
 * Leaving a LongPeg's trigger clears its being-hit flag, so the next contact counts as a new hit.
 */
using UnityEngine;

public class AlwaysPierceBehaviour : MonoBehaviour
{
    void OnTriggerExit2D(Collider2D collision)
    {
        var peg = collision.GetComponentInParent<Peg>();
        if (peg == null)
        {
            return;
        }

        if (peg is LongPeg lp)
        {
            lp.EndPierce();
        }
    }
}
