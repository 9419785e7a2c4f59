/*
 * Requires implementers to expose their LanguageSourceData through a read-write property.
 */
namespace I2.Loc
{
    public interface ILanguageSource
    {
        LanguageSourceData SourceData { get; set; }
    }
}
