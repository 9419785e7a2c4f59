// Stand-in for the dialogue library's Conversation: an ID and the dialogue entries it contains.
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{
    public class Conversation
    {
        public int id;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();
    }
}
