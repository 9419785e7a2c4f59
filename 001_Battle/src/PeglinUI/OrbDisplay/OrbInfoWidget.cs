// The orb tooltip: name, damage and crit per peg (coloured when modified), description and the keyword explanations.
using TMPro;
using UnityEngine;

namespace PeglinUI.OrbDisplay
{
    public class OrbInfoWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _damageText;
        [SerializeField] private TMP_Text _critText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private Color _upgradedColor = Color.green;
        [SerializeField] private Color _downgradedColor = Color.red;

        private Color _regularColor = Color.white;
        /// <summary>
        /// The damage text's colour is read once, before any stat recolours it. It is then used for
        /// unchanged stats on both texts; without a damage text it stays white.
        /// </summary>
        private bool _regularColorKnown;

        public void Initialize(AttackInfo info)
        {
            // Stats are rounded to whole numbers for display, so a modified damage of 3.6 shows as
            // 4.
            Initialize(info.Name, Mathf.RoundToInt(info.BaseDamage), Mathf.RoundToInt(info.ModDamage),
                Mathf.RoundToInt(info.BaseCrit), Mathf.RoundToInt(info.ModCrit), info.Description, info.EnglishDescription);
        }

        /// <summary>
        /// The keyword boxes are found from the English text, whatever the current language.
        /// </summary>
        public void Initialize(string name, int baseDmg, int modDmg, int baseCrit, int modCrit, string description, string englishDescription)
        {
            if (!_regularColorKnown && _damageText != null)
            {
                _regularColor = _damageText.color;
                _regularColorKnown = true;
            }
            if (_nameText != null)
            {
                _nameText.text = name;
            }
            ShowStat(_damageText, baseDmg, modDmg);
            ShowStat(_critText, baseCrit, modCrit);
            if (_descriptionText != null)
            {
                _descriptionText.text = description;
            }
            // Searched on each call with inactive children included, so the keyword boxes fill
            // even while hidden.
            TooltipKeywordDescriptions keywords = GetComponentInChildren<TooltipKeywordDescriptions>(true);
            if (keywords != null)
            {
                keywords.UpdateString(englishDescription);
            }
        }

        /// <summary>
        /// Places the widget at target + offset, pushed by its own size along the offset; an axis that
        /// leaves the main camera's view is mirrored once.
        /// </summary>
        public void MoveToPosition(Vector3 target, Vector3 offset)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // Without a RectTransform the size is zero. The widget then lands exactly at target +
            // offset, and the edge checks test that single point.
            Rect rect = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            Vector2 pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f);
            transform.position = PlacedPosition(target, offset, rect, pivot);

            Camera main = Camera.main;
            if (main == null)
            {
                return;
            }
            // The view comes from the orthographic size. It spans the centre ± halfHeight
            // vertically and ± halfHeight × aspect horizontally.
            Vector2 centre = main.transform.position;
            float halfHeight = main.orthographicSize;
            float halfWidth = halfHeight * main.aspect;
            Vector3 position = transform.position;
            bool mirrored = false;
            // Each edge is the position minus size × pivot, or plus size × (1 − pivot). An axis is
            // mirrored when either of its edges passes the view on that axis.
            if (position.x + rect.width * (1f - pivot.x) > centre.x + halfWidth || position.x - rect.width * pivot.x < centre.x - halfWidth)
            {
                offset.x = -offset.x;
                mirrored = true;
            }
            if (position.y + rect.height * (1f - pivot.y) > centre.y + halfHeight || position.y - rect.height * pivot.y < centre.y - halfHeight)
            {
                offset.y = -offset.y;
                mirrored = true;
            }
            if (mirrored)
            {
                // Placed again with the mirrored offset; this new place is not checked again.
                transform.position = PlacedPosition(target, offset, rect, pivot);
            }
        }

        private static Vector3 PlacedPosition(Vector3 target, Vector3 offset, Rect rect, Vector2 pivot)
        {
            // The push follows the unit direction of the offset. With offset (1, 0), width 200 and
            // pivot x 0.5, the widget moves 100 further right, putting its left edge at target +
            // offset; a zero offset gives no push.
            Vector2 direction = ((Vector2)offset).normalized;
            return target + offset + new Vector3(direction.x * rect.width * pivot.x, direction.y * rect.height * pivot.y);
        }

        private void ShowStat(TMP_Text text, int baseValue, int modValue)
        {
            if (text == null)
            {
                return;
            }
            text.text = modValue.ToString();
            // Shows the modified value coloured against the base. With base 2, a modified 3 uses
            // the upgraded colour, 1 uses the downgraded colour, and 2 uses the regular colour.
            text.color = modValue > baseValue ? _upgradedColor : modValue < baseValue ? _downgradedColor : _regularColor;
        }
    }
}
