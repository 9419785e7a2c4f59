using Battle.Pachinko;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

/// <summary>
/// A peg made only of slime, built on RegularPeg. Any contact slows a non-piercing ball and clears
/// the peg, which fires the destroyed events, plays the slime-off animations and applies relic and
/// ball buffs. Reset restores it for the next turn unless it is DESTROYED. Bomb conversion is the
/// only type change it acts on, and at battle end a cleared peg fades out and is disabled.
/// </summary>
public class SlimeOnlyPeg : RegularPeg
{
    private static readonly int SlimeOffAnimKey = Animator.StringToHash("SlimeOff");
    private static readonly int CritActiveAnimKey = Animator.StringToHash("CritActive");
    private static readonly int ResetAnimKey = Animator.StringToHash("Reset");

    [Header("Slime Only Properties")]
    [SerializeField]
    private float _pachinkoBallVelocityReduction = 0.65f;
    [Header("Slime Only Component Refs")]
    [SerializeField]
    private SpriteRenderer _slimeRenderer;
    [SerializeField]
    private SpriteRenderer _slimeShineRenderer;
    [SerializeField]
    private Animator _slimeAnimator;
    [SerializeField]
    private Animator _slimeShineAnimator;

    /// <summary>
    /// A trigger on this object is reported as a COLLIDER hit, not a TRIGGER hit.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        DoPegCollision(collider.gameObject.GetComponent<PachinkoBall>(),CollisionType.COLLIDER);
    }

    /// <summary>
    /// A DESTROYED peg stays destroyed. Any other peg returns to REGULAR with both colliders
    /// enabled, so later buffs apply again, and its label shows only when the buff is nonzero.
    /// </summary>
    public override void Reset(bool criticalHitActive = false)
    {
        if (pegType == PegType.DESTROYED)
        {
            return;
        }

        pegType = PegType.REGULAR;
        _collider.enabled = true;
        _trigger.enabled = true;

        if (_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            _pegText.enabled = buffAmount != 0;
        }

        // Only actually do sleek visuals if there's a renderer
        if(_slimeRenderer == null)
        {
            return;
        }
        transform.localScale = _initialVector;
        _slimeShineRenderer.enabled = true;
        _slimeAnimator.SetBool(CritActiveAnimKey, criticalHitActive);
        _slimeAnimator.SetTrigger(ResetAnimKey);
        _slimeShineAnimator.SetTrigger(ResetAnimKey);
    }

    /// <summary>
    /// Changes only the animator's crit flag on an enabled REGULAR peg; pegType itself is left as
    /// it is.
    /// </summary>
    public override void ConvertToBonusPeg()
    {
        if (_slimeRenderer != null)
        {
            if (pegType == PegType.REGULAR)
            {
                if (!IsDisabled())
                {
                    _slimeAnimator.SetBool(CritActiveAnimKey, true);
                }
            }
        }
    }

    /// <summary>
    /// Only BOMB acts. REGULAR is supported but has no case, so it does nothing.
    /// </summary>
    public override void ConvertPegToType(PegType type)
    {
        if (!SupportsPegType(type))
        {
            return;
        }
        switch (type)
        {
            case PegType.BOMB:
                {
                    Instantiate(_bombPrefab, transform);
                    pegType = PegType.DESTROYED;
                    HidePeg();
                }
                break;
        }
    }

    /// <summary>
    /// Cleared pegs fade out, and the main fade's completion calls Disable; the other fades end
    /// 0.01 seconds earlier.
    /// </summary>
    public override void RemoveIfCleared()
    {
        if(pegType == PegType.DESTROYED || _slimeRenderer == null)
        {
            return;
		}

        if (_cleared)
        {
            _slimeRenderer.DOFade(0, _endBattleFadeTime).onComplete += Disable;
            _slimeShineRenderer.DOFade(0, _endBattleFadeTime - 0.01f);
            if (_pegText != null && _pegText.enabled)
            {
                _pegText.DOFade(0, _endBattleFadeTime - 0.01f);
            }

        }
    }

    /// <summary>
    /// Being private, this hides rather than overrides the base HidePeg, so DestroyPeg does not
    /// reach it; only calls inside this class, such as the bomb conversion, do. DOKill(false) stops
    /// running tweens without completing them, so a pending fade never calls Disable.
    /// </summary>
    private void HidePeg()
    {
        _collider.enabled = false;
        _trigger.enabled = false;

        if (_slimeRenderer != null)
        {
            _slimeRenderer.DOKill(false);
            _slimeRenderer.enabled = false;

            if (_slimeShineRenderer != null)
            {
                _slimeShineRenderer.enabled = false;
            }
        }

        if(_pegText != null && _pegText.enabled)
		{
            _pegText.enabled = false;
        }

    }

	/// <summary>
	/// The slime type is ignored; only REGULAR and BOMB are accepted.
	/// </summary>
	public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
	{
        switch (pType)
        {
            case PegType.REGULAR:
            case PegType.BOMB:
                return true;
            case PegType.SLIME_ONLY:
            case PegType.CRIT:
            case PegType.RESET:
            default:
                return false;
        }
    }

    /// <summary>
    /// Any ball that is not piercing keeps 65% of its speed by default, dummy balls included; for
    /// example, a speed of 10 becomes 6.5. Dummy balls stop here, so they never clear the peg.
    /// Without a slime renderer, the ball's buff is skipped.
    /// </summary>
    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        if (pachinko == null)
        {
            return;
        }
        var piercing = pachinko.GetComponent<PierceBehavior>();

        if (piercing == null || !piercing.CanPierce)
        {
            pachinko.GetComponent<Rigidbody2D>().velocity *= _pachinkoBallVelocityReduction;
        }

        if (pachinko.IsDummy)
        {
            return;
        }

        PegActivated();

        var multihit = pachinko.gameObject.GetComponent<Multihit>();
        
        if(multihit != null)
        {
            OnPegMultihit(pegType, this, multihit.multihitLevel);
        }
        
        // Are you still alive?
        if (_slimeRenderer == null)
        {
            return;
		}

        CheckForPachinkoBuff(pachinko);
    }

    /// <summary>
    /// Returning false lets a piercing ball pass through without ending its pierce.
    /// </summary>
    public override bool ShouldEndPierce()
    {
        return false;
    }

    /// <summary>
    /// The mutable destroyed event fires only when playAudio is true, so the silent splash
    /// activations skip it. Disabling both colliders stops further contacts from activating the peg
    /// again.
    /// </summary>
    public override void PegActivated(bool playAudio = true)
    {
        _cleared = true;
        OnPegDestroyed(pegType, this);
        
        if (playAudio)
        {
            OnPegDestroyedMutable?.Invoke(pegType);
        }
        if(_feedbacks != null)
        {
            _feedbacks.PlayFeedbacks();
        }
        _collider.enabled = false;
        _trigger.enabled = false;
        PlayDestructionAnimation();

        CheckForRelicBuff();
    }

    private void PlayDestructionAnimation()
    {
        _slimeAnimator.SetTrigger(SlimeOffAnimKey);
        _slimeShineAnimator.SetTrigger(SlimeOffAnimKey);
    }
}
