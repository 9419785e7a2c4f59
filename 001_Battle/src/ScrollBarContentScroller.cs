/*
 * Keeps the controller-selected item inside a scroll view by moving ContentPanel when the
 * selection changes to a descendant of this object. OnEnable caches the scrollbar and the Rewired
 * event system found by the "InputSystem" tag, then sets the scrollbar value to 1. Update does
 * nothing while input is pointer-based. Otherwise it compares the newly selected item's vertical
 * extent with the visible window.
 */
using PeglinUtils;
using Rewired.Integration.UnityUI;
using UI;
using UI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarContentScroller : MonoBehaviour
{
        
    public RectTransform Viewport;
    public RectTransform ContentPanel;
    public RectTransform ScrollRectTransform;

    private Scrollbar _scrollbar;
    private RewiredEventSystem _eventSystem;
    GameObject prevSelected;

    void OnEnable()
    {
        if (_scrollbar == null)
        {
            _scrollbar = GetComponentInChildren<Scrollbar>();
        }
        if (_eventSystem == null)
        {
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        }

        // Reset slider position
        if (_scrollbar != null)
        {
            _scrollbar.value = 1;
        }
    }

    void Update()
    {
        if (ControllerInputManager.IsPointerBased)
        {
            return;
        }
        GameObject selected = _eventSystem.currentSelectedGameObject;
        
        // the selected object is a child of this game object
        if (selected != null
            && selected != prevSelected
            && ObjectUtils.IsTransformAChildOfTransformRecursive(selected.transform, transform))
        {
            RectTransform rectTransform = selected.GetComponent<RectTransform>();
            // Item depth is the absolute anchored y, so items are measured downward from the
            // content top. Example: an item at y -300 with height 50 ends at 350. With the content
            // at 100 and a 200-high view, the visible range is 100 to 300, so the content moves to
            // 350-200=150.
            float objectBottom = Mathf.Abs(rectTransform.anchoredPosition.y) + rectTransform.rect.height;
            float top = ContentPanel.anchoredPosition.y;
            float bottom = ContentPanel.anchoredPosition.y + ScrollRectTransform.rect.height;
            if (objectBottom > bottom)
            {
                float diff = objectBottom - ScrollRectTransform.rect.height;
                ContentPanel.anchoredPosition = new Vector2(ContentPanel.anchoredPosition.x, diff);
            }
            else if (Mathf.Abs(rectTransform.anchoredPosition.y) < top)
            {
                // The item sits above the visible top, so the content offset becomes the item's
                // depth, which puts it at the top edge.
                ContentPanel.anchoredPosition = new Vector2(ContentPanel.anchoredPosition.x, Mathf.Abs(rectTransform.anchoredPosition.y));
            }

        }
        // Updated on every non-pointer frame, even when the selection lies outside this view.
        prevSelected = selected;
    }
    
}
