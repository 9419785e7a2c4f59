/*
 * Keeps the camera's starting position and restarts a damage-sized position shake for big hits,
 * overriding any shake already running; blocked turns it off and is also read by
 * PlayerHealthController.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle
{
    public class ScreenShaker : MonoBehaviour
    {
        [Header("ScreenShake")]
        public float screenShakeDurationMin = 0.7f;
        public float screenShakeDurationMax = 1.1f;
        public float screenShakeIntensityBase = 1.65f;
        public float screenShakeIntensityMax = 3.2f;
        public float screenShakeIntensityReference = 275.0f;

        public bool blocked = false;

        private Camera _camera;
        private Vector3 _initialCameraPos;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            _initialCameraPos = _camera.transform.position;
        }

        public void BulkDamageScreenShake(float damage)
        {
            if (!blocked)
            {
                //Always restart the screenshake for big damage.
                _camera.DOKill();
                // DOKill stops running tweens, and the reset clears any offset they left, so
                // shakes never drift from the start position; e.g. 275 damage at settings 1 gives
                // duration 1.1 s and strength min(1.65, 3.2) = 1.65.
                _camera.transform.position = _initialCameraPos;

                float menuIntensity = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1.0f;
                float normalizedIntensity = (damage / screenShakeIntensityReference) * menuIntensity;
                float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, normalizedIntensity);

                _camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * normalizedIntensity, screenShakeIntensityMax));
            }
        }
    }
}
