/*
 * When a real ball collides with a non-bomb peg, sends that peg a collider hit and then resets it,
 * unless it is a LongPeg; dummy balls are ignored.
 */
using UnityEngine;

    public class ResetPegOnCollision : MonoBehaviour
    {
        private PachinkoBall pachinkoBall;

        private void OnEnable()
        {
            pachinkoBall = GetComponent<PachinkoBall>();
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (pachinkoBall.IsDummy)
            {
                return;
            }
            // Looked up in parents so colliders on child objects still reach their peg.
            Peg curPeg = collision.collider.GetComponentInParent<Peg>();
            if (curPeg != null && curPeg.pegType != Peg.PegType.BOMB)
            {
                curPeg.DoPegCollision(GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
                if (curPeg is LongPeg)
                {
                    return;
                }

                curPeg.Reset(false);
            }
        }
    }
