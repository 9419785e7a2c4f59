/*
 * Defines the base component for an orb attack: per-peg damage values, localized name and
 * description text, deck flags, and the managers it reads relics, status effects and crit pegs
 * from. Initialize or SoftInit must run before damage is requested, since GetDamage and
 * GetStatusEffects query the relic manager without a null test. GetDamage adds the flat bonus and
 * any echo of AttackManager.PreviousAttackDamage to each peg value times GetModifiedDamagePerPeg,
 * then applies crit stacking and the multiplier. Subclasses override Fire to deliver the damage;
 * the base version only logs and invokes OnAttackWhiff.
 */
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Attacks.DamageModifiers;
using Battle.Enemies;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using Cruciball;
using I2.Loc;
using NaughtyAttributes;
using Relics;
using UnityEngine;

public class Attack : MonoBehaviour
{
    public delegate void AttackHit(Enemy enemy, float damage);

    public delegate void AttackWhiff();

    public delegate void AttackStart(float force);

    [Tooltip("Alternate locstring to use for 'damage' field - 'healing', for example.")]
    public string AttackLabelOverride = "";

    public AttackHit OnAttackHit;

    public AttackWhiff OnAttackWhiff;

    public AttackStart OnAttackStart;

    public string PeglinAttackAnimationTrigger = "attack";

    public TargetingType targetingType;

    public GameObject NextLevelPrefab;

    /// <summary>
    /// A level at or below zero counts as no level: LevelAsRomanNumeral returns an empty string and
    /// GetNameWithLevel adds no suffix.
    /// </summary>
    public int Level = -1;

    /// <summary>
    /// These are the bases that GetModifiedDamagePerPeg adds bonuses to and that
    /// GetDamageModMultiplier divides by.
    /// </summary>
    public float DamagePerPeg = 5f;

    public float CritDamagePerPeg = 8f;

    [Header("Attack Attributes")]
    public string locNameString;

    public string[] locDescStrings;

    [ReadOnly]
    public string locName;

    [Tooltip("Readonly, this is populated from the loc text onValidate")]
    [TextArea]
    public string locDescription;

    [Tooltip("Remove from the deck for the rest of battle after firing.")]
    public bool ExhaustOnFire;

    [Tooltip("Remove from the deck permanently after firing.")]
    public bool DestroyOnFire;

    protected Vector2 _playerPosition;

    protected AttackManager _attackManager;

    protected CruciballManager _cruciballManager;

    protected DeckManager _deckManager;

    protected PlayerStatusEffectController _playerStatusEffectController;

    protected RelicManager _relicManager;

    public string id;

    /// <summary>
    /// Runs from the inspector button and from OnEnable. It calls the virtual ClearBattleParameters
    /// before reading Name and Description into the cached fields.
    /// </summary>
    [Button(null, EButtonEnableMode.Always)]
    protected void CalcLoc()
    {
        ClearBattleParameters();
        locName = Name;
        locDescription = Description;
    }

    /// <summary>
    /// Looks up the key Orbs/&lt;locNameString&gt;_name, so locNameString stone gives
    /// Orbs/stone_name.
    /// </summary>
    public string Name => LocalizationManager.GetTranslation("Orbs/" + locNameString + "_name");

    /// <summary>
    /// Builds one bullet line per term: a BULLET sprite, text indented by 8%, and a closing
    /// newline. An empty locDescStrings gives an empty string. gameObject is passed as the
    /// parameter root for the translation.
    /// </summary>
    public string Description
    {
        get
        {
            string description = "";
            foreach (string term in locDescStrings)
            {
                string translation = LocalizationManager.GetTranslation("Orbs/" + term, true, 0, true, true, gameObject);
                description = description + "<sprite name=\"BULLET\"><indent=8%>" + translation + "</indent>\n";
            }

            return description;
        }
    }

