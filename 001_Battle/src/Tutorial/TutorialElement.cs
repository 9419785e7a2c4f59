/*
 * Holds the data for one tutorial: a PlayerPrefs key that marks it as shown, and a list of
 * localization keys. Each key is looked up under the Tutorial/ category and gives one translated
 * page.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

namespace Tutorial
{
    public class TutorialElement : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps values that were serialized under the old field names.
        /// </summary>
        [FormerlySerializedAs("Name")]
        public string prefSaveKey;

        [FormerlySerializedAs("TutorialText")]
        [SerializeField] private string[] _tutorialTextLocKey;

        [Tooltip("Readonly, this is populated from the loc text onValidate")]
        [TextArea]
        public string textFromLoc;

        public string[] TutorialText
        {
            // Translates on every read, so each access builds a new array in the current language.
            get
            {
                List<string> translatedText = new List<string>();
                foreach (string locKey in _tutorialTextLocKey)
                {
                    translatedText.Add(LocalizationManager.GetTranslation("Tutorial/" + locKey, true, 0, true, false, null, null, true));
                }

                return translatedText.ToArray();
            }
        }
    }
}
