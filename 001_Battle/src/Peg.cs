/*
 * Defines the shared base for pachinko board pegs. Subclasses supply collision handling,
 * activation, type conversion and reset, while the base holds each peg's type, slime state, buff
 * counter and collider references. Board-wide listeners learn of hits, destructions, additions and
 * multihits through static delegates that every peg shares. Buffs from a ball's PachinkoBuff or
 * from a relic pass through UpdateBuff into a text label that is created on first use. Coroutines
 * delay a bomb conversion and a relic splash by one frame, and DestroyPeg disables colliders
 * before calling the overridable HidePeg.
 */
using System.Collections;
using Battle;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Relics;
using TMPro;
using UnityEngine;

public abstract class Peg : MonoBehaviour
{
    /// <summary>
    /// The values share bits (Web is 3, Yolk 5, BouncySlime 10, HealSlime 15), but the shown code
    /// compares slime types only with ==, so each one acts as a separate value.
    /// </summary>
    public enum SlimeType
    {
        None           = 0,
        Slow           = 1,
        Web            = 1<<1 | 1,
        Yolk           = 1<<2 | 1,

        BouncySlime    = 1<<3 | 1<<1,
        HealSlime      = 15,
    }

    /// <summary>
    /// Each type is a single bit, so types can be combined into masks such as the one
    /// SetBlockPopping tests with HasFlag; DESTROYED is the type a peg keeps after DestroyPeg.
    /// </summary>
    public enum PegType
    {
        NONE           = 0,
        REGULAR        = 1,
        CRIT           = 1<<1,
        BOMB           = 1<<2,
        RESET          = 1<<3,
        DELAYED_DEATH  = 1<<4,
        DESTROYED      = 1<<5,
        SLIME_ONLY     = 1<<6,
        DULL           = 1<<7,
    }

    //------------- Events for the peg board ------------
    public delegate void PegHitEvent(PegType pegType, Peg peg);
    /// <summary>
    /// These are static, so every peg shares them; starting each with an empty handler lets pegs
    /// invoke them without a null check when nothing has subscribed.
    /// </summary>
    public static PegHitEvent OnPegHit = delegate { };
    public delegate void PegDestroyed(PegType pegType, Peg peg);
    public static PegDestroyed OnPegDestroyed = delegate { };
    public delegate void PegAdded(GameObject newPeg);
    public static PegAdded OnPegAdded = delegate { };
    public delegate void PegDestroyedMutable(PegType pegType);
    public static PegDestroyedMutable OnPegDestroyedMutable = delegate { };

    public delegate void PegMultihit(PegType pegType, Peg peg, int level);
    public static PegMultihit OnPegMultihit = delegate { };
    
    public abstract void PegActivated(bool playAudio = true);

    public abstract bool IsDelayedDeath();

    public abstract void ConvertPegToType(PegType type);

    public abstract void Reset(bool criticalHitActive = false);

