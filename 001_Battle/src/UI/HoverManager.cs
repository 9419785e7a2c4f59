/*
 * Enables or disables every ButtonHandleHover under this object at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HoverManager : MonoBehaviour
    {
        public void SetHover(bool status)
        {
            // Children on inactive GameObjects are not returned and keep their current state.
            ButtonHandleHover[] hovers = GetComponentsInChildren<ButtonHandleHover>();
            foreach (var hover in hovers)
            {
                hover.enabled = status;
            }
        }
    }
}
