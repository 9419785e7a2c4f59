/*
 * When selected in controller mode, moves the parent ScrollRect's vertical scrollbar to a fixed
 * value.
 */
using PixelCrushers.DialogueSystem;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI
{
    public class ScrollOnSelect : MonoBehaviour, ISelectHandler
    {
        /// <summary>
        /// Scrollbar values run from 0 to 1, so as an int only 0 or 1 are useful here.
        /// </summary>
        public int ScrollValue;
        private Scrollbar _scrollbar;

        private void OnEnable()
        {
            // Looked up on each enable. Needs a ScrollRect above this object that has a vertical
            // scrollbar.
            _scrollbar = GetComponentInParent<ScrollRect>().verticalScrollbar;
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (ControllerInputManager.primaryInputType == InputType.Controller)
            {
                _scrollbar.value = ScrollValue;
            }
        }

    }
}
