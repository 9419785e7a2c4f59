/*
 * Ball that changes state with the sign of its vertical velocity: while rising it sits on the
 * ghost trigger layer with CanPierce set and a half-transparent colour, and while falling it
 * returns to the ball layer with its normal colour. Update runs DoUpdate each frame against the
 * default physics scene. Trigger enter and exit pass the touched Peg to PierceStart and PierceEnd.
 */
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

public class GhostOrbPachinko : PierceBehavior, IUpdateableBySimulation
{ 
    private bool _onAscent;
    private Color _regularColour = Color.white;
    private Color _ghostColour = Color.white;

    private Rigidbody2D _rigid;
    private SpriteRenderer _renderer;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        gameObject.layer = PACHINKO_COLLISION_LAYER; //ball
        _rigid = GetComponent<Rigidbody2D>();
        _renderer = GetComponentInChildren<SpriteRenderer>();
        _regularColour = _renderer.color;
        _ghostColour = _regularColour;
        // Ghost colour is the renderer's starting colour at half alpha, e.g. alpha 1 becomes 0.5.
        _ghostColour.a *= 0.5f;
    }

    private void Update()
    {
        DoUpdate(Physics2D.defaultPhysicsScene);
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
    {}

    public void DoUpdate(PhysicsScene2D physicsScene2D)
    {
        // Entering ascent needs a velocity above 0.2, but any negative value ends it, so between 0
        // and 0.2 the current state holds; _onAscent stops each switch from repeating every frame.
        if (_rigid.velocity.y > .2f && !_onAscent)
        {
            //going up
            gameObject.layer = PACHINKO_TRIGGER_LAYER; //ghost
            _onAscent = true;
            CanPierce = true;
            _renderer.color = _ghostColour;
        }
        else if (_rigid.velocity.y < 0 && _onAscent)
        {
            //going down
            gameObject.layer = PACHINKO_COLLISION_LAYER; //ball
            _onAscent = false;
            CanPierce = false;
            _renderer.color = _regularColour;
        }
    }

    public void Disable()
    {}
}