    /// <summary>
    /// Uses the same layout as Description, but forces the language to English regardless of the
    /// current setting.
    /// </summary>
    public string EnglishDescription
    {
        get
        {
            string description = "";
            foreach (string term in locDescStrings)
            {
                string translation = LocalizationManager.GetTranslation("Orbs/" + term, true, 0, true, true, gameObject, "English");
                description = description + "<sprite name=\"BULLET\"><indent=8%>" + translation + "</indent>\n";
            }

            return description;
        }
    }

    public string LevelAsRomanNumeral
    {
        get
        {
            if (Level <= 0)
            {
                return "";
            }

            string numeral = "";
            for (int i = 0; i < Level; i++)
            {
                numeral += "I";
            }

            return numeral;
        }
    }

    /// <summary>
    /// These checks compare the raw locNameString, so they do not depend on the current language.
    /// IsEgg matches any name that contains egg anywhere.
    /// </summary>
    public bool IsStone => locNameString == "stone" || locNameString == "oreb";

    public bool IsBoulder => locNameString == "boulder";

    public bool IsOrbelisk => locNameString == "orbelisk";

    public bool IsEgg => locNameString.Contains("egg");

    private void OnEnable()
    {
        CalcLoc();
    }

    /// <summary>
    /// Stores the player position, attack manager and status controller, then hands the other three
    /// managers to SoftInit, so an override that calls base gets all six set.
    /// </summary>
    public virtual void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerStatusEffectController statusController)
    {
        _playerPosition = playerPosition;
        _attackManager = attackManager;
        _playerStatusEffectController = statusController;
        SoftInit(deckManager, relicManager, cruciballManager);
    }

    /// <summary>
    /// Appends a fresh GUID to the name and level, so two copies of the same orb at the same level
    /// still get distinct ids.
    /// </summary>
    public void SetId()
    {
        id = locNameString + Level + System.Guid.NewGuid();
    }

    /// <summary>
    /// Sets only the deck, relic and cruciball managers. Relic bonuses then apply, but HEDGE_BETS
    /// and ALL_IN_RELIC are skipped while _attackManager is null.
    /// </summary>
    public virtual void SoftInit(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager)
    {
        _cruciballManager = cruciballManager;
        _deckManager = deckManager;
        _relicManager = relicManager;
    }

    public virtual void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
    {
        Debug.LogError("Attack::Fire(): Called base class method instead of final implementation");
        OnAttackWhiff();
    }

    /// <summary>
    /// Returns per-peg damage after all bonuses, never below zero. damageBonus is the flat bonus to
    /// regular damage and critDamageBonus the bonus to crit damage. If critCount is above zero, the
    /// crit base is used.
    /// </summary>
    public virtual float GetModifiedDamagePerPeg(int critCount = 0)
    {
        float damageBonus = 0f;
        float critDamageBonus = 0f;
        // Non-modifiable rules return before any bonus is added: critDamageNonMod makes a crit
        // return CritDamagePerPeg unchanged, and baseDamageNonMod makes a non-crit return
        // DamagePerPeg unchanged.
        AttackDamageModifiableRules modifiableRules = GetComponent<AttackDamageModifiableRules>();
        if (modifiableRules != null)
        {
            if (critCount > 0 && modifiableRules.critDamageNonMod)
            {
                return CritDamagePerPeg;
            }

            if (critCount <= 0 && modifiableRules.baseDamageNonMod)
            {
                return DamagePerPeg;
            }
        }

        // Relic bonuses are summed separately for regular and crit damage; some add to both, some
        // to one, and some subtract. For example, INCREASE_STRENGTH_SMALL plus NO_DISCARD gives +3
        // to each.
        if (_relicManager != null)
        {
            if (_relicManager.RelicEffectActive(RelicEffect.INCREASE_STRENGTH_SMALL))
            {
                damageBonus += 1f;
                critDamageBonus += 1f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.CONFUSION_RELIC) && _playerStatusEffectController != null && _playerStatusEffectController.HasNegativeStatusEffect())
            {
                damageBonus += 2f;
                critDamageBonus += 3f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
            {
                damageBonus += 2f;
                critDamageBonus += 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA))
            {
                damageBonus -= 2f;
                critDamageBonus -= 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.NON_CRIT_BONUS_DMG))
            {
                damageBonus += 1f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.CRIT_BONUS_DMG))
            {
                critDamageBonus += 1f;
            }

            // The stone branch reads _cruciballManager without a null test, so SoftInit must have
            // set it for stone attacks whenever a relic manager is present.
            if (IsStone)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.BASIC_STONE_BONUS_DAMAGE))
                {
                    damageBonus += 1f;
                    critDamageBonus += 2f;
                }

                if (_cruciballManager.WeakStones())
                {
                    damageBonus += 0f;
                    critDamageBonus -= 1f;
                }
            }

            if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_BUFF))
            {
                damageBonus -= RelicManager.ALL_ORBS_BUFF_DMG_REDUCTION;
                critDamageBonus -= RelicManager.ALL_ORBS_BUFF_CRIT_REDUCTION;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT))
            {
                damageBonus += 2f;
            }

            // Both crit-peg relics count CRIT pegs on the board through the attack manager. With 3
            // crit pegs, ALL_IN_RELIC moves 3 from the regular bonus to the crit bonus.
            if (_relicManager.RelicEffectActive(RelicEffect.HEDGE_BETS) && _attackManager != null)
            {
                damageBonus += _attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
            }

            if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH))
            {
                critDamageBonus += 4f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.ALL_IN_RELIC) && _attackManager != null)
            {
                int critPegCount = _attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
                damageBonus -= critPegCount;
                critDamageBonus += critPegCount;
            }
        }

        // Strength feeds regular damage, Finesse feeds crit damage, and Balance feeds both. For
        // example, Strength 2 and Balance 1 give +3 regular and +1 crit.
        if (_playerStatusEffectController != null)
        {
            damageBonus += _playerStatusEffectController.EffectStrength(StatusEffectType.Strength);
            critDamageBonus += _playerStatusEffectController.EffectStrength(StatusEffectType.Finesse);
            int balance = _playerStatusEffectController.EffectStrength(StatusEffectType.Balance);
            damageBonus += balance;
            critDamageBonus += balance;
        }

        if (gameObject != null)
        {
            AttackBaseDamageModifier[] components = GetComponents<AttackBaseDamageModifier>();
            if (components != null && components.Length != 0)
            {
                foreach (AttackBaseDamageModifier attackBaseDamageModifier in components)
                {
                    damageBonus += attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager);
                    // Each modifier component is asked twice; the second call passes 1 and its
                    // result feeds the crit bonus.
                    critDamageBonus += attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager, 1);
                }
            }
        }

        if (modifiableRules != null)
        {
            // The crit bonus is saved first so that each sharing rule uses the other side's value
            // from before sharing, and only positive bonuses are shared. With regular 2 and crit 3
            // and both rules on, crit becomes 5 and regular becomes 5, not 7.
            float critBonusBeforeBoost = critDamageBonus;
            if (modifiableRules.regularBoostAppliesToCrit && damageBonus > 0f)
            {
                critDamageBonus += damageBonus;
            }

            if (modifiableRules.critBoostAppliesToRegular && critBonusBeforeBoost > 0f)
            {
                damageBonus += critBonusBeforeBoost;
            }
        }

        // Any crit count above zero selects the crit base. The sum is clamped at zero, so base 5
        // with a bonus of -7 returns 0.
        if (critCount > 0)
        {
            return Mathf.Max(CritDamagePerPeg + critDamageBonus, 0f);
        }

        return Mathf.Max(DamagePerPeg + damageBonus, 0f);
    }

    /// <summary>
    /// Returns the ratio of modified to base per-peg damage: DamagePerPeg 5 boosted to 9 gives 1.8.
    /// A non-mod rule for the chosen base gives exactly 1.
    /// </summary>
    public float GetDamageModMultiplier(int critCount = 0)
    {
        if (critCount > 0)
        {
            return GetModifiedDamagePerPeg(critCount) / CritDamagePerPeg;
        }

        return GetModifiedDamagePerPeg(critCount) / DamagePerPeg;
    }

    public virtual void UpdateBattleParameters()
    {
    }

    public virtual void ClearBattleParameters()
    {
    }

    /// <summary>
    /// Returns a new list on each call. ATTACKS_DEAL_BLIND adds Blind with strength 5.
    /// </summary>
    public virtual List<StatusEffect> GetStatusEffects()
    {
        List<StatusEffect> statusEffects = new List<StatusEffect>();
        if (_relicManager.RelicEffectActive(RelicEffect.ATTACKS_DEAL_BLIND))
        {
            statusEffects.Add(new StatusEffect(StatusEffectType.Blind, 5));
        }

        return statusEffects;
    }

    /// <summary>
    /// Puts the level into the {[ORB_LEVEL]} placeholder of Orbs/level_short and appends it in
    /// parentheses after the name.
    /// </summary>
    public string GetNameWithLevel()
    {
        string nameWithLevel = Name;
        if (Level > 0)
        {
            nameWithLevel = nameWithLevel + " (" + LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", Level.ToString()) + ")";
        }

        return nameWithLevel;
    }

    /// <summary>
    /// Two attacks match when both exist, their localized names and levels are equal, and their
    /// self damage agrees. The self-damage check runs only when both carry AttackDamagesSelf, so if
    /// only one has it they still count as equivalent.
    /// </summary>
    public static bool IsEquivalent(Attack A, Attack B)
    {
        if (A == null || B == null)
        {
            return false;
        }

        if (A.Name != B.Name)
        {
            return false;
        }

        if (A.Level != B.Level)
        {
            return false;
        }

        AttackDamagesSelf attackDamagesSelf = A.GetComponent<AttackDamagesSelf>();
        if (attackDamagesSelf != null)
        {
            AttackDamagesSelf otherDamagesSelf = B.GetComponent<AttackDamagesSelf>();
            if (otherDamagesSelf != null && otherDamagesSelf.selfDamage != attackDamagesSelf.selfDamage)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Example with bonus 1, peg values {1, 1, 0.5}, 5 per peg and multiplier 1.5: 1 + 5 + 5 +
    /// ceil(2.5) = 14, and 14 times 1.5 = 21.
    /// </summary>
    public virtual float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
    {
        float damage = bonus;
        if (_relicManager.RelicEffectActive(RelicEffect.ALL_ATTACKS_ECHO))
        {
            // The echo adds a floored share of AttackManager.PreviousAttackDamage. AttackManager
            // sets that value only after Fire, so it refers to the shot before this one.
            damage += Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
        }

        foreach (float pegValue in dmgValues)
        {
            // Each peg is rounded up on its own, so two half-value pegs at 5 per peg add 3 + 3 = 6
            // rather than 5. The per-peg value is recomputed for every peg.
            damage += Mathf.Ceil(pegValue * GetModifiedDamagePerPeg(critCount));
        }

        // Stacking raises the constant to the power critCount - 1, so 3 crits multiply by its
        // square and a single crit is unaffected.
        if (critCount > 1 && _relicManager.RelicEffectActive(RelicEffect.CRITS_STACK))
        {
            damage *= Mathf.Pow(RelicManager.CRIT_STACK_DAMAGE_MOD, critCount - 1);
        }

        damage *= dmgMult;
        // Flooring happens after the multiplier, so 13 times 1.5 = 19.5 becomes 19.
        damage = Mathf.FloorToInt(damage);
        // With displayNegative the floored value is returned as is, so it can be negative;
        // otherwise the result is clamped at zero.
        if (displayNegative)
        {
            return damage;
        }

        return Mathf.Max(damage, 0f);
    }
}
