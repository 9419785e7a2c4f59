/*
 * Keeps the selected item of a scrolling grid in view for non-pointer input by tweening the parent
 * ScrollRect vertically. Enabling resets the scroll to the top. Each time the selection moves to a
 * descendant of this object, a new tween starts toward a position based on the item's depth.
 */
using PeglinUtils;
using DG.Tweening;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.ControllerSupport
{
    public class EnsureGridItemIsVisible : MonoBehaviour
    {

        private ScrollRect _scrollRect;

        private RewiredEventSystem _eventSystem;

        private GameObject prevSelected;

        private void Awake()
        {
            _scrollRect = GetComponentInParent<ScrollRect>();
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        }

        private void OnEnable()
        {
            if (_scrollRect != null)
            {
                Vector2 normalizedPosition = _scrollRect.normalizedPosition;
                // A vertical normalized position of 1 is the top of a ScrollRect.
                normalizedPosition.y = 1f;
                _scrollRect.normalizedPosition = normalizedPosition;
            }
        }

        private void Update()
        {
            GameObject currentSelectedGameObject = _eventSystem.currentSelectedGameObject;
            if (currentSelectedGameObject != null && currentSelectedGameObject != prevSelected && !ControllerInputManager.IsPointerBased && ObjectUtils.IsTransformAChildOfTransformRecursive(currentSelectedGameObject.transform, transform))
            {
                // Stops any running tween where it is, without jumping to its end, so the new
                // tween starts from the current position.
                _scrollRect.DOKill(complete: false);
                RectTransform selectedRect = currentSelectedGameObject.GetComponent<RectTransform>();
                float height = GetComponent<RectTransform>().rect.height;
                float itemDepth = Mathf.Abs(selectedRect.anchoredPosition.y);
                float itemHeight = selectedRect.rect.height;
                // Height 1000 with the item at y -400 gives 1 - 400/1000 = 0.6. Items within one
                // item height of the top snap to 1, and items within one item height of the bottom
                // snap to 0.
                float scrollPosition = 1f - itemDepth / height;
                if (itemDepth <= itemHeight)
                {
                    scrollPosition = 1f;
                }
                else if (itemDepth >= height - itemHeight)
                {
                    scrollPosition = 0f;
                }
                _scrollRect.DOVerticalNormalizedPos(scrollPosition, 0.35f);
            }
            // This is updated every frame, so a tween starts only on the frame the selection
            // changes.
            prevSelected = currentSelectedGameObject;
        }
    }
}
