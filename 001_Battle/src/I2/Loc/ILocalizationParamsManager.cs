/*
 * Requires a lookup that returns a parameter's string value by its name.
 */
namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }
}
