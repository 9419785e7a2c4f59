/*
 * Forwards a button press to the MapPreviewCameraMovement on the main camera. If that camera lacks
 * the component, nothing happens.
 */
using Map.MinimapView;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MapButtonCloseAction : MonoBehaviour
    {
        public void MapButtonPressed()
        {
            MapPreviewCameraMovement cam = Camera.main.GetComponent<MapPreviewCameraMovement>();

            if (cam != null)
            {
                cam.MapButtonPressed();
            }
        }
    }
}
