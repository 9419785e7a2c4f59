/*
 * Models a thrown bomb. Shoot sets its volume, pushes the Rigidbody2D with one force and starts an
 * endless spin. The first collision freezes the bomb, turns off its collider and runs Explode.
 * Explode stops the spin and plays the explode animation, fires both events 0.3 s later, then
 * destroys the object after another 0.35 s. OnEnable must cache the components before Shoot runs.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Battle.Attacks
{
    public class BombLob : MonoBehaviour
    {
        private void OnEnable()
        {
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();
            _rb = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
        }

        public void Shoot(bool inBoss = false, int totalThrown = 1)
        {
            // Fewer bombs thrown means louder bombs: 1 thrown gives 1, clamped to 0.5; 4 gives
            // 0.25; 20 gives 0.05, raised to 0.1.
            _audioSource.volume = Mathf.Clamp(1f / totalThrown, detonateVolMinMax.x, detonateVolMinMax.y);

            // Each Range call in the boss branch has equal bounds, so the boss force is always
            // (100, 120).
            var force = inBoss
                ? new Vector2(Random.Range(100f, 100f), Random.Range(120f, 120f))
                : new Vector2(Random.Range(180f, 160f), Random.Range(220f, 180f));

            _rb.AddForce(force);

            Rotate();
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            _rb.velocity = Vector2.zero;
            _rb.angularVelocity = 0f;
            _rb.isKinematic = true;
            // Disabling the collider stops a second contact from starting another Explode.
            _collider.enabled = false;
            StartCoroutine(Explode());
        }

        private void Rotate()
        {
            _rotateTween = transform.DORotate(new Vector3(0f, 0f, -360f), Random.Range(0.5f, 0.75f), RotateMode.FastBeyond360)
                .SetRelative(true).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }

        private IEnumerator Explode()
        {
            _rotateTween?.Kill();

            _animator.SetTrigger("explode");
            yield return new WaitForSeconds(0.3f);
            OnBombExplosionPoint?.Invoke();
            OnBombTossComplete?.Invoke(this);
            yield return new WaitForSeconds(0.35f);
            Destroy(gameObject);
            yield break;
        }

        public Vector2 detonateVolMinMax = new(0.1f, 0.5f);

        public BombTossComplete OnBombTossComplete;

        /// <summary>
        /// This is static, so one subscriber list serves every bomb and each explosion invokes it.
        /// </summary>
        public static BombExplosionPoint OnBombExplosionPoint;

        public bool isRigged;

        protected Animator _animator;

        protected AudioSource _audioSource;

        protected Rigidbody2D _rb;

        protected Collider2D _collider;

        private Tween _rotateTween;

        public delegate void BombExplosionPoint();

        public delegate void BombTossComplete(BombLob bomb);
    }
}
