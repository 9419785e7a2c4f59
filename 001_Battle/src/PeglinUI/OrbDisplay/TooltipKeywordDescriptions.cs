// The explanation boxes under a tooltip: one per known keyword found in the tooltip's English text.
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace PeglinUI.OrbDisplay
{
    public class TooltipKeywordDescriptions : MonoBehaviour
    {
        /// <summary>
        /// Boxes appear in this list's order, and a keyword listed twice makes two boxes.
        /// </summary>
        [SerializeField] private List<KeywordDescriptionPair> _keywords = new List<KeywordDescriptionPair>();
        [Tooltip("One explanation box, with a TMP text in its children; copied under this object per keyword.")]
        [SerializeField] private GameObject _descriptionBoxPrefab;

        /// <summary>
        /// Boxes made by the last UpdateString call; each call destroys them before building new
        /// ones.
        /// </summary>
        private readonly List<GameObject> _boxes = new List<GameObject>();

        /// <summary>
        /// Matches keywords case-insensitively in the English text and shows their translated
        /// descriptions in keyword-list order.
        /// </summary>
        public void UpdateString(string englishText)
        {
            foreach (GameObject box in _boxes)
            {
                // Unity objects already destroyed elsewhere compare equal to null, so they are
                // skipped.
                if (box != null)
                {
                    Destroy(box);
                }
            }
            _boxes.Clear();

            // Empty text or no prefab leaves no boxes at all, since the old ones were cleared
            // above.
            if (string.IsNullOrEmpty(englishText) || _descriptionBoxPrefab == null)
            {
                return;
            }
            foreach (KeywordDescriptionPair pair in _keywords)
            {
                // Empty keywords are skipped because IndexOf of "" returns 0 and would match every
                // text; the match is by substring, so "Burn" also matches "Burning".
                if (string.IsNullOrEmpty(pair.Keyword) || englishText.IndexOf(pair.Keyword, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                GameObject box = Instantiate(_descriptionBoxPrefab, transform);
                box.SetActive(true);
                // Passing true also finds a text on an inactive child.
                TMP_Text text = box.GetComponentInChildren<TMP_Text>(true);
                if (text != null)
                {
                    text.text = LocalizationManager.GetTranslation(pair.DescriptionLoc);
                }
                _boxes.Add(box);
            }
        }
    }
}
