/*
 * Four rarity levels; NONE is zero and so the default.
 */
namespace Relics
{
    public enum RelicRarity
    {
        NONE,
        COMMON,
        RARE,
        BOSS
    }
}
