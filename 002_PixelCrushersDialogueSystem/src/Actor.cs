// Stand-in for the dialogue library's Actor: a participant in conversations stored in a DialogueDatabase.
namespace PixelCrushers.DialogueSystem
{
    public class Actor
    {
        public int id;
        public string name;
        public bool isPlayer;
    }
}
