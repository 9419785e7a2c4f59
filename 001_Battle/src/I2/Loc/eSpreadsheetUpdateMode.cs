/*
 * Four spreadsheet update modes; None is zero and the default.
 */
namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms
    }
}
