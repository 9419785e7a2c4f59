/*
 * Base for enemy projectiles: it holds the damage, the status effects to apply and whether the
 * shot has landed. Subclasses override Fire to move the projectile.
 */
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class Projectile : MonoBehaviour
    {
        [Tooltip("Used for things like slime goop where it should match the slime.")]
        public bool applyEnemyColour;

        public Battle.StatusEffects.StatusEffect[] appliedStatusEffects;

        [HideInInspector] public float damage;
        /// <summary>
        /// Starts true, so an unfired projectile reads as landed; subclasses set it false in Fire
        /// and true on arrival.
        /// </summary>
        public bool HasHitDestination { get; protected set; } = true;

        public virtual void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            Debug.LogWarning("Projectile::Fire(): Instantiated base projectile class, only subclasses should be created");
        }
    }
}
