/*
 * Six plural categories, numbered 0 for Zero through 5 for Plural.
 */
namespace I2.Loc
{
    public enum ePluralType
    {
        Zero,
        One,
        Two,
        Few,
        Many,
        Plural
    }
}
