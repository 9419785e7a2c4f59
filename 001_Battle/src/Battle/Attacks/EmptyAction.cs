/*
 * An attack whose Fire only reports that the attack animation ended, through the stored
 * _attackManager rather than the argument.
 */
using Battle.Enemies;
using UnityEngine;

namespace Battle.Attacks
{
    public class EmptyAction : Attack
    {
        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgMultipliers, float dmgMult,
            int dmgBonus, int critCount = 0)
        {
            _attackManager.AttackAnimationEnded();
        }
    }
}
