// Stand-in for I2 Localization's Localize: writes its term's translation, parameters applied, into the text component on its object.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField]
        private string mTerm = "";

        public string Term
        {
            get => mTerm;
            set
            {
                mTerm = value;
                OnLocalize();
            }
        }

        private void OnEnable() => OnLocalize();

        /// <summary>Writes the translation in the current language; an empty term leaves the text as it is.</summary>
        internal void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            string translation = LocalizationManager.GetTranslation(mTerm, applyParameters: true, localParametersRoot: gameObject);
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = translation;
                return;
            }
            Text uiText = GetComponent<Text>();
            if (uiText != null) uiText.text = translation;
        }
    }
}
