/*
 * Heals the object tagged Player by the amount the base GetDamage computes, then turns the amount
 * actually healed into enemy damage. The targeted multiplier takes precedence; the all-enemies
 * multiplier applies only when the targeted one is zero or below. Fire always ends through a
 * one-second coroutine that calls AttackAnimationEnded, even when no player is found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Battle;
using Battle.Enemies;
using I2.Loc;
using UnityEngine;

public class HealAction : Attack
{
    [Header("Heal Params:")]
    public float damageTargetedEnemyMultiplier;

    public float damageAllEnemiesMultiplier;

    private void OnValidate()
    {
        var paramManager = GetComponent<LocalizationParamsManager>();
        if (paramManager != null)
        {
            // The invariant culture keeps the decimal point a dot in the loc parameters, so 0.5 is
            // written as 0.5 rather than 0,5.
            paramManager.SetParameterValue("HEAL_DAMAGE_TARGETED", damageTargetedEnemyMultiplier.ToString(CultureInfo.InvariantCulture));
            paramManager.SetParameterValue("HEAL_DAMAGE_ALL", damageAllEnemiesMultiplier.ToString(CultureInfo.InvariantCulture));
        }
    }

    public override void Fire(AttackManager attackManager, Enemy target, float[] dmgMultipliers, float dmgMult, int dmgBonus, int critCount = 0)
    {
        float damage = GetDamage(attackManager, dmgMultipliers, dmgMult, dmgBonus, critCount);
        var playerHealthController = GameObject.FindWithTag("Player")?.GetComponent<PlayerHealthController>();
        if(playerHealthController != null) {
            float numHealed = playerHealthController.Heal(damage);
            // Example: 4 healed with a targeted multiplier of 2 sends 8 damage to the targeted
            // enemy, and 0 healed sends nothing.
            if (numHealed > 0 && damageTargetedEnemyMultiplier > 0f)
            {
                TargetingManager.OnDamageTargetedEnemy?.Invoke(numHealed * damageTargetedEnemyMultiplier);
            }
            else if (numHealed > 0 && damageAllEnemiesMultiplier > 0f)
            {
                Enemy.OnAllEnemiesDamaged?.Invoke(numHealed * damageAllEnemiesMultiplier);
            }
        }

        StartCoroutine(WaitAndEndAnim());
    }

    private IEnumerator WaitAndEndAnim()
    {
        yield return new WaitForSeconds(1f);
        _attackManager.AttackAnimationEnded();
    }
}
