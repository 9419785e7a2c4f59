/*
 * Mesh-rendered peg whose material and colour follow its peg type and hit state, and which can
 * carry slime, a centred reset or crit overlay sprite and buff text. A real ball's contact goes
 * through DoPegCollision, which may start a bomb, apply slime or set bounces, then calls
 * PegActivated once per contact while _beingHit blocks repeats until EndPierce, ManuallyEndHit or
 * a ball leaving the collider clears it. Update pops the peg through SetActiveStatus(false) when a
 * contact outlasts TimeToDisappear or bounces reach BouncesToPop. OnEnable and OnDisable pair
 * subscriptions to the battle controller's critical-hit and turn-complete events.
 */
using Battle;
using Battle.PegBehaviour;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using UnityEngine;

public class LongPeg : Peg 
{
    [System.Serializable]
    public struct LongPegColors 
    {
        public Color Regular;
        public Color Bonus;
        public Color Hit;
        public Color Cleared;
    }
        
    /// <summary>
    /// Seconds a single contact may last before Update pops the peg; Initialize overwrites the
    /// inspector value.
    /// </summary>
    public float TimeToDisappear = 0.5f;

    [SerializeField] protected GameObject _bombPrefab;
    [Header("Long Peg Properties")]
    [SerializeField] private float _endBattleFadeTime = 1.0f;
    /// <summary>
    /// Force added to the ball, away from the peg centre, when a fling relic fires in
    /// DoPegCollision.
    /// </summary>
    [SerializeField] protected float _bombRelicFlingForce = 450f;

    /// <summary>
    /// Overlay sprites shown centred on the peg for RESET and CRIT types; supplied by Initialize.
    /// </summary>
    private Sprite _resetSprite;
    private Sprite _critSprite;
    
    private MeshRenderer _renderer;
    /// <summary>
    /// Regular, bonus, hit and cleared colours applied to the mesh material; assigned only by
    /// Initialize.
    /// </summary>
    private LongPegColors _colors;
    /// <summary>
    /// Materials swapped onto the mesh renderer by peg state; SetMaterials supplies them.
    /// </summary>
    private Material _activeMaterial;
    private Material _refreshMaterial;
    private Material _critMaterial;
    private Material _destroyedMaterial;

    /// <summary>
    /// Child object created lazily by CreateChildSpriteHolder; it holds the overlay sprite and
    /// parents the peg text.
    /// </summary>
    private GameObject _resetAndCritSpriteHolder;
    private SpriteRenderer _resetOrCritSprite;

    private LongPegSlimeBehaviour _slimeBehaviour;

    /// <summary>
    /// Collider's shared physics material as read at initialization, restored by ResetSlimeType
    /// when slime is removed.
    /// </summary>
    private PhysicsMaterial2D _defaultPhysicsMat;
    
    /// <summary>
    /// Set by DoPegCollision when the current contact applied slime; it stops that hit from popping
    /// the peg.
    /// </summary>
    private bool _slimedThisHit;
    /// <summary>
    /// True from a popping activation until the next reset or deactivation; IsWaitingForDeath
    /// reports it.
    /// </summary>
    private bool _hit;
    /// <summary>
    /// True while a ball contact is being counted: DoPegCollision will not activate again until it
    /// clears, and Update times the contact meanwhile.
    /// </summary>
    private bool _beingHit;
    /// <summary>
    /// Seconds since the current contact began, reset to 0 at each new activation.
    /// </summary>
    private float _timeHit;
    /// <summary>
    /// One-shot flag set when a ResetPegOnCollision ball hits; the next IsDelayedDeath call
    /// consumes it and returns false.
    /// </summary>
    private bool _skipDelayedDeath;

    public bool hit => _hit;

    /// <summary>
    /// Components are fetched first so the renderer and collider exist before colours and sprites
    /// are used.
    /// </summary>
    public void Initialize(float timeToDisappear, LongPegColors colors, Sprite resetSprite, Sprite critSprite)
    {
        InitializeComponents();
        
        TimeToDisappear = timeToDisappear;
        _colors = colors;
        _resetSprite = resetSprite;
        _critSprite = critSprite;
    }

