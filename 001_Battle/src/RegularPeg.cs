using Battle.PegBehaviour;
using Battle.Pachinko;
using Relics;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// Functionality and code for peg in battle
/// </summary>

public class RegularPeg : Peg
{
    /// <summary>
    /// Bit mask for layer 15 only.
    /// </summary>
    public static readonly int PEG_LAYERMASK = 1<<15;
    [Header("Visuals")]
    [SerializeField] protected Sprite _regularSprite;
    [SerializeField] private Sprite _previouslyClearedSprite;
    [SerializeField] protected Sprite _bonusSprite;
    [SerializeField] private Sprite _resetSprite;
    [SerializeField] private Sprite _critSprite;
    [SerializeField] protected Sprite _destroyedSprite;
    [SerializeField] protected GameObject _bombPrefab;
    public bool specialPegBlocker;

    // Need this in multiple class, i just made it public, save unnecessary component fetches
    public float bombRelicFlingForce
    {
        get
        {
            return BOMB_RELIC_FLING_FORCE;
        }
    }
    
    [Header("Regular Peg Properties")]
    [SerializeField] protected float _endBattleFadeTime = 1f;

    // Vector denoting initial scaling of this object for peg shrinking effect
    protected Vector3 _initialVector = Vector3.one;


    // Force for exploding a ball with a bomb relic
    private const float BOMB_RELIC_FLING_FORCE = 450f;

    // References to other key components
    private SpriteRenderer _renderer;
    private Animator _animator;

    protected MMFeedbacks _feedbacks;
    private Sequence _destructionSequence;
    private RegularPegSlimeBehaviour _slimeBehaviour;
    private PhysicsMaterial2D _defaultPhysicsMat;
    private bool _slimedThisHit;
    private InvisibleOnAwake _invis;
    private bool _revivedPegThisFrame; // Weird, but turning off/on the collider in same frame triggers the collision event, so ignore the on frame where it's enabled again

    private void Awake()
    {
        _feedbacks = GetComponent<MMFeedbacks>();
        // Includes inactive children, since the slime child is toggled off and on.
        _slimeBehaviour = GetComponentInChildren<RegularPegSlimeBehaviour>(true);
        _invis = GetComponent<InvisibleOnAwake>();
        if(_collider != null)
        {
            // Cached so removing non-persistent slime can restore the original material.
            _defaultPhysicsMat = _collider.sharedMaterial;
        }
    }

    private void Start()
    {
        // Just assign slime material in Start in case slime type was set in prefab
        if(slimeType != SlimeType.None && _collider != null)
        {
            _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(slimeType);
        }
    }

    private void OnEnable()
    {
        CheckComponentRefs();
        // Captured on every enable. ResetRendererStatus springs back to this scale.
        _initialVector = transform.localScale;

        // subscribe to critical hit activating
        BattleController.onCriticalHitActivated += ConvertToBonusPeg;
        BattleController.OnTurnComplete += SoftReset;

        // Destroyed, reset and crit sprites are left untouched when the peg is enabled again.
        if (_renderer != null && _renderer.sprite != _destroyedSprite && pegType != PegType.RESET && pegType != PegType.CRIT)
        {
            if (BattleController.criticalActive)
            {
                _renderer.sprite = _bonusSprite;
            }
            else
            {
                _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
            }
        }
    }

    private void CheckComponentRefs()
    {
        if(_renderer == null)
        {
            _renderer = GetComponent<SpriteRenderer>();
        }

        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }


    private void OnDisable()
    {
        // unsub from critical hit activating
        BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
        BattleController.OnTurnComplete -= SoftReset;
    }

    private void Update()
    {
        // Keep from rotating
        transform.rotation = UnityEngine.Quaternion.identity;

        // Cleared every frame so the flag only swallows a collision arriving before the next
        // Update and never skips a later real hit.
        if(_revivedPegThisFrame)
        {
            _revivedPegThisFrame = false;
        }
    }

