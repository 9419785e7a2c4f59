/*
 * Only stores four inspector toggles for damage-modifier rules on a ball; this class reads none of
 * them.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class AttackDamageModifiableRules : MonoBehaviour
    {
        public bool baseDamageNonMod = false;
        public bool critDamageNonMod = false;
        public bool regularBoostAppliesToCrit = false;
        public bool critBoostAppliesToRegular = false;
    }
}
