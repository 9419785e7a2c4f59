/*
 * On start, gives the Enemy on the same object a Reflect status whose intensity is reflectPercent;
 * that Enemy component must be present.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class EnemyReflectProjectile : MonoBehaviour
    {
        public float flatDamage = 5f;
        public int reflectPercent = 10;
        public int reflectIncrease = 2;

        private Enemy _enemy;
        
        void Start()
        {
            _enemy = GetComponent<Enemy>();
            _enemy.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(Battle.StatusEffects.StatusEffectType.Reflect, reflectPercent));
        }
    }
}
