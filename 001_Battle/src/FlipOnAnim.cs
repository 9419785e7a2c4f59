/*
 * Toggles the sprite's horizontal flip once each time the Animator's base layer enters a state
 * named Flip. The _didFlip latch prevents a toggle on every frame the state lasts, and it resets
 * as soon as the state is left.
 */
using UnityEngine;

public class FlipOnAnim : MonoBehaviour
{
    Animator _anim;
    SpriteRenderer _rend;
    bool _didFlip;
    void Start()
    {
        _anim = GetComponent<Animator>();
        _rend = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        //flip back to normal
        if(_anim.GetCurrentAnimatorStateInfo(0).IsName("Flip"))
        {
            if(!_didFlip)
            {
                _rend.flipX = !_rend.flipX;
                _didFlip = true;
            }
        }
        else
        {
            _didFlip = false;
        }
    }
}
