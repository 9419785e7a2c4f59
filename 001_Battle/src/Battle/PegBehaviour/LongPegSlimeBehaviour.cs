/*
 * Shows and tints a slime overlay mesh, and maps each slime type to a display colour and a 2D
 * physics material for callers to use. Applying slime activates the object and recolours it;
 * removal only deactivates it. The collider's startup material is kept as the fallback for healing
 * slime.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class LongPegSlimeBehaviour : MonoBehaviour
    {
        public Color enemyColor = Color.red;
        public Color yolkColor = Color.yellow;
        public Color bounceColor = Color.magenta;
        public Color healColor = Color.green;
        public float scaleMod = 1.02f;
        
        public PhysicsMaterial2D slowMaterial;
        public PhysicsMaterial2D yolkMaterial;
        public PhysicsMaterial2D bouncyMaterial;
        public PhysicsMaterial2D healMaterial;
        private PhysicsMaterial2D _defaultMaterial;

        private MeshRenderer _meshRenderer;

        private void Awake()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            // Looks up the nearest Collider2D on this object or its parents, once in Awake, so
            // this holds that collider's material at startup.
            _defaultMaterial = GetComponentInParent<Collider2D>().sharedMaterial;
        }

        public void ApplySlime(Peg.SlimeType slimeType)
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }

            // Reading renderer.material gives this renderer its own material instance, so the tint
            // does not change other meshes sharing the asset.
            _meshRenderer.material.color = GetColorForSlimeType(slimeType);
        }

        public void StartSlimeDestruction()
        {
            gameObject.SetActive(false);
        }

        public Color GetColorForSlimeType(Peg.SlimeType slimeType)
        {
            // Types with no listed colour, such as None or Web, fall back to white.
            return slimeType switch
            {
                Peg.SlimeType.Slow => enemyColor,
                Peg.SlimeType.Yolk => yolkColor,
                Peg.SlimeType.BouncySlime => bounceColor,
                Peg.SlimeType.HealSlime => healColor,
                _ => Color.white
            };
        }

        public PhysicsMaterial2D GetMaterialForSlimeType(Peg.SlimeType slimeType)
        {
            switch (slimeType)
            {
                case Peg.SlimeType.Slow:
                    return slowMaterial;
                case Peg.SlimeType.Yolk:
                    return yolkMaterial;
                case Peg.SlimeType.BouncySlime:
                    return bouncyMaterial;
                case Peg.SlimeType.HealSlime:
                    return _defaultMaterial;
                default:
                    // None, Web and any other unlisted type log a warning and return null, so
                    // callers must handle a missing material.
                    Debug.LogWarning("Material requested for unknown slime type: " + slimeType);
                    return null;
            }
        }
    }
}
