/*
 * When the object starts, sends its status effects to the player through the static
 * OnStatusEffectsAdded event; nothing is sent if that event has no handlers.
 */
using UnityEngine;

namespace Battle.Enemies.StatusEffects
{
    public class AddPlayerStatusOnEnemyStart : MonoBehaviour
    {
        public Battle.StatusEffects.StatusEffect[] statusEffectsToAdd;

        public void Start()
        {
            Battle.StatusEffects.PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(statusEffectsToAdd);
        }
    }
}
