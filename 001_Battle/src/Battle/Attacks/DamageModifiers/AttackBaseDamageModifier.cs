/*
 * Base component for attack damage modifiers; unless a subclass overrides GetDamageMod, it adds
 * zero damage.
 */
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public abstract class AttackBaseDamageModifier : MonoBehaviour
    {
        public virtual float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            return 0f;
        }
    }
}
