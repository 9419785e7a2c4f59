// Stand-in for the dialogue library's Variable: a named variable with its initial value stored in a DialogueDatabase.
namespace PixelCrushers.DialogueSystem
{
    public class Variable
    {
        public int id;
        public string name;
        public string value;
    }
}
