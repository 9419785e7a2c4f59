// Stand-in for the dialogue library's Template: creates new database assets with their default values.
namespace PixelCrushers.DialogueSystem
{
    public class Template
    {
        public static Template FromDefault()
        {
            return new Template();
        }

        public Actor CreateActor(int id, string name, bool isPlayer)
        {
            return new Actor
            {
                id = id,
                name = name,
                isPlayer = isPlayer
            };
        }

        public Variable CreateVariable(int id, string name, string value)
        {
            return new Variable
            {
                id = id,
                name = name,
                value = value
            };
        }
    }
}
