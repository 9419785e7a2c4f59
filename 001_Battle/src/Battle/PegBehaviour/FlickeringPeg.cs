using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Battle.PegBehaviour
{
    public class FlickeringPeg : MonoBehaviour, IDummiableLayerChanger
    {
        #region Fields

        //We do this bc there is a bug with sprite mask and switching the sorting layer and order
        public int pegNoCollisionLayer = 17;
        public int pegCollisionLayer = 15;

        private Collider2D _collider;
        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Below this alpha the peg moves to the no-collision layer, so a ball passes through
        /// mostly faded pegs.
        /// </summary>
        private float _alphaCollisionThreshold = 0.2f;
        public float minDelay = 0.4f;
        public float maxDelay = 1.2f;
        public float fadeTime = 0.8f;
        public float initialDelay = 0f;

        [Tooltip("Are we starting from an alpha of 1 or 0?")]
        public bool fromInvis = false;
        /// <summary>
        /// Dummy pegs never start a flicker and skip the layer switching in Update.
        /// </summary>
        private bool _isDummy = false;
        private DG.Tweening.Sequence _fadeSeq;

        [HideInInspector]
        public string id = "";
        #endregion
        #region MonoBehaviour Methods
        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
        private void OnDisable()
        {
            StopFlicker();
        }
        private void Start()
        {
            if (_isDummy)
            {
                return;
            }
            // The id is only assigned for non-dummy pegs, so dummies keep the empty id.
            id = System.Guid.NewGuid().ToString();
            StartCoroutine(DelayStartSeq());
            
        }

        private IEnumerator DelayStartSeq()
        {
            yield return new WaitForSeconds(initialDelay);

            if (!_isDummy && _spriteRenderer != null)
            {
                Peg peg = this.GetComponent<Peg>();
                if (peg != null)
                {
                    // Slimed pegs never start flickering, so they keep their alpha and collision
                    // layer.
                    if (peg.slimeType == Peg.SlimeType.None)
                    {
                        StartFlickerSequence();
                    }
                }
            }
        }

        public void StartFlickerSequence()
        {
            // fromInvis fades toward 1 and otherwise toward 0, so the first fade moves away from
            // the starting alpha.
            float targetAlpha = fromInvis ? 1f : 0f;
            

            _fadeSeq = DOTween.Sequence();
            _fadeSeq.AppendInterval(Random.Range(minDelay, maxDelay));
            _fadeSeq
                .Append(_spriteRenderer.DOFade(targetAlpha, fadeTime)
                    .SetEase(Ease.InOutSine));
            _fadeSeq.AppendInterval((Random.Range(minDelay, maxDelay)));
            // With Yoyo, the whole sequence plays backwards on alternate loops, so the peg fades
            // back and the delays are mirrored.
            _fadeSeq.SetLoops(-1, LoopType.Yoyo);
            _fadeSeq.Play();
        }

        public void StopFlicker()
        {
            _fadeSeq?.Kill();
        }

        
        private void Update()
        {
            if(_isDummy || _collider == null)
                return;

            // The layer changes each frame from the current alpha. The layer is used here instead
            // of the sorting layer and order because of the sprite-mask issue noted at the field
            // declarations.
            gameObject.layer = _spriteRenderer.color.a < _alphaCollisionThreshold ? pegNoCollisionLayer : pegCollisionLayer;
        }
        #endregion

        public string GetId()
        {
            return id;
        }

        /// <summary>
        /// Marks the object as a dummy and stops its flicker. This will also disable checks
        /// and updates in its Update method.
        ///
        /// This is used for visually displaying the peg board along with its components without interaction with it (like
        /// on the world map), as well as for pegboard stats
        /// </summary>
        /// <param name="status">The status to set the dummy object</param>
        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
            if (_fadeSeq != null && _isDummy)
            {
                _fadeSeq.Kill();
            }
        }

        public int GetLayer()
        {
            return gameObject.layer;
        }
        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }
    }
}
