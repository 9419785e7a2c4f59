/*
 * Lets a ball pass through pegs by keeping it on a trigger layer, then moves it to the solid
 * collision layer at the first qualifying peg. PierceStart ends piercing on entering an ordinary
 * peg, and PierceEnd does so on leaving a LongPeg. Dummy balls also switch off the colliders of
 * pegs they pierce and switch them back on when this component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PierceBehavior : MonoBehaviour
{
    protected  PachinkoBall _ball;
    
    public bool CanPierce;
    protected const int PACHINKO_COLLISION_LAYER = 13;
    protected const int PACHINKO_TRIGGER_LAYER = 18;
    protected const int PACHINKO_SPECIAL_COLLISION_LAYER = 21;
    
    protected  List<Collider2D> piercedPegs = new List<Collider2D>();

    protected virtual void OnEnable()
    {
        _ball = GetComponent<PachinkoBall>();
        
        // Every enable starts on the trigger layer, so piercing begins again each time the
        // component is enabled.
        gameObject.layer = PACHINKO_TRIGGER_LAYER;
    }
    

    
    protected  void PierceStart(Peg peg)
    {
        if (peg != null &&
            !peg.IsDisabled() &&
            peg.ShouldEndPierce() &&
            peg as LongPeg == null)
        {
            HandleCriticalHit();
            // For a dummy the peg's collider is turned off and recorded, so the prediction does
            // not hit it; OnDestroy turns it back on.
            if (_ball.IsDummy)
            {
                Collider2D col = peg.gameObject.GetComponent<Collider2D>();
                col.enabled = false;
                piercedPegs.Add(col);
            }
                
        }
    }
    
    protected  void PierceEnd(Peg peg)
    {
        if (peg == null || !peg.ShouldEndPierce()) return;
        LongPeg longPeg = peg as LongPeg;
        if (longPeg != null)
        {
            HandleCriticalHit();
            longPeg.EndPierce();
        }
    }


    protected virtual  void HandleCriticalHit()
    {
        gameObject.layer = PACHINKO_COLLISION_LAYER;
    }
    
    
    private void OnDestroy()
    {
        if (_ball.IsDummy)
        {
            foreach (var col in piercedPegs)
            {
                col.enabled = true;
            }
        }
    }
}
