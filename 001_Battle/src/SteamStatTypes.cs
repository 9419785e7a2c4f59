/// <summary>
/// Three kinds of Steam stat value: integer, float and average rate.
/// </summary>
public enum SteamStatTypes
{
    INT,
    FLOAT,
    AVGRATE
}
