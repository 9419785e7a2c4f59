// Stand-in for the dialogue library's DialogueLua: keeps the variables the game sets for conversations to read.
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        private static readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        /// <summary>
        /// Stores the value under the name, replacing any earlier value.
        /// </summary>
        public static void SetVariable(string variable, object value)
        {
            _variables[variable] = value;
        }
    }
}
