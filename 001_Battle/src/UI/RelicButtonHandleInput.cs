/*
 * On hover or selection, shows the tooltip for the relic in the child RelicIcon and slides a
 * selection arrow across to this button. Exit or deselection hides both. Start waits until the end
 * of the first frame before highlighting a button that begins selected. Pointer hover also makes
 * this button the selected object when something else is selected.
 */
using System.Collections;
using Relics;
using Rewired.Integration.UnityUI;
using UI.UIUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class RelicButtonHandleInput : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        public Image selectionArrow;

        private RewiredEventSystem _rewiredEventSystem;

        /// <summary>
        /// True between pointer enter and exit. OnSelect does not highlight while it is set.
        /// </summary>
        private bool _hovering;
        private Relic _relic;

        public void Start()
        {
            _rewiredEventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            StartCoroutine(FixAlignment());
        }

        IEnumerator FixAlignment()
        {
            // If we do it immediately, it messes up the VerticalLayoutGroup alignment
            yield return new WaitForEndOfFrame();

            // Only the button that is still selected when the frame ends gets highlighted.
            if (_rewiredEventSystem.currentSelectedGameObject == gameObject)
            {
                Highlight();
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!_hovering)
            {
                Highlight();
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            UnHighlight();
        }

        public void OnPointerEnter(PointerEventData ped)
        {
            Highlight();
            _hovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UnHighlight();
            _hovering = false;
        }

        void Highlight()
        {
            // Needs a RelicIcon in the children, because its relic is read straight away.
            RelicIcon icon = GetComponentInChildren<RelicIcon>();
            _relic = icon.relic;

            if (selectionArrow != null)
            {
                // Keeps the arrow's y and z and copies only this button's x, so the arrow moves
                // along its row.
                var tempPos = selectionArrow.rectTransform.position;
                tempPos.x = transform.position.x;
                selectionArrow.transform.position = tempPos;
                selectionArrow.enabled = true;
            }

            if (_relic != null)
            {
                RelicIcon.ShowTooltip(_relic, icon.GetComponent<RectTransform>(), icon.tooltipAnchor);
            }

            // Takes the selection only when another object already holds it. With nothing
            // selected, pointer hover leaves the selection empty.
            if (_rewiredEventSystem.currentSelectedGameObject != null &&
                _rewiredEventSystem.currentSelectedGameObject != gameObject)
            {
                _rewiredEventSystem.SetSelectedGameObject(this.gameObject);
            }
        }

        void UnHighlight()
        {
            RelicIcon.HideTooltip(false);

            if (selectionArrow != null)
            {
                selectionArrow.enabled = false;
            }
        }
    }
}
