// Stand-in for the dialogue library's Sequencer: passes messages such as "MenuClosed" to the sequence steps waiting for them.
using System;

namespace PixelCrushers.DialogueSystem
{
    public static class Sequencer
    {
        /// <summary>
        /// Raised by Message with the message text.
        /// </summary>
        public static event Action<string> MessageSent;

        public static void Message(string message)
        {
            MessageSent?.Invoke(message);
        }
    }
}
