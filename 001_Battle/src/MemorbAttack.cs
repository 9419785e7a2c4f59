using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using Battle.Enemies;

/// <summary>
/// Targeted attack that has addtitional damage based on how many pegs were hit in the battle.
/// </summary>
public class MemorbAttack : TargetedAttack
{
    /// <summary>
    /// Cached on first use; the manager is fetched from this GameObject, so the component must sit
    /// beside this attack.
    /// </summary>
    private I2.Loc.LocalizationParamsManager _paramsManager;
    private I2.Loc.LocalizationParamsManager paramsManager
    {
        get
        {
            if (_paramsManager == null) _paramsManager = GetComponent<I2.Loc.LocalizationParamsManager>();
            return _paramsManager;
        }
    }
    
    [Header("Memorb Specific")]
    public float pegsThisBattleDamageMod = 0.25f;

    public override void UpdateBattleParameters() 
    {
        base.UpdateBattleParameters();
        string memorbBonusDamage = "";
        // Floored, so with a mod of 0.25, 7 pegs give 1 bonus and 3 pegs give none.
        int memorbAdditionalDamage = Mathf.FloorToInt(AttackManager.NumPegsHitThisBattle * pegsThisBattleDamageMod);
        // Below one bonus point the parameter stays empty, so no "+0" is shown.
        if (memorbAdditionalDamage >= 1) 
        {
            memorbBonusDamage = $"(<style=dmg_bonus>+{memorbAdditionalDamage}</style>)";
        }
        // The shown bonus ignores dmgMult, while GetDamage multiplies it in, so the preview can
        // differ from the damage dealt.
        paramsManager.SetParameterValue(LocParamKeys.MEMORB_DAMAGE_TOTAL, memorbBonusDamage, true);
    }
    public override void ClearBattleParameters()
    {
        base.ClearBattleParameters();
        // Reset to empty so stale bonus text does not carry into the next battle.
        paramsManager.SetParameterValue(LocParamKeys.MEMORB_DAMAGE_TOTAL, "", true);
    }

    //for this attack, we have some additional damage based on pegs this battle
    public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
    {
        _target = target;
        _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);

        SpawnSpell(_target, critCount);
    }

    /// <summary>
    /// Gets the full damage of the attack for a specific set of values.
    /// </summary>
    /// <param name="dmgValues">For each attack effect, this attack's total 
    /// damage for that effect.</param>
    /// <param name="dmgMult">Total damage multiplier to use for the attack.</param>
    /// <param name="bonus">The non-multipliable bonus attack damage for this attack.</param>
    /// <param name="critCount">The crit count of the given attack.</param>
    /// <returns>This attack's hit damage based on the given parameters.</returns>
    public override float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus,
        int critCount = 0, bool displayNegative = false)
    {
        // The multiplier is applied before flooring: 10 pegs at 0.25 with dmgMult 1.5 gives
        // floor(3.75) = 3, added on top of the base damage.
        return Mathf.Floor(AttackManager.NumPegsHitThisBattle * pegsThisBattleDamageMod * dmgMult) +
               base.GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, displayNegative);
    }
}
