using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// A scriptable object that holds data pertaining to status effects in the game. This can be referenced by
    /// prefabs that would need to get access to its data at runtime buuuuuuut thats kind of hacky. Lol whatever.
    /// </summary>
    [CreateAssetMenu(menuName = "Battle/Status Effect Data")]
    public class StatusEffectData : ScriptableObject
    {
        public Sprite ThornedStatusIcon;
        public Sprite StunnedStatusIcon;
        public Sprite BlindStatusIcon;
        public Sprite ReflectStatusIcon;
        public Sprite ConfusionStatusIcon;
        public Sprite BalanceIcon;
        public Sprite DmgBuffIcon;
        
        /// <summary>
        /// Both values are static, so they apply to every asset, not to each instance.
        /// </summary>
        public static float BLIND_BASE_MISS_CHANCE = 0.10f;
        public static float BLIND_ADDITIONAL_PER_STAT = 0.01f;

        public Sprite GetStatusEffectIcon(StatusEffectType type)
        {
            // Types with no icon, including Slimed and Webbed, return null.
            return type switch
            {
                StatusEffectType.Thorned => ThornedStatusIcon,
                StatusEffectType.Stunned => StunnedStatusIcon,
                StatusEffectType.Blind => BlindStatusIcon,
                StatusEffectType.Reflect => ReflectStatusIcon,
                StatusEffectType.Confusion => ConfusionStatusIcon,
                StatusEffectType.Strength => DmgBuffIcon,
                StatusEffectType.Balance => BalanceIcon,
                _ => null
            };
        }
    }
}
