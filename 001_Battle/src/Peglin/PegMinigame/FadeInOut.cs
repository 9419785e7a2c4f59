// Fades a board piece's sprites in when it appears and out when it is removed, then destroys or hides it.
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class FadeInOut : MonoBehaviour
    {
        [SerializeField] private float _fadeDuration = 0.5f;
        [SerializeField] private bool _fadeInOnEnable = true;

        private SpriteRenderer[] _renderers;
        /// <summary>
        /// Each renderer's alpha at Awake, stored by index, is the level FadeIn returns it to. A
        /// sprite at 0.6 fades from 0 back up to 0.6.
        /// </summary>
        private float[] _alphas;
        /// <summary>
        /// Holds only the colliders FadeOut turned off, so FadeIn re-enables those and leaves
        /// colliders that were already off alone.
        /// </summary>
        private Collider2D[] _disabledColliders = new Collider2D[0];

        private void Awake()
        {
            // Includes inactive children, so parts switched on later still fade.
            _renderers = GetComponentsInChildren<SpriteRenderer>(true);
            _alphas = _renderers.Select(r => r.color.a).ToArray();
        }

        private void OnEnable()
        {
            if (_fadeInOnEnable)
            {
                FadeIn();
            }
        }

        public void FadeIn()
        {
            foreach (Collider2D c in _disabledColliders.Where(c => c != null))
            {
                c.enabled = true;
            }
            // Cleared so that a later FadeIn does not re-enable the same colliders again.
            _disabledColliders = new Collider2D[0];
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] == null)
                {
                    continue;
                }
                // Killing any running tween keeps a fade-in from fighting an unfinished fade-out.
                _renderers[i].DOKill();
                _renderers[i].DOFade(_alphas[i], _fadeDuration).From(0f);
            }
        }

        /// <summary>
        /// Colliders go off at once so the piece no longer plays; once faded it is destroyed, or
        /// only deactivated when destroyOnComplete is false.
        /// </summary>
        public void FadeOut(bool destroyOnComplete)
        {
            // Only enabled colliders on active children are collected, since
            // GetComponentsInChildren skips inactive children here.
            _disabledColliders = GetComponentsInChildren<Collider2D>().Where(c => c.enabled).ToArray();
            foreach (Collider2D c in _disabledColliders)
            {
                c.enabled = false;
            }
            foreach (SpriteRenderer r in _renderers.Where(r => r != null))
            {
                r.DOKill();
                r.DOFade(0f, _fadeDuration);
            }

            // A coroutine cannot start on an inactive object, so an inactive piece is finished at
            // once without waiting.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FinishFadeOut(destroyOnComplete));
            }
            else
            {
                Finish(destroyOnComplete);
            }
        }

        private IEnumerator FinishFadeOut(bool destroyOnComplete)
        {
            yield return new WaitForSeconds(_fadeDuration);
            Finish(destroyOnComplete);
        }

        private void Finish(bool destroyOnComplete)
        {
            if (destroyOnComplete)
            {
                Destroy(gameObject);
            }
            else
            {
                // A deactivated piece fades in again when it is re-enabled, if _fadeInOnEnable is
                // set.
                gameObject.SetActive(false);
            }
        }
    }
}
