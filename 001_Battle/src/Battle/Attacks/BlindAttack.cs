/*
 * Behaves like the fireball attack but adds a Blind effect of BlindIntensity to the list the base
 * attack returns, so both sets of effects apply.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks
{
    public class BlindAttack : FireballAttack
    {
        public int BlindIntensity = 1;

        public override List<StatusEffect> GetStatusEffects()
        {
            var effects = base.GetStatusEffects();
            effects.Add(new StatusEffect(StatusEffectType.Blind, BlindIntensity));
            return effects;
        }
    }
}
