using System;
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// This class adds several utility functions for managing links between entries.
    /// </summary>
    public static class LinkUtility
    {
        
        /// <summary>
        /// Given a conversation, sorts outgoing links in all entries by their Link Priority
        /// fields.
        /// </summary>
        public static void SortOutgoingLinks(DialogueDatabase database, Conversation conversation)
        {
            // A null conversation is ignored rather than treated as an error.
            if (conversation == null)
            {
                return;
            }
            foreach (var entry in conversation.dialogueEntries)
            {
                SortOutgoingLinks(database, entry);
            }
        }

        /// <summary>
        /// Given a dialogue entry, sorts its outgoing links by the destination entries'
        /// Link Priority fields.
        /// </summary>
        public static void SortOutgoingLinks(DialogueDatabase database, DialogueEntry dialogueEntry)
        {
            if ((database != null) && (dialogueEntry != null))
            {
                foreach (var outgoingLink in dialogueEntry.outgoingLinks)
                {
                    var destinationEntry = database.GetDialogueEntry(outgoingLink);
                    // Links whose destination cannot be found keep their existing priority and are
                    // still sorted.
                    if (destinationEntry != null)
                    {
                        outgoingLink.priority = destinationEntry.conditionPriority;
                    }
                }
                // Priorities are copied from each destination entry first because the sort reads
                // only the link's own priority field.
                dialogueEntry.outgoingLinks.Sort(new PrioritySorter());
            }
        }

        public static bool IsPassthroughOnFalse(DialogueEntry entry)
        {
            // The comparison is exact and case-sensitive, and a null action gives false; the entry
            // itself must not be null.
            return string.Equals(entry.falseConditionAction, "Passthrough");
        }

        /// <summary>
        /// Sorter to sort links by priority
        /// </summary>
        public class PrioritySorter : IComparer<Link>
        {
            public int Compare(Link link1, Link link2)
            {
                // A null link compares as equal to anything, so it does not move relative to its
                // neighbours.
                if ((link1 == null) || (link2 == null))
                {
                    return 0;
                }
                else
                {
                    // Intentionally reversed to sort from high to low:
                    return link2.priority.CompareTo(link1.priority);
                }
            }
        }


    }
}
