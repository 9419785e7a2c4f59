// The icons of one input button (confirm, back, ...) for each input kind, normal and pressed.
using UnityEngine;

namespace UI
{
    [CreateAssetMenu(fileName = "ControllerIconMapping", menuName = "UI/Controller Icon Mapping")]
    public class ControllerIconMapping : ScriptableObject
    {
        public Sprite keyboardIcon;
        public Sprite keyboardIconPressed;
        public Sprite psIcon;
        public Sprite psIconPressed;
        public Sprite xboxIcon;
        public Sprite xboxIconPressed;
        public Sprite switchIcon;
        public Sprite switchIconPressed;
    }
}
