/*
 * Mirrors the map preview's open state into the MapOpen bool of a child Animator. It listens to
 * MapPreviewOpenClose.onMapPreviewToggled only while enabled.
 */
using Map.MinimapView;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MapButton : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so SetBool does not look up the parameter name on each toggle.
        /// </summary>
        private static readonly int MapOpen = Animator.StringToHash("MapOpen");

        private Animator _anim;

        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
        }

        private void OnEnable()
        {
            MapPreviewOpenClose.onMapPreviewToggled += MapPreviewToggled;
        }

        private void OnDisable()
        {
            MapPreviewOpenClose.onMapPreviewToggled -= MapPreviewToggled;
        }

        void MapPreviewToggled(bool open)
        {
            _anim.SetBool(MapOpen, open);
        }
    }
}