    public void SetMaterials(Material activeMaterial, Material refreshMaterial, Material critMaterial, Material destroyedMaterial)
    {
        _activeMaterial = activeMaterial;
        _refreshMaterial = refreshMaterial;
        _critMaterial = critMaterial;
        _destroyedMaterial = destroyedMaterial;

        // If the renderer is not cached yet, the material is applied later when a state change
        // calls SetActiveMaterial.
        if (_renderer != null)
        {
            _renderer.material = _activeMaterial;
        }
    }

    private void OnEnable()
    {
        InitializeComponents();
      
        // A destroyed peg keeps its state and does not subscribe to battle events; removing
        // handlers in OnDisable is then a no-op.
        if (pegType == PegType.DESTROYED)
        {
            return;
        }
        
        _hit = false;
        _beingHit = false;
        _numBounces = 0;

        // Re-enabling forces the type back to REGULAR, dropping any crit, reset or bomb type.
        pegType = PegType.REGULAR;

        BattleController.onCriticalHitActivated += ConvertToBonusPeg;
        BattleController.OnTurnComplete += SoftReset;
    }

    /// <summary>
    /// Called from both Initialize and OnEnable; slime behaviour, collider and default physics
    /// material are re-read on each call, while the renderer is fetched only if not yet cached.
    /// </summary>
    private void InitializeComponents()
    {
        // The true argument includes inactive children, since the slime object may stay inactive
        // until ApplySlimeToPeg activates it.
        _slimeBehaviour = GetComponentInChildren<LongPegSlimeBehaviour>(true);
        _collider = GetComponent<Collider2D>();
        if (_collider != null)
        {
            _defaultPhysicsMat = _collider.sharedMaterial;
        }

        if (_renderer == null)
        {
            _renderer = GetComponent<MeshRenderer>();
        }
    }

    private void OnDisable()
    {
        BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
        BattleController.OnTurnComplete -= SoftReset;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // Any collider leaving marks the peg cleared, but only a ball leaving ends the current
        // hit.
        _cleared = true;
        
        if (collision.collider.GetComponent<PachinkoBall>() != null && _beingHit)
        {
            _beingHit = false;
        }
    }
    
    private void Update()
    {
        // Contact timer: with TimeToDisappear at 0.5, a ball touching the peg for more than 0.5 s
        // pops it unless the unpoppable-pegs relic is active.
        if (_beingHit)
        {
            _timeHit += Time.deltaTime;
            
            if (_timeHit > TimeToDisappear && !relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS))
            {
                SetActiveStatus(false);
            }
        }

