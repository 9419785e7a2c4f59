// Stand-in for the dialogue library's DialogueEntry: one node of a conversation with its outgoing links.
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueEntry
    {
        public int conversationID;
        public int id;
        public List<Link> outgoingLinks = new List<Link>();
        public ConditionPriority conditionPriority = ConditionPriority.Normal;
        /// <summary>
        /// What to do when the entry's condition is false; "Passthrough" skips to its children.
        /// </summary>
        public string falseConditionAction;
    }
}
