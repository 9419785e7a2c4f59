/*
 * Byte-sized enum with values 1 and 2; no member is zero.
 */
namespace I2.Loc
{
    public enum TranslationFlag : byte
    {
        Normal = 1,
        AutoTranslated = 2
    }
}
