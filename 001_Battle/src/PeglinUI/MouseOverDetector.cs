using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

namespace PeglinUI
{
    /// <summary>
    /// A GameObject that won't be drawn, but can recieve hover events from the mouse.
    /// Place this alongside a BoxCollider2D.
    /// </summary>
    public class MouseOverDetector : MonoBehaviour
    {
        public LayerMask UiLayerMask;
        public MouseEvent OnMouseEntered;
        public MouseEvent OnMouseExited;

        public delegate void MouseEvent(GameObject gameObject);

        /// <summary>
        /// OnMouseOver fires every frame over the collider. This flag limits OnMouseEntered to once
        /// per hover.
        /// </summary>
        bool mouseEnteredCalled;

        /// <summary>
        //Trigger the mouse entered event
        /// </summary>
        void OnMouseOver()
        {
            if (!mouseEnteredCalled)
            {
                OnMouseEntered?.Invoke(gameObject);
                mouseEnteredCalled = true;
            }
        }

        /// <summary>
        //Trigger the mouse exited event
        /// </summary>
        void OnMouseExit()
        {
            OnMouseExited?.Invoke(gameObject);
            // Resets the flag so the next hover fires OnMouseEntered again.
            mouseEnteredCalled = false;
        }
    }
}