    public abstract bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None);
    public abstract void RemoveIfCleared();
    public abstract bool IsDisabled();

    public PegType pegType = PegType.REGULAR;
    public SlimeType slimeType;
    public Relics.RelicManager relicManager;
    public GameObject pegTextPrefab;

    public float DamageMultiplier = 1f;

    public abstract void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER);

    public enum CollisionType
    {
        COLLIDER,
        TRIGGER,
    }

    public bool Cleared => _cleared;
    protected bool _cleared;
    protected TMP_Text _pegText;

    public int buffAmount = 0;

    /// <summary>
    /// Negative infinity marks that no center has been stored yet; GetCenterOfPeg checks for it.
    /// </summary>
    protected Vector3 _position = Vector3.negativeInfinity;

    [SerializeField]
    protected Collider2D _collider;
    [SerializeField]
    protected Collider2D _trigger;
    [SerializeField]
    protected Collider2D _poppedPegTrigger;
    [SerializeField]
    protected Collider2D _poppedPegCollider;
    [SerializeField]
    protected Collider2D _specialPegCollider;

    [HideInInspector]
    public int BouncesToPop = 3;
    protected int _numBounces = 0;
    protected bool _blockPoppingFromThisHit = false;

    public virtual void ApplySlimeToPeg(SlimeType sType) {}

    public bool SlimeTypeIsPersistent(SlimeType sType) => 
        sType == SlimeType.BouncySlime || 
        sType == SlimeType.HealSlime;

    public bool FragileFromSlime() => slimeType == SlimeType.Web;
    public bool IndestructibleFromSlime() => 
        slimeType == SlimeType.BouncySlime ||
        slimeType == SlimeType.HealSlime;

	public virtual bool ShouldEndPierce()
	{
        return true;
    }
    /// <summary>
    /// Returns the bounds center of the first active and enabled collider, in the order main
    /// collider, trigger, popped collider, special collider, and caches it. When none is active it
    /// returns the last cached center, and falls back to the transform position only if no center
    /// was ever stored, which the sentinel shows as an x below -500000.
    /// </summary>
    public Vector3 GetCenterOfPeg()
    {
        if (_collider != null && _collider.isActiveAndEnabled)
        {
            _position = _collider.bounds.center;
        }
        else if(_trigger != null && _trigger.isActiveAndEnabled)
        {
            _position = _trigger.bounds.center;
        }
        else if (_poppedPegCollider != null && _poppedPegCollider.isActiveAndEnabled)
        {
            _position = _poppedPegCollider.bounds.center;
        }
        else if (_specialPegCollider != null && _specialPegCollider.isActiveAndEnabled)
        {
            _position = _specialPegCollider.bounds.center;
        }
        else if(_position.x < -500000)
        {
            _position = transform.position;
        }
        return _position;
    }

	/// <summary>
	/// The label is instantiated under this transform only once; later calls reuse the cached
	/// TMP_Text.
	/// </summary>
	protected virtual void InitPegText()
	{
        if (_pegText == null)
        {
            var text = Instantiate(pegTextPrefab, transform, false);
            _pegText = text.GetComponentInChildren<TMP_Text>();
        }
    }

    /// <summary>
    /// A null ball, or a ball without PachinkoBuff, gives a modifier of 0, which UpdateBuff
    /// ignores.
    /// </summary>
    protected void CheckForPachinkoBuff(PachinkoBall pachinko = null)
    {
        int buffMod = 0;
        if (pachinko != null)
        {
            var ballBuff = pachinko.gameObject.GetComponent<PachinkoBuff>();

            if (ballBuff != null)
            {
                buffMod += ballBuff.buffAmount;
            }
        }
            
        UpdateBuff(buffMod);
    }

    public void CheckForRelicBuff()
    {
        int buffMod = 0;
        if (relicManager.AttemptUseRelic(RelicEffect.ALL_ORBS_BUFF))
        {
            buffMod += RelicManager.ALL_ORBS_BUFF_AMOUNT;
        }

        UpdateBuff(buffMod);
    }

    /// <summary>
    /// Waits one frame. Then, if the refresh-splash relic fires, it activates every other
    /// non-disabled peg found in a 1.5-unit circle around this peg's center, passing false so that
    /// no audio plays.
    /// </summary>
    protected IEnumerator RefreshSplash()
    {
        yield return null;
        if (relicManager.AttemptUseRelic(RelicEffect.REFRESH_PEGS_SPLASH))
        {
            var pegHits = Physics2D
                .OverlapCircleAll(GetCenterOfPeg(), 1.5f);
            foreach (var pegHit in pegHits)
            {
                if (pegHit.TryGetComponent<Peg>(out var splashPeg) && 
                    splashPeg != this && 
                    !splashPeg.IsDisabled())
                {
                    splashPeg.PegActivated(false);
                }
            }
        }
    }

    /// <summary>
    /// Only REGULAR pegs accept a nonzero modifier. Example: if buffAmount is 1 and buffMod is -1,
    /// the total becomes 0, the text reads 0 and is hidden; with buffMod 2 instead, the total
    /// becomes 3 and the text shows 3.
    /// </summary>
    private void UpdateBuff(int buffMod)
    {
        if (buffMod != 0)
        {
            if (pegType != PegType.REGULAR) //bit of a hack - prevent this from setting the buff on crit, reset pegs
            {
                return;
            }
            InitPegText();
            buffAmount += buffMod;
            if (_pegText != null)
            {
                _pegText.text = buffAmount.ToString();
                if (buffAmount == 0 || pegType == PegType.CRIT || pegType == PegType.RESET)
                {
                    _pegText.enabled = false;
                }
            }
        }
    }

    //Delayed Death Pegs
    public void StartDelayedBombConversion()
    {
        StartCoroutine(WaitAndConvertToBomb());
    }

    protected IEnumerator WaitAndConvertToBomb()
    {
        yield return null;
        ConvertPegToType(PegType.BOMB);
    }

    public virtual bool IsWaitingForDeath()
    {
        return false;
    }

    /// <summary>
    /// All four collider references used here must be assigned, because each one is dereferenced;
    /// _trigger is not touched. The peg is marked DESTROYED before the subclass hides it.
    /// </summary>
    public void DestroyPeg()
    {
        pegType = PegType.DESTROYED;
        _collider.enabled = false;
        _poppedPegCollider.enabled = false;
        _poppedPegTrigger.enabled = false;
        _specialPegCollider.enabled = false;
        
        HidePeg();
    }

    protected virtual void HidePeg()
    {
    }

    /// <summary>
    /// HasFlag is true only when every bit of the current pegType is in the mask. A mask that
    /// contains REGULAR therefore blocks popping on regular pegs, and a pegType of NONE (0) always
    /// matches.
    /// </summary>
    protected void SetBlockPopping(PachinkoBall pachinko)
    {
        var donPopSpecialPegsBehaviour = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        if (donPopSpecialPegsBehaviour != null && donPopSpecialPegsBehaviour.dontPopTheseTypes.HasFlag(pegType))
        {
            _blockPoppingFromThisHit = true;
        }
        else
        {
            _blockPoppingFromThisHit = false;
        }
    }

}
