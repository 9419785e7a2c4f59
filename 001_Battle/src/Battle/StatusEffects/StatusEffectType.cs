/*
 * Names twelve kinds of status effect; None is zero, so it is the default for unset fields.
 */
namespace Battle.StatusEffects
{
    public enum StatusEffectType
    {
        None,
        Thorned,
        Stunned,
        Blind,
        Confusion,
        Slimed,
        Webbed,
        Reflect,
        Strength,
        Finesse,
        Balance,
        Dexterity
    }
}
