/*
 * Keeps controller navigation from losing focus: on every frame where nothing is selected and the
 * CanvasGroup accepts input, FocusObject becomes the selection again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ControllerFocusSaver : MonoBehaviour
    {
        public GameObject FocusObject;
        private CanvasGroup canvasGroup;

        void Start()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        void Update()
        {
            if (EventSystem.current.currentSelectedGameObject == null && canvasGroup.interactable)
            {
                EventSystem.current.SetSelectedGameObject(FocusObject);
            }
        }
    }
}
