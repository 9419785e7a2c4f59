// Stand-in for Rewired's Unity UI integration: the event system the game finds on its input object, with its input module's part.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    /// <summary>Selection is Unity's EventSystem behaviour; Rewired's input module feeds it from player 0's UI actions:
    /// a new press of UIHorizontal or UIVertical moves the selected object, UISubmit submits it.</summary>
    public class RewiredEventSystem : EventSystem
    {
        protected override void Update()
        {
            base.Update();
            GameObject selected = currentSelectedGameObject;
            // As UI events do, a move or submit reaches only an active selected object.
            if (current != this || selected == null || !selected.activeInHierarchy || !sendNavigationEvents) return;
            Player player = ReInput.players.GetPlayer(0);
            int x = NewPress(player, "UIHorizontal"), y = NewPress(player, "UIVertical");
            Selectable selectable = selected.GetComponent<Selectable>();
            if ((x != 0 || y != 0) && selectable != null) selectable.Move(x, y);
            if (player.GetButtonDown("UISubmit")) PointerInput.Submit(selected);
        }

        private static int NewPress(Player player, string axis)
        {
            float value = player.GetAxis(axis);
            return Mathf.Abs(player.GetAxisPrev(axis)) < 0.5f && Mathf.Abs(value) >= 0.5f ? (int)Mathf.Sign(value) : 0;
        }
    }
}

namespace Rewired.Utils
{
    // The game imports this namespace without using any of its helpers; this marker only makes it exist.
    internal static class UtilsNamespace
    {
    }
}
