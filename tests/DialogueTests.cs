/*
 * Checks the dialogue database factory and the link helpers without booting the game. The
 * Conversation helper builds a database holding one conversation whose entry 0 links to one new
 * entry per given priority. The sorting tests then reorder those links and read back the
 * destination ids.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Does not derive from GameTest, so these tests need no game session or data folder.
    /// </summary>
    public class DialogueTests
    {
        [Fact]
        public void CreatesAnEmptyDatabaseOrOneWithTheDefaultAssets()
        {
            DialogueDatabase empty = DatabaseUtility.CreateDialogueDatabaseInstance();
            Assert.Empty(empty.actors);
            Assert.Empty(empty.variables);
            // Even the plain instance is expected to carry emphasis settings.
            Assert.NotEmpty(empty.emphasisSettings);

            DialogueDatabase withDefaults = DatabaseUtility.CreateDialogueDatabaseInstance(true);
            Actor player = Assert.Single(withDefaults.actors);
            Assert.Equal("Player", player.name);
            Assert.True(player.isPlayer);
            Assert.Equal("Alert", Assert.Single(withDefaults.variables).name);
        }

        /// <summary>
        /// Entry i+1 gets the i-th priority and entry 0 holds a link to each in argument order, so
        /// with (Low, High, Normal) the links start as 1, 2, 3.
        /// </summary>
        private static (DialogueDatabase, Conversation) Conversation(params ConditionPriority[] priorities)
        {
            DialogueDatabase db = DatabaseUtility.CreateDialogueDatabaseInstance();
            Conversation c = new Conversation { id = 1 };
            DialogueEntry start = new DialogueEntry { conversationID = 1, id = 0 };
            c.dialogueEntries.Add(start);
            for (int i = 0; i < priorities.Length; i++)
            {
                c.dialogueEntries.Add(new DialogueEntry { conversationID = 1, id = i + 1, conditionPriority = priorities[i] });
                start.outgoingLinks.Add(new Link { originConversationID = 1, destinationConversationID = 1, destinationDialogueID = i + 1 });
            }
            db.conversations.Add(c);
            return (db, c);
        }

        [Fact]
        public void SortsEachEntrysLinksFromHighToLowDestinationPriority()
        {
            (DialogueDatabase db, Conversation c) = Conversation(ConditionPriority.Low, ConditionPriority.High, ConditionPriority.Normal);
            LinkUtility.SortOutgoingLinks(db, c);
            List<int> order = c.dialogueEntries[0].outgoingLinks.Select(l => l.destinationDialogueID).ToList();
            // Entries 2 (High), 3 (Normal) and 1 (Low) in that order, highest first.
            Assert.Equal(new[] { 2, 3, 1 }, order);
        }

        [Fact]
        public void NullConversationIsIgnoredAndMissingDestinationsKeepTheirPriority()
        {
            (DialogueDatabase db, Conversation c) = Conversation(ConditionPriority.Low);
            // The null cast picks the conversation overload; the test only expects it not to
            // throw.
            LinkUtility.SortOutgoingLinks(db, (Conversation)null);
            DialogueEntry start = c.dialogueEntries[0];
            // Conversation 9 is not in the database, so the link keeps its AboveNormal priority
            // and, being above Low, stays ahead of entry 1.
            start.outgoingLinks.Insert(0, new Link { destinationConversationID = 9, destinationDialogueID = 9, priority = ConditionPriority.AboveNormal });
            LinkUtility.SortOutgoingLinks(db, start);
            Assert.Equal(new[] { 9, 1 }, start.outgoingLinks.Select(l => l.destinationDialogueID));
            Assert.Equal(ConditionPriority.AboveNormal, start.outgoingLinks[0].priority);
        }

        [Fact]
        public void PassthroughOnlyForThatExactAction()
        {
            Assert.True(LinkUtility.IsPassthroughOnFalse(new DialogueEntry { falseConditionAction = "Passthrough" }));
            Assert.False(LinkUtility.IsPassthroughOnFalse(new DialogueEntry { falseConditionAction = "Block" }));
            // A new entry with no false-condition action set is not passthrough.
            Assert.False(LinkUtility.IsPassthroughOnFalse(new DialogueEntry()));
        }
    }
}
