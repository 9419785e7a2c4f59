// Stand-in for the dialogue library's StandardUIResponseButton: marks a button as a dialogue response; the game only looks it up with GetComponent.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUIResponseButton : MonoBehaviour
    {
    }
}
