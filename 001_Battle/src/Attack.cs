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

/// <summary>
/// Base orb. Subclasses override Fire and must finish the attack by calling
/// AttackManager.AttackAnimationEnded, or the manager stays attacking until its timeout.
/// </summary>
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

    public int Level = -1;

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

    [Button(null, EButtonEnableMode.Always)]
    protected void CalcLoc()
    {
        // Battle parameters are cleared first, so the editor text is built without leftover battle
        // state.
        ClearBattleParameters();
        locName = Name;
        locDescription = Description;
    }

    public string Name => LocalizationManager.GetTranslation("Orbs/" + locNameString + "_name");

    public string Description
    {
        get
        {
            string text = "";
            string[] array = locDescStrings;
            foreach (string term in array)
            {
                // Parameters are allowed and the orb's own object is passed, so a
                // LocalizationParamsManager on it can fill values into the text.
                string translation = LocalizationManager.GetTranslation("Orbs/" + term, true, 0, true, true, base.gameObject);
                text = text + "<sprite name=\"BULLET\"><indent=8%>" + translation + "</indent>\n";
            }

            return text;
        }
    }

    public string EnglishDescription
    {
        get
        {
            string text = "";
            string[] array = locDescStrings;
            foreach (string term in array)
            {
                // Same as Description but pinned to English, whatever the current language is.
                string translation = LocalizationManager.GetTranslation("Orbs/" + term, true, 0, true, true, base.gameObject, "English");
                text = text + "<sprite name=\"BULLET\"><indent=8%>" + translation + "</indent>\n";
            }

            return text;
        }
    }

    public string LevelAsRomanNumeral
    {
        get
        {
            // Level zero or below shows no numeral. Otherwise it is just repeated I's, so level 3
            // gives "III" and level 4 gives "IIII", not "IV".
            if (Level <= 0)
            {
                return "";
            }

            string text = "";
            for (int i = 0; i < Level; i++)
            {
                text += "I";
            }

            return text;
        }
    }

    /// <summary>
    /// These tests go by the loc name key, so renaming a key changes which bonuses apply.
    /// </summary>
    public bool IsStone => locNameString == "stone" || locNameString == "oreb";

    public bool IsBoulder => locNameString == "boulder";

    public bool IsOrbelisk => locNameString == "orbelisk";

    /// <summary>
    /// This matches any key containing "egg", not only one exact name.
    /// </summary>
    public bool IsEgg => locNameString.Contains("egg");

    private void OnEnable()
    {
        CalcLoc();
    }

    public virtual void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerStatusEffectController statusController)
    {
        _playerPosition = playerPosition;
        _attackManager = attackManager;
        _playerStatusEffectController = statusController;
        SoftInit(deckManager, relicManager, cruciballManager);
    }

    public void SetId()
    {
        // The Guid makes the id unique even for copies of the same orb at the same level.
        id = locNameString + Level + System.Guid.NewGuid();
    }

    public virtual void SoftInit(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager)
    {
        _cruciballManager = cruciballManager;
        _deckManager = deckManager;
        _relicManager = relicManager;
    }

    public virtual void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
    {
        Debug.LogError("Attack::Fire(): Called base class method instead of final implementation");
        // This assumes OnAttackWhiff has a subscriber. Invoking it while null throws.
        OnAttackWhiff();
    }

    /// <summary>
    /// Returns per-peg damage after all bonuses, never below zero. num is the flat bonus to regular
    /// damage and num2 the bonus to crit damage. If critCount is above zero, the crit base is used.
    /// </summary>
    public virtual float GetModifiedDamagePerPeg(int critCount = 0)
    {
        float num = 0f;
        float num2 = 0f;
        AttackDamageModifiableRules component = GetComponent<AttackDamageModifiableRules>();
        if (component != null)
        {
            // A non-modifiable flag returns the raw base value, skipping every relic, status and
            // component bonus below.
            if (critCount > 0 && component.critDamageNonMod)
            {
                return CritDamagePerPeg;
            }

            if (critCount <= 0 && component.baseDamageNonMod)
            {
                return DamagePerPeg;
            }
        }

        if (_relicManager != null)
        {
            if (_relicManager.RelicEffectActive(RelicEffect.INCREASE_STRENGTH_SMALL))
            {
                num += 1f;
                num2 += 1f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.CONFUSION_RELIC) && _playerStatusEffectController != null && _playerStatusEffectController.HasNegativeStatusEffect())
            {
                num += 2f;
                num2 += 3f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
            {
                num += 2f;
                num2 += 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA))
            {
                num -= 2f;
                num2 -= 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.NON_CRIT_BONUS_DMG))
            {
                num += 1f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.CRIT_BONUS_DMG))
            {
                num2 += 1f;
            }

            if (IsStone)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.BASIC_STONE_BONUS_DAMAGE))
                {
                    num += 1f;
                    num2 += 2f;
                }

                // This needs _cruciballManager set whenever a stone is scored with a relic manager
                // present.
                if (_cruciballManager.WeakStones())
                {
                    num += 0f;
                    num2 -= 1f;
                }
            }

            if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_BUFF))
            {
                num -= RelicManager.ALL_ORBS_BUFF_DMG_REDUCTION;
                num2 -= RelicManager.ALL_ORBS_BUFF_CRIT_REDUCTION;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT))
            {
                num += 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.HEDGE_BETS) && _attackManager != null)
            {
                // Each crit peg on the board adds one to regular damage.
                num += (float)_attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
            }

            if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH))
            {
                num2 += 4f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.ALL_IN_RELIC) && _attackManager != null)
            {
                // Moves damage from regular to crit, one per crit peg. With 3 crit pegs, regular
                // drops by 3 and crit rises by 3.
                int num3 = _attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
                num -= (float)num3;
                num2 += (float)num3;
            }
        }

        if (_playerStatusEffectController != null)
        {
            num += (float)_playerStatusEffectController.EffectStrength(StatusEffectType.Strength);
            num2 += (float)_playerStatusEffectController.EffectStrength(StatusEffectType.Finesse);
            // Balance raises both regular and crit damage by its strength.
            int num4 = _playerStatusEffectController.EffectStrength(StatusEffectType.Balance);
            num += (float)num4;
            num2 += (float)num4;
        }

        if (base.gameObject != null)
        {
            AttackBaseDamageModifier[] components = GetComponents<AttackBaseDamageModifier>();
            if (components != null && components.Length != 0)
            {
                AttackBaseDamageModifier[] array = components;
                foreach (AttackBaseDamageModifier attackBaseDamageModifier in array)
                {
                    num += (float)attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager);
                    // The extra argument 1 asks each modifier for its crit-side value.
                    num2 += (float)attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager, 1);
                }
            }
        }

        if (component != null)
        {
            // The crit bonus is saved before cross-boosting, so the regular bonus copied into crit
            // is not copied back again. Only positive bonuses cross over.
            float num5 = num2;
            if (component.regularBoostAppliesToCrit && num > 0f)
            {
                num2 += num;
            }

            if (component.critBoostAppliesToRegular && num5 > 0f)
            {
                num += num5;
            }
        }

        if (critCount > 0)
        {
            return Mathf.Max(CritDamagePerPeg + num2, 0f);
        }

        return Mathf.Max(DamagePerPeg + num, 0f);
    }

    /// <summary>
    /// Ratio of modified to base damage. For example, base 5 plus a bonus of 2 gives 1.4. A zero
    /// base value would divide by zero.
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

    public virtual List<StatusEffect> GetStatusEffects()
    {
        List<StatusEffect> list = new List<StatusEffect>();
        // Requires _relicManager to be set, unlike GetModifiedDamagePerPeg.
        if (_relicManager.RelicEffectActive(RelicEffect.ATTACKS_DEAL_BLIND))
        {
            list.Add(new StatusEffect(StatusEffectType.Blind, 5));
        }

        return list;
    }

    public string GetNameWithLevel()
    {
        string text = Name;
        if (Level > 0)
        {
            text = text + " (" + LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", Level.ToString()) + ")";
        }

        return text;
    }

    /// <summary>
    /// Orbs match on localized name and level. Self-damage is compared only when both have
    /// AttackDamagesSelf. If only one has it, they still count as equal.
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
            AttackDamagesSelf component = B.GetComponent<AttackDamagesSelf>();
            if (component != null && component.selfDamage != attackDamagesSelf.selfDamage)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each peg's value is multiplied by per-peg damage and rounded up on its own, then the total
    /// is multiplied and floored. Example: pegs [1, 0.5] at 5 per peg give 5 + ceil(2.5) = 8. With
    /// a bonus of 2 and a multiplier of 1.5, that is floor(15) = 15.
    /// </summary>
    public virtual float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
    {
        float num = bonus;
        if (_relicManager.RelicEffectActive(RelicEffect.ALL_ATTACKS_ECHO))
        {
            // Echo adds a floored share of the damage of the last fired attack. That value is
            // static, so it carries over between orbs.
            num += (float)Mathf.FloorToInt((float)AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
        }

        float[] array = dmgValues;
        foreach (float num2 in array)
        {
            num += (float)Mathf.Ceil(num2 * GetModifiedDamagePerPeg(critCount));
        }

        if (critCount > 1 && _relicManager.RelicEffectActive(RelicEffect.CRITS_STACK))
        {
            // The scaling grows for each crit after the first. With 3 crits the total is
            // multiplied by the mod squared.
            num *= Mathf.Pow(RelicManager.CRIT_STACK_DAMAGE_MOD, critCount - 1);
        }

        num *= dmgMult;
        num = Mathf.FloorToInt(num);
        // Negative totals are kept only for display. Real damage is clamped at zero.
        if (displayNegative)
        {
            return num;
        }

        return Mathf.Max(num, 0f);
    }
}