    // Detect hit from ball
    private void OnCollisionEnter2D(Collision2D collision) 
    {
        if(_revivedPegThisFrame)
        {
            _revivedPegThisFrame = false;
            return;
        }
        DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), CollisionType.COLLIDER);
    }

    public override void PegActivated(bool playAudio = true)
    {
        // Only activate enabled Pegs
        if(!gameObject.activeInHierarchy)
        {
            return;
        }

        // Keep track of which pegs have been used in this turn
        _cleared = true;
        ++_numBounces;

        // Captured before Reset or a pop changes pegType to REGULAR, so the events below report
        // the type that was actually hit.
        PegType pType = pegType;
        if(pegType == PegType.RESET)
        {
            // Reset sets _numBounces back to 0 after the increment above, so the pop check below
            // sees a fresh count.
            Reset(BattleController.criticalActive);
            if(relicManager.AttemptUseRelic(RelicEffect.REFRESH_PEGS_SPLASH))
            {
                StartCoroutine(RefreshSplash());
            }
        }

        // Only slime present before this hit heals, so the hit that applies healing slime gives no
        // heal.
        if(slimeType == SlimeType.HealSlime && !_slimedThisHit)
        {
            Battle.PlayerHealthController.OnExternalHealRequested?.Invoke(1);
        }

        // Invoke peg hit and destroy events
        OnPegHit.Invoke(pType, this);
        // OnPegDestroyed fires on every activation, popped or not. Only the mutable event depends
        // on playAudio.
        OnPegDestroyed.Invoke(pType, this);
        if(playAudio)
        {
            OnPegDestroyedMutable?.Invoke(pType);
        }

        // Feedback for bounce
        if(_feedbacks != null)
        {
            _feedbacks.PlayFeedbacks();
        }

        if(ShouldDestroyPegOnHit())
        {
            // Disable collider
            _collider.enabled = false;
            _trigger.enabled = false;

            // Enable popped collider
            _poppedPegTrigger.enabled = true;
            _poppedPegCollider.enabled = true;
            // A popped special peg falls back to REGULAR so it is no longer treated as crit or
            // reset.
            pegType = PegType.REGULAR;
            PlayDestructionAnimation();

            // Disable slime behaviour, but remove slime type if it's not persistent
            if(slimeType != SlimeType.None)
            {
                _slimeBehaviour.StartSlimeDestruction();
                // Persistent slime keeps its type and material so Reset can reapply it. Other
                // slime is dropped and the material cached in Awake is restored.
                if(!SlimeTypeIsPersistent(slimeType))
                {
                    slimeType = SlimeType.None;
                    _collider.sharedMaterial = _defaultPhysicsMat;
                }
            }
        }
        // Secondary soft reset check, since we want to bypass this in cases the peg just got slimed this hit
        else if (_slimedThisHit)
        {
            Reset(BattleController.criticalActive);
        }

        CheckForRelicBuff();
    }

    // Checks if the peg meets the conditions to be destroyed on this hit
    private bool ShouldDestroyPegOnHit()
    {
        // Don't double pop pegs
        if(_slimedThisHit || pegType == PegType.DULL || pegType == PegType.DESTROYED || !_collider.enabled)
        {
            return false;
        }

        // Fragile slimed pegs pop on the next hit
        bool slimedPegPopCheck = FragileFromSlime() || _numBounces >= BouncesToPop;
        if(slimedPegPopCheck)
        {
            return true;
        }

        // indestructible pegs don't pop here (or no pop pegs)
        if(_blockPoppingFromThisHit || IndestructibleFromSlime())
        {
            return false;
        }

        // Unpoppable pegs hit here
        return !relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS);
    }

    private void PlayDestructionAnimation()
    {
        _destructionSequence = DOTween.Sequence();

        // Keeps horizontal mirroring. A localScale.x of -1 scales to -1.5 and then to -0.3.
        var sign = Mathf.Sign(transform.localScale.x);
        var swellX = 1.5f * sign;
        var shrinkX = 0.3f * sign;
        // Swells to 1.5 over 0.1 s, then shrinks to 0.3 over 0.3 s. OnDestroyAnimationEnded then
        // restores the scale captured in OnEnable and shows the destroyed sprite.
        _destructionSequence.Append(transform.DOScale(new Vector3(swellX, 1.5f), 0.1f))
                            .Append(transform.DOScale(new Vector3(shrinkX, 0.3f), 0.3f))
                            .OnComplete(OnDestroyAnimationEnded);
    }

    private void SoftReset()
    {
        // Special types keep their type across turns, and popped pegs (collider off) stay popped.
        if(pegType == PegType.REGULAR && !IsDisabled())
        {
            Reset(false);
        }
    }

    // Resets peg to regular status
    public override void Reset(bool criticalHitActive=false)
    {
        // Don't revive destroyed pegs
        if(pegType == PegType.DESTROYED || pegType == PegType.DULL)
        {
            return;
        }

        // Reset peg type to regular
        pegType = PegType.REGULAR;

        // Check for slimes
        FlickeringPeg flicker = GetComponent<FlickeringPeg>();
        // Reapplies persistent slime whose visual was turned off when the peg popped.
        if(SlimeTypeIsPersistent(slimeType) && !_slimeBehaviour.gameObject.activeSelf)
        {
            _slimeBehaviour.gameObject.SetActive(true);
            _slimeBehaviour.ApplySlime(slimeType);
        }
        // Flicker to show being revived from slime
        else if(IsDisabled() && slimeType != SlimeType.None && !SlimeTypeIsPersistent(slimeType) && flicker != null)
        {
            flicker.StartFlickerSequence();
        }

        // Enable colliders
        _collider.enabled = true;
        _trigger.enabled = true;

        // Disable popped colliders
        _poppedPegCollider.enabled = false;
        _poppedPegTrigger.enabled = false;
        _specialPegCollider.enabled = false;
        _numBounces = 0;

        // Update peg text
        if(_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            // Buff text is hidden when the buff is 0.
            _pegText.enabled = buffAmount != 0;
        }

        // Handle renderer-specific behaviours
        if(_renderer == null)
        {
            return;
        }
        ResetRendererStatus();

        // If critical hit active then apear as bonus peg, otherwise regular display behaviour
        if(criticalHitActive)
        {
            _renderer.sprite = _bonusSprite;
            return;
        }
        _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
    }

    public override void ConvertPegToType(PegType type)
    {
        if(_renderer == null)
        {
            return;
        }

        PegType originalType = pegType;
        // A crit conversion never overwrites a reset peg.
        if(originalType == PegType.RESET && type == PegType.CRIT)
        {
            Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
            return;
        }
        pegType = type;

        // don't bother updating peg text, generally these pegs cease to be regular type pegs
        if(_pegText != null)
        {
            _pegText.enabled = false;
        }

        switch(type)
        {
            case PegType.CRIT:
                _renderer.sprite = _critSprite;
                _specialPegCollider.enabled = true;
                break;

            case PegType.RESET:
                _renderer.sprite = _resetSprite;
                _specialPegCollider.enabled = true;
                break;

            case PegType.BOMB:
                // The bomb is spawned as a child and announced through OnPegAdded before this peg
                // is destroyed.
                GameObject bomb = Instantiate(_bombPrefab, transform);
                OnPegAdded?.Invoke(bomb);
                DestroyPeg();
                break;

            case PegType.DULL:
                _specialPegCollider.enabled = false;
                break;

            default:
                Debug.LogWarning("Attempted to turn a peg into an unsupported peg type " + type);
                pegType = originalType;
                break;
        }
        CheckRendererAlpha();
    }

    private void CheckRendererAlpha()
    {
        // Flickering pegs don't get touched here
        if(GetComponent<FlickeringPeg>() != null)
        {
            return;
        }

        Color col = _renderer.color;
        if(pegType == PegType.CRIT || pegType == PegType.RESET)
        {
            // Special pegs show fully opaque, or at 0.75 on InvisibleOnAwake pegs. Any other type
            // on such a peg is hidden.
            col.a = _invis == null ? 1f : 0.75f;
        }
        else if(_invis != null)
        {
            col.a = 0f;
        }
        _renderer.color = col;

    }

    public override void ApplySlimeToPeg(SlimeType sType)
    {
        // Slime only upgrades. SupportsPegType requires the new slime type to be greater than the
        // current one, and reapplying the same type does nothing.
        if(!SupportsPegType(PegType.SLIME_ONLY, sType) || sType == slimeType)
        {
            return;
        }

        _slimeBehaviour.gameObject.SetActive(true);
        slimeType = sType;
        _slimeBehaviour.ApplySlime(sType);

        if(_collider != null)
        {
            _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);
        }

        // Make sure slime never flickers
        FlickeringPeg flicker = GetComponent<FlickeringPeg>();
        if(flicker != null)
        {
            // Stopping the flicker and resetting alpha keeps a slimed peg visible, since
            // ResetRendererStatus now sees a slime type.
            flicker.StopFlicker();
            ResetRendererStatus();
        }
    }

    public virtual void ConvertToBonusPeg()
    {
        if(_renderer == null || pegType != PegType.REGULAR  || IsDisabled())
        {
            return;
        }
        _renderer.sprite = _bonusSprite;
    }

    public override void RemoveIfCleared()
    {
        // No-op check to see if peg is destroyed already
        if(pegType == PegType.DESTROYED || _renderer == null)
        {
            return;
        }

        
        // Remove peg and text
        if(_cleared && !IndestructibleFromSlime())
        {
            _collider.enabled = false;
            _specialPegCollider.enabled = false;
            // Disable deactivates the GameObject once the fade ends. The text fades 0.01 s shorter
            // so it finishes first.
            _renderer.DOFade(0f, _endBattleFadeTime).onComplete += Disable;
            if((_pegText != null) && _pegText.enabled)
            {
                _pegText.DOFade(0f, _endBattleFadeTime - 0.01f);
            }
        }
        //reset peg back to regular type peg
        else if(pegType != PegType.REGULAR && pegType != PegType.DULL)
        {
            pegType = PegType.REGULAR;
            _renderer.sprite = _regularSprite;
        }
    }

    // Resets sprite rendering effects
    private void ResetRendererStatus()
    {
        if(_destructionSequence != null && _destructionSequence.active)
        {
            _destructionSequence.Kill();
        }

        // Flickering pegs keep their own alpha unless slimed. InvisibleOnAwake pegs go to alpha 0.
        if(_renderer != null && (GetComponent<FlickeringPeg>() == null || slimeType != SlimeType.None))
        {
            float desiredAlpha = _invis != null ? 0f : 1f;
            _renderer.color = new Color(1f, 1f, 1f, desiredAlpha);
        }

        // spring back to initial scale
        transform.localScale = _initialVector;
    }

    private void OnDestroyAnimationEnded()
    {
        if(_renderer == null)
        {
            return;
        }
        
        ResetRendererStatus();
        _renderer.sprite = _destroyedSprite;
    }

    protected override void HidePeg()
    {
        if(slimeType != SlimeType.None && _slimeBehaviour != null)
        {
            _slimeBehaviour.StartSlimeDestruction();
        }
        _collider.enabled = false;
        _trigger.enabled = false;
        if(_renderer != null)
        {
            _renderer.enabled = false;
        }
        if(_pegText != null && _pegText.enabled)
        {
            _pegText.enabled = false;
        }
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public override bool IsDelayedDeath()
    {
        return false;
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        // dull pegs support nothing unless slime upgrade or bomb upgrade
        if(pegType == PegType.DULL)
        {
            // A dull peg only accepts a slime upgrade or a bomb.
            if(pType == PegType.SLIME_ONLY)
            {
                return sType > slimeType;
            }
            if(pType == PegType.BOMB)
            {
                return true;
            }
            return false;
        }

        // The blocker refuses only crit and reset. Other types fall through.
        if(specialPegBlocker)
        {
            switch(pType)
            {
                case PegType.RESET:
                case PegType.CRIT:
                    return false;
            }
        }

        switch(pType)
        {
            case PegType.BOMB:
            case PegType.REGULAR:
            case PegType.CRIT:
            case PegType.RESET:
            case PegType.DULL:
                return true;
            case PegType.SLIME_ONLY:
                // supports regular slime if no slime exists or if applying healing slime if regular slime exists
                return sType > slimeType;

            default:
                return false;
        }
    }

    public override bool IsDisabled()
    {
        // A peg without a collider never counts as disabled.
        return _collider != null && !_collider.enabled;
    }

    public override void DoPegCollision(PachinkoBall pachinko, Peg.CollisionType cType=Peg.CollisionType.COLLIDER)
    {
        if(pachinko == null || pachinko.IsDummy)
        {
            return;
        }
        // A collider hit on a popped peg marks this frame. If the hit revives the peg, the
        // collision raised by re-enabling its collider is then skipped once in OnCollisionEnter2D.
        if(cType == CollisionType.COLLIDER && _poppedPegCollider.enabled)
        {
            _revivedPegThisFrame = true;
        }

        // Check for slimers first
        PachinkoPegSlimer slimer = pachinko.GetComponent<PachinkoPegSlimer>();
        // The bomb relic is tried first and wins over any slime. The relic is only attempted when
        // a bomb is supported, so it isn't spent otherwise.
        if(SupportsPegType(PegType.BOMB) && relicManager.AttemptUseRelic(RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
        {
            StartCoroutine(WaitAndConvertToBomb());
        }
        else if(slimer != null && SupportsPegType(PegType.SLIME_ONLY, slimer.slimeType) && slimer.ShouldSlimeCurrentPeg(this))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(slimer.slimeType);
        }
        // Check healing slime relic
        else if(SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) && relicManager.AttemptUseRelic(RelicEffect.APPLIES_HEALING_SLIME))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(SlimeType.HealSlime);
        }
        else
        {
            // The flag lives across hits, so every hit that applies no slime must clear it.
            _slimedThisHit = false;
        }

        SetBlockPopping(pachinko);
        // Captured before PegActivated, which can set pegType to REGULAR, so the multihit event
        // reports the type at hit time.
        PegType pType = pegType;

        // Check for multihitter
        Multihit hitter = pachinko.gameObject.GetComponent<Multihit>();
        if(hitter != null && hitter.multihitLevel > 0)
        {
            _numBounces += hitter.multihitLevel;
        }

        // Piercing always activates all pegs
        if(pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
        {
            // The increment in PegActivated then makes the count BouncesToPop + 1, which always
            // passes the count check.
            _numBounces = BouncesToPop;
        }

        // Activate peg hit behaviours
        PegActivated();

        // Don't do multihit/clayball impact behaviours outside of firing
        if(!pachinko.IsFiring())
        {
            return;
        }

        // invoke multihit event
        if(hitter != null)
        {
            OnPegMultihit.Invoke(pType, this, hitter.multihitLevel);
        }

        // fling clayball
        if(cType == CollisionType.COLLIDER)
        {
            if(relicManager.AttemptUseRelic(RelicEffect.LEGACY_METEORITE))
            {
                // Direction from peg to ball, normalized and scaled by 450, pushes the ball away
                // from the peg.
                Vector2 flingDir = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDir.normalized * BOMB_RELIC_FLING_FORCE);
            }
            else if(pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(RelicEffect.BOMB_FORCE_ALWAYS))
            {
                // Fling the ball 
                Vector2 flingDir = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDir.normalized * BOMB_RELIC_FLING_FORCE);
            }
        }


        // Destroy all pegs
        if(pachinko.GetComponent<Battle.Pachinko.BallBehaviours.DestroyPegsOnHit>() != null)
        {
            // The ball destroys the peg after activation and skips the buff check.
            DestroyPeg();
            return;
        }

        if(_renderer == null)
        {
            return;
        }
        CheckForPachinkoBuff(pachinko);
    }
}
