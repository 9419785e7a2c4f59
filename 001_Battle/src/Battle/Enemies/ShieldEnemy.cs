/*
 * A WalkEnemy that carries a serialized BarricadeEnemy shield, exposed read-only; initializing
 * this enemy runs its own base setup and then initializes the shield with the same status-effect
 * data, manager and relic manager.
 */
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Enemies
{
    public class ShieldEnemy : WalkEnemy
    {
        [Header("Shield")]
        [SerializeField] private BarricadeEnemy _shield;

        public BarricadeEnemy shield => _shield;

        public override void Initialize(StatusEffectData statusEffectData, EnemyManager enemyManager,
            Relics.RelicManager relicManager)
        {
            base.Initialize(statusEffectData, enemyManager, relicManager);
            _shield.Initialize(statusEffectData, enemyManager, relicManager);
        }
    }
}
