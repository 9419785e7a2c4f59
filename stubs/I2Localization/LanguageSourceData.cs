// Stand-in for I2 Localization's LanguageSourceData: a table of languages (name and code) and terms with one translation per language.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        private readonly List<string> _languageNames = new List<string>();
        private readonly List<string> _languageCodes = new List<string>();
        private readonly Dictionary<string, string[]> _terms = new Dictionary<string, string[]>();

        internal IReadOnlyList<string> LanguageNames => _languageNames;

        /// <summary>Adds a language column (or updates the code of an existing one) and returns its index.</summary>
        internal int AddLanguage(string name, string code)
        {
            int index = _languageNames.IndexOf(name);
            if (index >= 0)
            {
                _languageCodes[index] = code;
                return index;
            }
            _languageNames.Add(name);
            _languageCodes.Add(code);
            return _languageNames.Count - 1;
        }

        /// <summary>Adds or replaces a term; the translations follow the order the languages were added in.</summary>
        internal void AddTerm(string term, params string[] translationsPerLanguage)
        {
            _terms[term] = (string[])translationsPerLanguage.Clone();
        }

        internal string GetLanguageCode(string languageName)
        {
            int index = _languageNames.IndexOf(languageName);
            return index >= 0 ? _languageCodes[index] : null;
        }

        /// <summary>Finds the term's non-empty translation in a language given by name (or by code).</summary>
        internal bool TryGetTranslation(string term, string language, out string translation)
        {
            translation = null;
            if (term == null || language == null || !_terms.TryGetValue(term, out string[] row)) return false;
            int index = _languageNames.IndexOf(language);
            if (index < 0) index = _languageCodes.IndexOf(language);
            if (index < 0 || index >= row.Length || string.IsNullOrEmpty(row[index])) return false;
            translation = row[index];
            return true;
        }
    }
}
