// Stand-in for the dialogue library's Link: a connection from one dialogue entry to another, possibly across conversations.
namespace PixelCrushers.DialogueSystem
{
    public class Link
    {
        public int originConversationID;
        public int originDialogueID;
        public int destinationConversationID;
        public int destinationDialogueID;
        public ConditionPriority priority = ConditionPriority.Normal;
    }
}
