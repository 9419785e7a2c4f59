/*
 * Turns left-button pointer presses, drags and releases on the playfield into static events, and
 * keeps a static IsMouseDown flag. The events fire only while the application has focus, and the
 * object deactivates itself once the player's health is depleted.
 */
using Battle;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayfieldMouseDetector : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public delegate void MouseClicked();
    public delegate void MouseDragged();
    public delegate void MouseUp();
    public static MouseClicked OnMouseClicked = delegate { };
    public static MouseDragged OnMouseDragged = delegate { };
    public static MouseUp OnMouseUp = delegate { };
    /// <summary>
    /// Set and cleared on every left-button press and release, even when the events are suppressed
    /// because the window lacks focus.
    /// </summary>
    public static bool IsMouseDown = false;

    private bool _isInFocus = true;

    private void OnEnable()
    {
        _isInFocus = Application.isFocused;
        PlayerHealthController.OnHealthDepleted += DisableSelf;
    }

    private void OnDisable()
    {
        PlayerHealthController.OnHealthDepleted -= DisableSelf;
    }

    /// <summary>
    /// Deactivating the object also runs OnDisable, which removes this handler.
    /// </summary>
    private void DisableSelf()
    {
        gameObject.SetActive(false);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsMouseDown = true;
            if (_isInFocus)
            {
                OnMouseClicked();
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {        
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (_isInFocus)
            {
                OnMouseDragged();
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsMouseDown = false;
            if (_isInFocus)
            {
                OnMouseUp();
            }
        }
    }

    /// <summary>
    /// Unity runs this focus message as a coroutine. The flag changes only at the end of the frame,
    /// so pointer events handled earlier in that frame still see the previous value.
    /// </summary>
    private IEnumerator OnApplicationFocus(bool focus)
    {
        yield return new WaitForEndOfFrame();
        _isInFocus = focus;
    }
}
