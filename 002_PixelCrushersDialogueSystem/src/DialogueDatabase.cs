// Stand-in for the dialogue library's DialogueDatabase: the asset holding actors, variables, conversations and emphasis settings.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();
        public EmphasisSetting[] emphasisSettings = new EmphasisSetting[0];

        /// <summary>
        /// Returns the entry a link points to, or null if the link is null or its destination
        /// conversation or entry is not in this database.
        /// </summary>
        public DialogueEntry GetDialogueEntry(Link link)
        {
            if (link == null)
            {
                return null;
            }
            foreach (var conversation in conversations)
            {
                if (conversation == null || conversation.id != link.destinationConversationID)
                {
                    continue;
                }
                foreach (var entry in conversation.dialogueEntries)
                {
                    if (entry != null && entry.id == link.destinationDialogueID)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the emphasis settings with the four defaults: white, red, green and blue,
        /// all without bold, italic or underline.
        /// </summary>
        public void ResetEmphasisSettings()
        {
            emphasisSettings = new EmphasisSetting[]
            {
                new EmphasisSetting(Color.white, false, false, false),
                new EmphasisSetting(Color.red, false, false, false),
                new EmphasisSetting(Color.green, false, false, false),
                new EmphasisSetting(Color.blue, false, false, false)
            };
        }
    }
}
