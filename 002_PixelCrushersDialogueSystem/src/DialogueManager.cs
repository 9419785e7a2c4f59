// Stand-in for the dialogue library's DialogueManager: asks the shown response menu to re-check its responses after variables change.
using System;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        /// <summary>
        /// Raised by UpdateResponses; the response menu listens and re-evaluates its conditions.
        /// </summary>
        public static event Action UpdateResponsesRequested;

        public static void UpdateResponses()
        {
            UpdateResponsesRequested?.Invoke();
        }
    }
}
