using UnityEngine;
using Map.MinimapView;
using PeglinUI;

namespace UI
{
    /// <summary>
    /// From an outside perspective:
    /// - Idea: When the map is open, should we grey over or destroy the Deck and Relics in game under them?
    /// - Expectation: No.
    /// === OR ===
    /// - Idea: When the inventory is open, should we destroy Map while it's open?
    /// - Expectation: No.
    /// 
    /// The goal of this mono is to consolidate the logic based on which windows are open
    /// Add events & references as needed, and extend
    /// </summary>
    public class GameBlockingWindowHide : MonoBehaviour
    {
        public GameObject toControl;
        public MonoBehaviour altControl;

        private void OnEnable()
        {
            MapPreviewOpenClose.onMapPreviewToggled += ToggleActive;
            InventoryViewController.onInventoryViewToggled += ToggleActive;
        }

        private void OnDisable()
        {
            MapPreviewOpenClose.onMapPreviewToggled -= ToggleActive;
            InventoryViewController.onInventoryViewToggled -= ToggleActive;
        }

        /// <summary>
        /// The event argument is ignored; GameBlockingWindow.windowOpen decides, so any open
        /// blocking window hides the target.
        /// </summary>
        void ToggleActive(bool windowVisible)
        {
            // ?. on a Unity object skips the destroyed-object check that != null performs.
            toControl?.SetActive(!GameBlockingWindow.windowOpen);
            if (altControl != null)
            {
                altControl.enabled = !GameBlockingWindow.windowOpen;
            }
        }
    }
}
