// One status effect's icon in a status bar, with its intensity as a number.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battle.StatusEffects
{
    public class StatusEffectIcon : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _intensityText;

        public void SetData(Sprite icon, int intensity)
        {
            FindParts();
            if (_icon != null)
            {
                _icon.sprite = icon;
                // Effects without an icon (e.g. Slimed) would otherwise show an empty box.
                _icon.enabled = icon != null;
            }

            SetData(intensity);
        }

        public void SetData(int intensity)
        {
            FindParts();
            if (_intensityText != null)
            {
                _intensityText.text = intensity.ToString();
            }
        }

        // The prefab may leave the references empty when the parts sit on this object or its children.
        private void FindParts()
        {
            if (_icon == null)
            {
                _icon = GetComponentInChildren<Image>(true);
            }

            if (_intensityText == null)
            {
                _intensityText = GetComponentInChildren<TMP_Text>(true);
            }
        }
    }
}
