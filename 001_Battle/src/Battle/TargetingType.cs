/*
 * Three targeting kinds; SINGLE is zero and so the default value.
 */
namespace Battle
{
    public enum TargetingType
    {
        SINGLE,
        AREA,
        SPELL
    }
}
