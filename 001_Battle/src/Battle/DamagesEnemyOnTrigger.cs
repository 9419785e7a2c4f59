using Battle.Enemies.Attacks;
using UnityEngine;

namespace Battle
{
    // Component that can be attached to any object with a trigger collider to damage any enemies they collide with.
    public class DamagesEnemyOnTrigger : MonoBehaviour
    {
        [Tooltip("If < 0, will check for damage from an attached projectile.")]
        [SerializeField]
        private float _damage = -1;
        [SerializeField]
        private float _damageMod = 2;

        /// <summary>
        /// A negative _damage takes the attached Projectile's damage, so that component must exist.
        /// Either value is scaled by _damageMod, e.g. 5 × 2 = 10.
        /// </summary>
        public float Damage
        {
            get
            {
                if (_damage < 0)
                {
                    return GetComponent<Projectile>().damage * _damageMod;
                }

                return _damage * _damageMod;
            }
        }
    }
}
