/*
 * Shot variant that caches its child Animator each time it is enabled.
 */
using UnityEngine;

public class GhostShot : ShotBehavior
{
    private Animator _anim;

    protected void OnEnable()
    {
        _anim = GetComponentInChildren<Animator>();
    }
}