        // IsDisabled keeps this from repeating, and SetActiveStatus sets _numBounces back to 0.
        if (_numBounces >= BouncesToPop && !IsDisabled())
        {
            SetActiveStatus(false);
        }
    }

    /// <summary>
    /// Same effect as EndPierce: the next collision can activate the peg again.
    /// </summary>
    public void ManuallyEndHit()
    {
        _beingHit = false;
    }

    /// <summary>
    /// Switches between the hittable state and the popped state: main collider and trigger follow
    /// active, the popped trigger and collider take the opposite, and the special collider is
    /// turned off either way.
    /// </summary>
    public void SetActiveStatus(bool active)
    {
        _numBounces = 0;

        if (_collider != null)
        {
            _collider.enabled = active;
        }

        if (_trigger != null)
        {
            _trigger.enabled = active;
        }

        if (_poppedPegTrigger != null)
        {
            _poppedPegTrigger.enabled = !active;
        }

        if (_poppedPegCollider != null)
        {
            _poppedPegCollider.enabled = !active;
        }
        
        if(_specialPegCollider != null)
        {
            _specialPegCollider.enabled = false;
        }
        
        if (active)
        {
            // Reactivating reapplies persistent slime and strips any other slime along with its
            // physics material.
            if (SlimeTypeIsPersistent(slimeType))
            {
                _slimeBehaviour.ApplySlime(slimeType);
            }
            else
            {
                ResetSlimeType();
            }
            
            SetActiveMaterial();

            _hit = false;
        }
        else
        {
            // Deactivating starts slime destruction, shows the destroyed material in the cleared
            // colour and drops the hit flag.
            _slimeBehaviour.StartSlimeDestruction();

            if (_renderer != null)
            {
                _renderer.material = _destroyedMaterial;
                _renderer.material.color = _colors.Cleared;
            }

            if (_hit)
            {
                _hit = false;
            }
        }
    }

    /// <summary>
    /// Text is created once and parented to the overlay holder, so it sits at the mesh bounds
    /// centre with the holder's rotation.
    /// </summary>
    protected override void InitPegText()
    {
        if (_pegText == null && _renderer != null)
        {
            CreateChildSpriteHolder();

            GameObject textObject = Instantiate(pegTextPrefab, _resetAndCritSpriteHolder.transform, false);
            _pegText = textObject.GetComponentInChildren<TMPro.TMP_Text>();
        }
    }

    /// <summary>
    /// Material depends on pegType alone: CRIT and RESET have their own, every other type uses the
    /// active material.
    /// </summary>
    private void SetActiveMaterial()
    {
        if (_renderer == null)
        {
            return;
        }
        
        //if the peg is no longer in a special state, mark it as the appropriate active material
        switch (pegType)
        {
            case PegType.CRIT:
                _renderer.material = _critMaterial;
                break;

            case PegType.RESET:
                _renderer.material = _refreshMaterial;
                break;

            default:
                _renderer.material = _activeMaterial;
                break;
        }
    }
    
    /// <summary>
    /// Events and the refresh-splash relic read pegType before it is reverted to REGULAR, so that
    /// order matters; blocked hits keep their type.
    /// </summary>
    public override void PegActivated(bool playAudio = true)
    {
        _cleared = true;
        OnPegHit(pegType, this);
        OnPegDestroyed(pegType, this);
        // playAudio gates only the mutable destroyed event; the hit and destroyed events always
        // fire.
        if (playAudio)
        {
            OnPegDestroyedMutable?.Invoke(pegType);
        }
        
        if (pegType == PegType.RESET && relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_PEGS_SPLASH))
        {
            StartCoroutine(RefreshSplash());
        }

        if (!_blockPoppingFromThisHit)
        {
            ConvertPegToType(PegType.REGULAR);
        }
        
        if (_renderer == null)
        {
            return;
        }
        
        // Three outcomes: a popping hit marks _hit, shows the hit colour, drops the overlay and
        // non-persistent slime; a slimed hit resets and stays active; a blocked hit resets but
        // keeps its type. Otherwise nothing visual changes.
        if (ShouldDestroyPegOnHit())
        {
            _hit = true;

            // A disabled popped trigger means the peg is still in its active state, so it keeps
            // the active material tinted with the hit colour.
            if (!_poppedPegTrigger.enabled)
            {
                _renderer.material = _activeMaterial;
            }
            else
            {
                _renderer.material = _destroyedMaterial;
            }
            
            _renderer.material.color = _colors.Hit;

            SetSpriteCentered(null);

            if (slimeType != SlimeType.None)
            {
                _slimeBehaviour.StartSlimeDestruction();

                if (!SlimeTypeIsPersistent(slimeType))
                {
                    ResetSlimeType();
                }
            }
        }
        else if (_slimedThisHit)
        {
            Reset(BattleController.criticalActive); //return the child renderer back to its resting color
            SetActiveStatus(true);
        }
        else if (_blockPoppingFromThisHit)
        {
            // Saved because Reset forces REGULAR; converting back restores the type the peg had
            // when hit.
            PegType originalType = pegType;
            Reset(BattleController.criticalActive); //return the child renderer back to its resting color
            ConvertPegToType(originalType);
            SetActiveStatus(true);
        }
        
        CheckForRelicBuff();
    }

    private void ResetSlimeType()
    {
        slimeType = SlimeType.None;

        // Reapply default physics mat upon no slime
        if (_collider != null)
        {
            _collider.sharedMaterial = _defaultPhysicsMat;
        }
    }

    /// <summary>
    /// Blocked or slimed hits never pop; fragile slime pops even under the unpoppable-pegs relic;
    /// otherwise the peg pops unless slime makes it indestructible or that relic is active.
    /// </summary>
    public bool ShouldDestroyPegOnHit()
    {
        if (_blockPoppingFromThisHit || _slimedThisHit)
        {
            return false;
        }
        
        if (FragileFromSlime())
        {
            return true;
        }
        
        return !IndestructibleFromSlime() && !relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS);
    }

    /// <summary>
    /// Destroyed and dull pegs are left alone. Otherwise the peg returns to REGULAR, is reactivated
    /// if disabled, refreshes its buff text (hidden at 0) and takes bonus, cleared or regular
    /// colour; SetActiveStatus(true) clears _hit first, so a disabled hit peg never shows the hit
    /// colour here.
    /// </summary>
    public override void Reset(bool criticalHitActive = false)
    {
        if (pegType == PegType.DESTROYED || pegType == PegType.DULL)
        {
            return;
        }

        pegType = PegType.REGULAR;
        _specialPegCollider.enabled = false;

        SetActiveMaterial();

        _numBounces = 0;

        if (IsDisabled())
        {
            SetActiveStatus(true);
        }

        if (_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            _pegText.enabled = buffAmount != 0;
        }
        
        if (_renderer == null)
        {
            return;
        }
        
        if (!_hit)
        {
            var color = _colors.Regular;
            if (criticalHitActive)
            {
                color = _colors.Bonus;
            }
            else if (_cleared)
            {
                color = _colors.Cleared;
            }

            _renderer.material.color = color;
            SetSpriteCentered(null);
        }
        else
        {
            _renderer.material.color = _colors.Hit;
            SetSpriteCentered(null);
            _hit = false;
        }
    }

    /// <summary>
    /// Reactivates and re-converts to the current type, which reapplies that type's material,
    /// overlay sprite and special collider.
    /// </summary>
    public void HardReset()
    {
        if (pegType == PegType.DESTROYED)
        {
            return;
        }

        _hit = false;
        SetActiveStatus(true);
        ConvertPegToType(pegType);
    }

    /// <summary>
    /// A pending skip flag wins once; slime-indestructible pegs never delay; every other case
    /// delays.
    /// </summary>
    public override bool IsDelayedDeath()
    {
        if (_skipDelayedDeath)
        {
            _skipDelayedDeath = false;
            return false;
        }
        
        if (IndestructibleFromSlime())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Destroyed pegs never change, a RESET peg refuses CRIT, and without a renderer the call is
    /// ignored; unsupported types log a warning and roll back.
    /// </summary>
    public override void ConvertPegToType(PegType type)
    {
        if (pegType == PegType.DESTROYED)
        {
            return;
        }

        var originalType = pegType;

        if (originalType == PegType.RESET && type == PegType.CRIT)
        {
            Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
            return;
        }

        if (_renderer == null)
        {
            return;
        }
        
        pegType = type;

        SetActiveMaterial();

        switch (type)
        {
            case PegType.CRIT:
                SetPegTextVisible(false);
                SetSpriteCentered(_critSprite);
                _specialPegCollider.enabled = true;
                break;
            
            case PegType.RESET:
                SetPegTextVisible(false);
                SetSpriteCentered(_resetSprite);
                _specialPegCollider.enabled = true;
                break;

            // The bomb replaces the peg: it is spawned as a child at the peg centre, announced
            // through OnPegAdded, and the peg is destroyed.
            case PegType.BOMB:
                GameObject bomb = Instantiate(_bombPrefab, transform);
                bomb.transform.position = GetCenterOfPeg();
                OnPegAdded?.Invoke(bomb);
                DestroyPeg();
                break;
            
            // Regular pegs show their text again, drop the overlay and, during an active critical,
            // take the bonus colour at once.
            case PegType.REGULAR:
                SetPegTextVisible(true);
                SetSpriteCentered(null);
                if (BattleController.criticalActive)
                {
                    ConvertToBonusPeg();
                }
                break;

            default:
                Debug.LogWarning("Attempted to turn a peg into an unsupported peg type "+type);
                pegType = originalType; //Restore original type if we didn't actually change it to anything (for example, in the case of a pickup ball hitting a reset or crit peg)
                break;
        }
    }

    /// <summary>
    /// The collider component is destroyed outright; once gone it compares equal to null, so
    /// IsDisabled reports true.
    /// </summary>
    protected override void HidePeg()
    {
        if (slimeType != SlimeType.None && _slimeBehaviour != null)
        {
            _slimeBehaviour.StartSlimeDestruction();
        }
        
        Destroy(_collider);

        if (_trigger != null)
        {
            _trigger.enabled = false;
        }
        
        if (_renderer != null)
        {
            _renderer.enabled = false;
        }

        if (_pegText != null && _pegText.enabled)
        {
            _pegText.enabled = false;
        }
    }

    /// <summary>
    /// Hides through alpha so the enabled flag, which Reset and HidePeg manage, is left as it is.
    /// </summary>
    private void SetPegTextVisible(bool visible)
    {
        if (_pegText == null)
        {
            return;
        }

        _pegText.alpha = visible ? 1 : 0;
    }

    /// <summary>
    /// A peg that popped and has not been reset yet counts as waiting.
    /// </summary>
    public override bool IsWaitingForDeath()
    {
        return _hit;
    }

    /// <summary>
    /// Slime only upgrades: SupportsPegType requires the new slime's enum value to exceed the
    /// current one, so a peg holding a higher slime ignores a lower one; the collider then takes
    /// the new slime's physics material.
    /// </summary>
    public override void ApplySlimeToPeg(SlimeType sType)
    {
        if (SupportsPegType(PegType.SLIME_ONLY, sType) && sType != slimeType)
        {
            _slimeBehaviour.gameObject.SetActive(true);
            slimeType = sType;
            _slimeBehaviour.ApplySlime(sType);

            // Set physics mat to the new slime's mat
            if (_collider != null)
            {
                _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);
            }
        }
    }

    /// <summary>
    /// Critical-hit handler: only active, unhit REGULAR pegs take the bonus colour.
    /// </summary>
    private void ConvertToBonusPeg()
    {
        if (_renderer == null)
        {
            return;
        }
        
        if (pegType == PegType.REGULAR && !IsDisabled() && !_hit)
        {
            _renderer.material.color = _colors.Bonus;
        }
    }

    /// <summary>
    /// Turn-complete handler: only active REGULAR pegs are reset; special and popped pegs keep
    /// their state.
    /// </summary>
    private void SoftReset()
    {
        if (pegType == PegType.REGULAR && !IsDisabled())
        {
            Reset();
        }
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        switch(pType)
        {
            case PegType.REGULAR:
            case PegType.CRIT:
            case PegType.BOMB:
            case PegType.RESET:
                return true;
            case PegType.SLIME_ONLY:
                // Compares enum values, so only a slime ranked above the current one is accepted.
                return sType > slimeType;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// End-of-battle cleanup: a cleared peg switches to its popped colliders, fades overlay and
    /// text over 0.99 s when _endBattleFadeTime is 1.0, and deactivates its GameObject when the 1.0
    /// s mesh fade completes; an uncleared non-regular peg reverts to REGULAR with the regular
    /// colour.
    /// </summary>
    public override void RemoveIfCleared()
    {
        if (_renderer == null)
        {
            return;
        }
        
        if (_cleared)
        {
            if (_collider != null)
            {
                _collider.enabled = false;
            }
            
            if (_poppedPegTrigger != null)
            {
                _poppedPegTrigger.enabled = true;
            }

            if (_poppedPegCollider != null)
            {
                _poppedPegCollider.enabled = true;
            }
            
            if(_specialPegCollider != null)
            {
                _specialPegCollider.enabled = false;
            }
            
            if (_resetOrCritSprite != null)
            {
                _resetOrCritSprite.DOFade(0, _endBattleFadeTime-0.01f);
            }

            if (_pegText != null && _pegText.enabled)
            {
                _pegText.DOFade(0, _endBattleFadeTime-0.01f);
            }

            GetComponent<MeshRenderer>().material.DOFade(0, _endBattleFadeTime).onComplete += () =>
            {
                gameObject.SetActive(false);
            };
        }
        else
        {
            if (pegType != PegType.REGULAR)
            {
                pegType = PegType.REGULAR;
                _renderer.material.color = _colors.Regular;
            }
        }
    }

    /// <summary>
    /// A missing or destroyed collider counts the same as a disabled one.
    /// </summary>
    public override bool IsDisabled()
    {
        return _collider == null || !_collider.enabled;
    }

    /// <summary>
    /// A null sprite only hides an existing overlay and never creates one; a real sprite creates
    /// the holder if needed, shows it and fades it in over 0.05 s.
    /// </summary>
    private void SetSpriteCentered(Sprite sprite)
    {
        if (_resetAndCritSpriteHolder == null && sprite == null)
        {
            return;
        }

        if (sprite == null && _resetOrCritSprite != null)
        {
            _resetOrCritSprite.enabled = false;
            return;
        }

        CreateChildSpriteHolder();
        _resetAndCritSpriteHolder.SetActive(true);
        _resetOrCritSprite.enabled = true;
        
        _resetOrCritSprite.sprite = sprite;
        _resetOrCritSprite.DOFade(1, 0.05f);
    }

    /// <summary>
    /// Built once, on the overlay sorting layer at the mesh bounds centre; with no renderer nothing
    /// is created.
    /// </summary>
    private void CreateChildSpriteHolder()
    {
        if (_resetAndCritSpriteHolder == null && _renderer != null)
        {
            _resetAndCritSpriteHolder = new GameObject("Sprites", typeof(SpriteRenderer));
            _resetOrCritSprite = _resetAndCritSpriteHolder.GetComponent<SpriteRenderer>();
            _resetOrCritSprite.sortingLayerName = "PegBoardOverlay";
            _resetAndCritSpriteHolder.transform.parent = transform;
            _resetAndCritSpriteHolder.transform.position = _renderer.bounds.center;
            //rotate the sprite holder so that horizontal stays horizontal after the peg rotates
            _resetAndCritSpriteHolder.transform.rotation = Quaternion.Euler(0, 0, AlignWithBase(_resetAndCritSpriteHolder.transform.up).eulerAngles.y);
        }
    }
    
    /// <summary>
    /// Treats mesh vertices 0 and 2 as the peg's base edge, takes the angle between up and that
    /// edge's perpendicular, signs it by whether vertex 2 is above vertex 0, and folds it into
    /// -90..90, e.g. 120 becomes -60 and -150 becomes 30.
    /// </summary>
    private Quaternion AlignWithBase(Vector2 up)
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector2 vert0 = mesh.vertices[0];
        Vector2 vert2 = mesh.vertices[2];
        Vector2 perpendicular = Vector2.Perpendicular(vert2 - vert0);
        float angleMod = vert2.y > vert0.y ? 1 : -1;

        float myAngle = Vector2.Angle(up, perpendicular) * angleMod;

        if (myAngle > 90f)
        {
            myAngle -= 180f;
        }
        else if (myAngle < -90f)
        {
            myAngle += 180f;
        }
        
        return Quaternion.AngleAxis(myAngle, up);
    }
    
    /// <summary>
    /// Handles ball contact from OnCollisionEnter2D and from callers that pass a collision type;
    /// null and dummy balls are ignored.
    /// </summary>
    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        if (pachinko == null || pachinko.IsDummy)
        {
            return;
        }

        PachinkoPegSlimer slimer = pachinko.GetComponent<PachinkoPegSlimer>();

        // At most one of bomb relic, ball slimer or healing-slime relic applies per contact, tried
        // in that order; _slimedThisHit records whether slime landed.
        if (SupportsPegType(PegType.BOMB) && relicManager.AttemptUseRelic(Relics.RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
        {
            StartCoroutine(WaitAndConvertToBomb());
        }
        else if(slimer != null && !_hit && SupportsPegType(PegType.SLIME_ONLY, slimer.slimeType) && slimer.ShouldSlimeCurrentPeg(this))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(slimer.slimeType);
        }
        else if(SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) && relicManager.AttemptUseRelic(Relics.RelicEffect.APPLIES_HEALING_SLIME))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(SlimeType.HealSlime);
        }
        else
        {
            _slimedThisHit = false;
        }

        SetBlockPopping(pachinko);

        // A piercing ball touching through the trigger sets bounces to BouncesToPop; the increment
        // below only pushes past it, so Update's >= check pops the peg.
        if (pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
        {
            _numBounces = BouncesToPop;
        }

        // Captured before activation sets _hit, so the buff check runs only when this contact
        // found the peg unhit.
        bool triggerFoundBuff = !_hit;

        // _beingHit is the gate: a ball sliding along the peg activates it once until the contact
        // ends.
        if (pachinko != null && !_beingHit && !pachinko.IsDummy)
        {
            _beingHit = true;
            _timeHit = 0;
            _numBounces++;

            if (!_hit)
            {
                // A ResetPegOnCollision ball activates the peg, then the hit is cleared and the
                // peg hard-reset so it survives; the skip flag makes the next IsDelayedDeath
                // return false.
                var resetPeg = pachinko.GetComponent<ResetPegOnCollision>();
                bool shouldKeepHitAlive = (bool)resetPeg;
                PegType originalType = pegType;
                if(shouldKeepHitAlive)
                {
                    _skipDelayedDeath = true;
                }

                PegActivated();
                
                if (shouldKeepHitAlive)
                {
                    _beingHit = false;
                    HardReset();
                }

                // Multihit reports the type the peg had before PegActivated reverted it to
                // REGULAR.
                Multihit multihit = pachinko.gameObject.GetComponent<Multihit>();
                if(multihit != null)
                {
                    OnPegMultihit(originalType, this, multihit.multihitLevel);
                }
                
                // The meteorite-legacy relic is tried first; the bomb-force relic applies only to
                // balls with meteoriteEnabled.
                if (relicManager.AttemptUseRelic(Relics.RelicEffect.LEGACY_METEORITE))
                {
                    Vector2 direction = pachinko.transform.position - GetCenterOfPeg();
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(direction.normalized * _bombRelicFlingForce);
                }
                else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(Relics.RelicEffect.BOMB_FORCE_ALWAYS))
                {
                    Vector2 direction = pachinko.transform.position - GetCenterOfPeg();
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(direction.normalized * _bombRelicFlingForce);
                }
            }
            // Destroys the peg and returns before the buff check.
            if(pachinko.GetComponent<DestroyPegsOnHit>() != null)
            {
                DestroyPeg();
                return;
            }
        }
        
        if (triggerFoundBuff)
        {
            CheckForPachinkoBuff(pachinko);
        }
    }

    /// <summary>
    /// Lets a piercing ball end the contact on trigger exit, so its next entry activates the peg
    /// again.
    /// </summary>
    public void EndPierce()
    {
        _beingHit = false;
    }

}
