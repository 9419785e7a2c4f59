// Stand-in for the dialogue library's wrapper DialogueDatabase: the subclass RuntimeTypeUtility.GetWrapperType finds, so new databases are created as this type.
namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class DialogueDatabase : PixelCrushers.DialogueSystem.DialogueDatabase
    {
    }
}
