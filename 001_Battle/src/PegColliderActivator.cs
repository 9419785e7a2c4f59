/*
 * Forwards physics collisions on this child collider to the parent Peg as COLLIDER hits, and ends
 * a LongPeg's pierce when the contact ends.
 */
using UnityEngine;

public class PegColliderActivator : MonoBehaviour
{
    private Peg _peg;

    private void OnEnable()
    {
        _peg = GetComponentInParent<Peg>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        _peg.DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (_peg is LongPeg longPeg)
        {
            longPeg.EndPierce();
        }
    }
}
