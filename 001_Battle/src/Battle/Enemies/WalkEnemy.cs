/*
 * Walks an enemy along x to a target slot with a tween, with an optional camera shake during the
 * walk and an optional ranged attack on arrival. Move checks status effects, and StartMove runs
 * the tween. When the tween finishes, MoveComplete either fires the move-and-shoot attack or ends
 * the action.
 */
using Battle.Attacks;
using Battle.StatusEffects;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace Battle.Enemies;

public class WalkEnemy : Enemy
{
    [Header("Walk Enemy Params")]
    public float MoveSpeed = 1f;

    public float MoveScreenShakeWeight = 0f;

    [Tooltip("Should this enemy attempt a ranged attack after moving?\nCounts as a second turn when it comes to Status Effects.\nIgnores range values. The intention is moving + shooting until melee range.")]
    public bool MoveAndShoot = false;

    /// <summary>
    /// Slot passed to Move. MoveComplete reads it to decide whether to shoot.
    /// </summary>
    private int _targetSlotIndex = -1;

    [SerializeField]
    private string _moveAnimName = "Running";

    protected virtual void Awake()
    {
        _anim = GetComponent<Animator>();
    }

    public override bool Move(Vector3 position, int slotIndex = -1)
    {
        _targetSlotIndex = slotIndex;
        // A thorned enemy does not walk, but a move-and-shoot enemy still fires from where it
        // stands. A stunned enemy does neither.
        if (HasEffect(StatusEffectType.Thorned))
        {
            PlayThornedAnimation();
            if (MoveAndShoot)
            {
                DoMoveAndShootAttack();
            }
            return false;
        }
        if (HasEffect(StatusEffectType.Stunned))
        {
            PlayStunnedAnimation();
            return false;
        }
        StartMove(position);
        return true;
    }

    protected float StartMove(Vector3 targetPosition)
    {
        CurrentlyActing = true;
        // Sets the run flag only if the animator has a bool with that name.
        if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
        {
            _anim.SetBool(_moveAnimName, true);
        }
        // Time grows with the x distance only. For example, 4 units at MoveSpeed 2 take 2 seconds,
        // and the shake runs for the same time.
        float time = Mathf.Abs(transform.position.x - targetPosition.x) / MoveSpeed;
        transform.DOMoveX(targetPosition.x, time).SetEase(Ease.InOutSine).onComplete += MoveComplete;
        if (MoveScreenShakeWeight > 0f && !screenShakeBlocked)
        {
            _camera.DOShakePosition(time, MoveScreenShakeWeight, 10, 90f);
        }
        return time;
    }

    private void MoveComplete()
    {
        if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
        {
            _anim.SetBool(_moveAnimName, value: false);
        }
        // Slot 0, and the default -1, end the action without shooting.
        if (MoveAndShoot && _targetSlotIndex > 0)
        {
            DoMoveAndShootAttack();
        }
        else
        {
            EndAction(true);
        }
    }

    protected override void OnVinesAnimationEnded()
    {
        _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
        _vineAnimation.gameObject.SetActive(false);
        // A move-and-shoot enemy leaves ending the action to its attack.
        if (!MoveAndShoot)
        {
            EndAction(true);
        }
    }

    public void DoMoveAndShootAttack()
    {
        // A dead enemy does not attack. Status effects are resolved again first, since the tooltip
        // counts the shot as a second turn.
        if (!(CurrentHealth <= 0f))
        {
            ResolveStatusEffects();
            StartCoroutine(RangedAttack(_enemyManager.playerPosition));
        }
    }
}
