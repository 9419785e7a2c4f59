// Stand-in for the dialogue library's ConditionPriority: link priorities, ordered from lowest to highest so they compare by value.
namespace PixelCrushers.DialogueSystem
{
    public enum ConditionPriority
    {
        Low,
        BelowNormal,
        Normal,
        AboveNormal,
        High
    }
}
