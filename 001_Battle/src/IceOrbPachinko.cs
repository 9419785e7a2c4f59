/*
 * Ball that starts each enable able to pierce, showing pierceSprite with its animator stopped;
 * trigger enter and exit pass the touched Peg to PierceStart and PierceEnd. A critical hit runs
 * the base handling, ends piercing and, for non-dummy balls, restores the original sprite and
 * animation.
 */
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

public class IceOrbPachinko : PierceBehavior
{
    public Sprite pierceSprite;
    
    private Sprite _originalSprite;
    private Animator _anim;
    private SpriteRenderer _renderer;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        _anim = GetComponentInChildren<Animator>();
        _anim.enabled = false;
        _renderer = GetComponentInChildren<SpriteRenderer>();
        // Captured before the swap so HandleCriticalHit can put it back.
        _originalSprite = _renderer.sprite;
        _renderer.sprite = pierceSprite;

        CanPierce = true;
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
        base.HandleCriticalHit();
        
        CanPierce = false;

        if (!_ball.IsDummy)
        {
            _renderer.sprite = _originalSprite;
            _anim.enabled = true;
        }
    }
}
