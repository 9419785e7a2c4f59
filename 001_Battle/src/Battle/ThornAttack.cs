/*
 * A fireball attack that also adds a Thorned status and sets thorn damage on each enemy it hits.
 * Both values are public fields that can be set per instance.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle
{
    // Variant of the fireball attack which applies the relevant status effects.
    public class ThornAttack : FireballAttack
    {
        public int ThornIntensity = 1;
        public int ThornDamage = 10;
        
        protected override void OnEnemyHit(Enemy enemy, ShotBehavior shot, bool attackFinished)
        {
            base.OnEnemyHit(enemy, shot, attackFinished);
            
            if (enemy != null)
            {
                // Assigned after the base hit handling, and only when an enemy was actually hit. A
                // null enemy gets no thorn damage.
                enemy.brambleDamage = ThornDamage;
            }
        }

        public override List<StatusEffect> GetStatusEffects()
        {
            List<StatusEffect> statuses = base.GetStatusEffects();
            // The base list is extended rather than replaced, so Thorned is added on top of the
            // fireball's own statuses.
            statuses.Add(new StatusEffect(StatusEffectType.Thorned, ThornIntensity));
            return statuses;
        }
    }
}
