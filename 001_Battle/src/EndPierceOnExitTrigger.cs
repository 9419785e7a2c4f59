/*
 * When a collider inside a LongPeg leaves this trigger, that peg's EndPierce clears its being-hit
 * flag.
 */
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

public class EndPierceOnExitTrigger : MonoBehaviour
{
    void OnTriggerExit2D(Collider2D collision)
    {
        var peg = collision.gameObject.GetComponentInParent<LongPeg>();
        if (peg != null)
        {
            peg.EndPierce();
        }
    }
}
