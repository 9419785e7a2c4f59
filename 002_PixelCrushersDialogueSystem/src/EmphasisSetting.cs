// Stand-in for the dialogue library's EmphasisSetting: the colour and style of one emphasis tag in a DialogueDatabase.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class EmphasisSetting
    {
        public Color color;
        public bool bold;
        public bool italic;
        public bool underline;

        public EmphasisSetting(Color color, bool bold, bool italic, bool underline)
        {
            this.color = color;
            this.bold = bold;
            this.italic = italic;
            this.underline = underline;
        }
    }
}
