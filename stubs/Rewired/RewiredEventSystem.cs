// Stand-in for Rewired's Unity UI integration: the event system the game finds on its input object.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    /// <summary>Selection is Unity's EventSystem behaviour; Rewired only swaps the input source.</summary>
    public class RewiredEventSystem : EventSystem
    {
    }
}

namespace Rewired.Utils
{
    // The game imports this namespace without using any of its helpers; this marker only makes it exist.
    internal static class UtilsNamespace
    {
    }
}
