// Host hooks standing in for Unity's pointer input module: the host names the object under the mouse, no raycasting.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    internal static class PointerInput
    {
        // The object the pointer is over (entered and not yet exited).
        private static GameObject _hovered;

        /// <summary>A left mouse click on target: enter, down (a Selectable takes the selection), up, click; true if a down or click handler (or OnMouseDown/OnMouseUpAsButton) received it.</summary>
        internal static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !RaycastReaches(target)) return false;
            Hover(target);
            EventSystem es = EventSystem.current;
            PointerEventData data = NewPointerData(es);
            data.pointerEnter = target;
            data.clickCount = 1;

            // Clicking elsewhere than the selection drops it (the pressed Selectable then selects itself on pointer down).
            if (es != null && SelectionOwner(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed != null ? pressed : clickHandler;
            bool mouse = SendMouse(target, "OnMouseDown");

            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            SendMouse(target, "OnMouseUp");
            bool clicked = clickHandler != null && clickHandler == data.pointerPress
                && ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            mouse |= SendMouse(target, "OnMouseUpAsButton");
            data.pointerPress = null;
            return pressed != null || clicked || mouse;
        }

        /// <summary>Moves the pointer onto target: exit for what it leaves, enter for every object from target up to the common parent.</summary>
        internal static void Hover(GameObject target)
        {
            if (target == null || target == _hovered) return;
            GameObject old = _hovered;
            HashSet<Transform> oldChain = old != null ? new HashSet<Transform>(Chain(old)) : new HashSet<Transform>();
            Transform common = Chain(target).FirstOrDefault(oldChain.Contains);
            Leave(common);
            _hovered = target;
            PointerEventData data = NewPointerData(EventSystem.current);
            data.pointerEnter = target;
            foreach (Transform t in Chain(target).TakeWhile(t => t != common).ToArray()) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            SendMouse(target, "OnMouseEnter");
            SendMouse(target, "OnMouseOver");
        }

        /// <summary>Moves the pointer off target (if it is the hovered object).</summary>
        internal static void Unhover(GameObject target)
        {
            if (target == null || target != _hovered) return;
            Leave(null);
        }

        /// <summary>A controller's confirm on target (the selected object): ISubmitHandler on the object itself.</summary>
        internal static bool Submit(GameObject target)
        {
            EventSystem es = EventSystem.current;
            if (target == null || (es != null && !es.sendNavigationEvents)) return false;
            return ExecuteEvents.Execute(target, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        /// <summary>Sends exit to the hovered object and its parents below common.</summary>
        private static void Leave(Transform common)
        {
            GameObject old = _hovered;
            _hovered = null;
            if (old == null) return;
            PointerEventData data = NewPointerData(EventSystem.current);
            foreach (Transform t in Chain(old).TakeWhile(t => t != common).ToArray()) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            SendMouse(old, "OnMouseExit");
        }

        private static PointerEventData NewPointerData(EventSystem es) => new PointerEventData(es)
        {
            button = PointerEventData.InputButton.Left,
            position = Input.mousePosition
        };

        private static IEnumerable<Transform> Chain(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent) yield return t;
        }

        /// <summary>The object a click would leave selected: the first parent that is a Selectable or handles selection.</summary>
        private static GameObject SelectionOwner(GameObject target) => ExecuteEvents.GetEventHandler<ISelectHandler>(target);

        /// <summary>UI graphics are not hit through a disabled GraphicRaycaster on their canvas or a CanvasGroup that does not block raycasts.</summary>
        private static bool RaycastReaches(GameObject target)
        {
            Canvas canvas = target.GetComponentInParent<Canvas>();
            GraphicRaycaster raycaster = canvas != null ? canvas.GetComponent<GraphicRaycaster>() : null;
            if (raycaster != null && !raycaster.enabled) return false;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        /// <summary>Unity's OnMouse* messages go to objects with an enabled 2D collider; true if a script has the method.</summary>
        private static bool SendMouse(GameObject target, string message)
        {
            if (target == null || !target.GetComponents<Collider2D>().Any(c => c.enabled)) return false;
            bool received = target.GetComponents<MonoBehaviour>().Any(mb => Runtime.HasMessage(mb, message));
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            return received;
        }
    }
}
