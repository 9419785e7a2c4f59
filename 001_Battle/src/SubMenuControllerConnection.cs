/*
 * Hands controller focus to a sub-menu while it is active and gives it back when the sub-menu
 * closes. On enable, it hides the previous menu or makes it non-interactable, then selects
 * firstActiveInMenu. On disable, it restores the previous menu, clears the selection and selects
 * setActiveOnReturn, which other code may set while the panel is open.
 */
using UnityEngine;
using Rewired.Integration.UnityUI;
using UI;
using UI.ControllerSupport;


public class SubMenuControllerConnection : MonoBehaviour
{
    [Tooltip("GameObject that we want to completely disable while this menu is active")]
    public GameObject prevMenuToHide;
    [Tooltip("CanvasGroup - Alternative if the prev menu is still visible and we just don't want it interactable")]
    public CanvasGroup prevMenuCanvasGroup;
    public GameObject firstActiveInMenu;
    public GameObject setActiveOnReturn;
    
    private ControllerMenuHookup _controllerMenuHookup;
    private RewiredEventSystem _rewiredEventSystem;

    void OnEnable()
    {
        if (prevMenuToHide != null)
        {
            prevMenuToHide.SetActive(false);
        }

        if (prevMenuCanvasGroup != null)
        {
            prevMenuCanvasGroup.interactable = false;
        }
        // The event system and hookup are looked up on each enable. OnDisable uses them, so it
        // depends on an earlier OnEnable.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        _controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
        
        AssignActive(firstActiveInMenu);
    }

    void OnDisable()
    {
        if (prevMenuToHide != null)
        {
            prevMenuToHide.SetActive(true);
        }
        if (prevMenuCanvasGroup != null)
        {
            prevMenuCanvasGroup.interactable = true;
        }
        // The selection is cleared even when setActiveOnReturn is null, which then leaves nothing
        // selected.
        _rewiredEventSystem.SetSelectedGameObject(null);
        AssignActive(setActiveOnReturn);
    }

    /// <summary>
    /// A null target does nothing. LastSelected is recorded in every input mode, but the
    /// event-system selection and the hover highlight are applied only when input is not
    /// pointer-based.
    /// </summary>
    private void AssignActive(GameObject toAssign)
    {
        if (toAssign == null)
        {
            return;
        }

        _controllerMenuHookup.LastSelected = toAssign;
        
        if (!ControllerInputManager.IsPointerBased)
        {
            _rewiredEventSystem.SetSelectedGameObject(toAssign);

            ButtonHandleHover buttonHandler = toAssign.GetComponent<ButtonHandleHover>();
            if (buttonHandler != null)
            {
                buttonHandler.Highlight();
            }
        }
    }
}
