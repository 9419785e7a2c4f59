/*
 * Piercing ball variant: OnEnable moves it onto the special collision layer, trigger enter and
 * exit pass the touched parent Peg to PierceStart and PierceEnd, and critical hits do nothing.
 */
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

public class ConcentricationPachinko : PierceBehavior
{
    protected override void OnEnable()
    {
        base.OnEnable();
        gameObject.layer = PACHINKO_SPECIAL_COLLISION_LAYER; //collidable
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        PierceStart(collision.GetComponentInParent<Peg>());
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        PierceEnd(collision.GetComponentInParent<Peg>());
    }

    protected override void HandleCriticalHit()
    {
    }
}
