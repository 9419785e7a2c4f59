/// <summary>
/// Six scene kinds; NONE is zero and so the default.
/// </summary>
public enum SceneType
{
    NONE,
    BATTLE,
    TREASURE,
    STORE,
    SCENARIO,
    PEG_MINIGAME
}
