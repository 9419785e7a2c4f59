/*
 * Forwards trigger entries to the parent Peg as TRIGGER hits, looking up the Peg again if it is
 * still missing, and searches upward from the entering collider for the ball.
 */
using UnityEngine;

public class PegTriggerActivator : MonoBehaviour
{
    private Peg _peg;

    private void OnEnable()
	{
        if(_peg == null)
        {
            _peg = GetComponentInParent<Peg>();
        }

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_peg == null)
        {
            _peg = GetComponentInParent<Peg>();
        }

        _peg.DoPegCollision(collision.GetComponentInParent<PachinkoBall>(), Peg.CollisionType.TRIGGER);
    }
}
