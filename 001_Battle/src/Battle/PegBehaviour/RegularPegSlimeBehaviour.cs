/*
 * Shows and removes a slime coating on a regular peg. ApplySlime tints the sprite for the slime
 * type and triggers SlimeOn on two animators. StartSlimeDestruction triggers SlimeOff and marks
 * the slime as disappearing, and SlimeOffFinished clears that mark and deactivates the object.
 * GetMaterialForSlimeType returns the physics material for a type; the heal type falls back to the
 * collider material captured in Awake.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RegularPegSlimeBehaviour : MonoBehaviour
    {
        public Color enemyColor = Color.red;
        public Color webColor = Color.white;
        public Color yolkColor = Color.yellow;
        public Color bounceColor = Color.magenta;
        public Color healColor = Color.green;

        public PhysicsMaterial2D slowMaterial;
        public PhysicsMaterial2D noBounceMaterial;
        public PhysicsMaterial2D yolkMaterial;
        public PhysicsMaterial2D bouncyMaterial;

        private PhysicsMaterial2D _defaultMaterial;

        SpriteRenderer _spriteRenderer;
        Animator _animator;
        Animator _shineAnimator;

        /// <summary>
        /// Hashed once, so each trigger call skips the string lookup.
        /// </summary>
        static readonly int SlimeOnAnimHash = Animator.StringToHash("SlimeOn");
        static readonly int SlimeOffAnimHash = Animator.StringToHash("SlimeOff");

        bool _isDisappearing;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            var animators = GetComponentsInChildren<Animator>();
            // Needs at least two Animators on this object or its children, taken in
            // GetComponentsInChildren order: the first for the slime, the second for the shine;
            // with fewer, the indexing throws.
            _animator = animators[0];
            _shineAnimator = animators[1];
            // Read before any slime material is applied, so it holds the collider's own material;
            // a Collider2D must sit on this object or a parent.
            _defaultMaterial = GetComponentInParent<Collider2D>().sharedMaterial;
        }

        private void OnDisable()
        {
            //I'm including this in the case where we're turning off the object prematurely for some reason
            if (_isDisappearing)
            {
                // If the object turns off while SlimeOff is still playing, this finishes the
                // teardown so the disappearing flag does not stay set.
                SlimeOffFinished();
            }
        }

        public void ApplySlime(Peg.SlimeType slimeType)
        {
            _spriteRenderer.color = GetColorForSlimeType(slimeType);


            _animator.SetTrigger(SlimeOnAnimHash);
            _shineAnimator.SetTrigger(SlimeOnAnimHash);
        }

        public void StartSlimeDestruction()
        {
            _animator.SetTrigger(SlimeOffAnimHash);
            _shineAnimator.SetTrigger(SlimeOffAnimHash);

            _isDisappearing = true;
        }

        public void SlimeOffFinished()
        {
            // The flag is cleared first, so the OnDisable that SetActive(false) triggers does not
            // call back into this method.
            _isDisappearing = false;
            gameObject.SetActive(false);
        }

        public Color GetColorForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                // The slow slime uses enemyColor; there is no separate slow color.
                case Peg.SlimeType.Slow:
                    return enemyColor;
                case Peg.SlimeType.Web:
                    return webColor;
                case Peg.SlimeType.Yolk:
                    return yolkColor;
                case Peg.SlimeType.BouncySlime:
                    return bounceColor;
                case Peg.SlimeType.HealSlime:
                    return healColor;
                // None and unknown values fall back to white with no warning, unlike the material
                // lookup.
                case Peg.SlimeType.None:
                default:
                    return Color.white;
            }
        }

        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return slowMaterial;
                case Peg.SlimeType.Web:
                    return noBounceMaterial;
                case Peg.SlimeType.Yolk:
                    return yolkMaterial;
                case Peg.SlimeType.BouncySlime:
                    return bouncyMaterial;
                case Peg.SlimeType.HealSlime: //We aren't going to make the material bouncy, since we'll disappear after hitting something probably
                    return _defaultMaterial;
                case Peg.SlimeType.None:
                default:
                    // Callers get null for None and must handle it.
                    Debug.LogWarning("Material requested for unknown slime type: " + slimeType);
                    return null;
            }
        }
    }
}
