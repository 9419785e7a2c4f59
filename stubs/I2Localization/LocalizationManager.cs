// Stand-in for I2 Localization's LocalizationManager: current language, translations from the registered sources, {[NAME]} parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string LanguagePrefKey = "I2 Language";
        private static string _currentLanguage;
        private static string _currentLanguageCode;

        // Registered by the host; searched in order.
        internal static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        // Global parameter managers, consulted after the local ones.
        internal static readonly List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        public static string CurrentLanguage
        {
            get
            {
                EnsureLanguage();
                return _currentLanguage ?? "";
            }
            set => SetLanguageAndCode(value, GetLanguageCode(value));
        }

        public static string CurrentLanguageCode
        {
            get
            {
                EnsureLanguage();
                return _currentLanguageCode ?? "";
            }
        }

        internal static void AddSource(LanguageSourceData source)
        {
            if (Sources.Contains(source)) return;
            Sources.Add(source);
            LocalizeAll();
        }

        /// <summary>Forgets the sources, global parameters and the chosen language.</summary>
        internal static void Reset()
        {
            Sources.Clear();
            ParamManagers.Clear();
            _currentLanguage = null;
            _currentLanguageCode = null;
        }

        // The first time a language is needed: the remembered one, else the system's, else the sources' first language.
        private static void EnsureLanguage()
        {
            if (_currentLanguage != null) return;
            List<string> languages = GetAllLanguages();
            if (languages.Count == 0) return;
            string saved = PlayerPrefs.GetString(LanguagePrefKey, "");
            string system = Application.systemLanguage.ToString();
            _currentLanguage = languages.Contains(saved) ? saved : languages.Contains(system) ? system : languages[0];
            _currentLanguageCode = GetLanguageCode(_currentLanguage);
        }

        public static List<string> GetAllLanguages()
        {
            return Sources.SelectMany(s => s.LanguageNames).Distinct().ToList();
        }

        public static string GetLanguageCode(string LanguageName)
        {
            foreach (LanguageSourceData source in Sources)
            {
                string code = source.GetLanguageCode(LanguageName);
                if (code != null) return code;
            }
            return "";
        }

        /// <summary>Switches the language (remembered in PlayerPrefs if asked) and re-localizes every active Localize.</summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            if (RememberLanguage) PlayerPrefs.SetString(LanguagePrefKey, LanguageName);
            if (!Force && _currentLanguage == LanguageName && _currentLanguageCode == LanguageCode) return;
            _currentLanguage = LanguageName;
            _currentLanguageCode = LanguageCode;
            LocalizeAll();
        }

        internal static void LocalizeAll()
        {
            foreach (Localize localize in Runtime.LiveComponents<Localize>().ToArray())
            {
                if (localize.isActiveAndEnabled) localize.OnLocalize();
            }
        }

        /// <summary>
        /// The term's translation in the current (or override) language, or the term itself when it has none.
        /// The RTL arguments are accepted but not applied: no right-to-left shaping is done here.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            string language = overrideLanguage ?? CurrentLanguage;
            string translation = null;
            foreach (LanguageSourceData source in Sources)
            {
                if (source.TryGetTranslation(Term, language, out translation)) break;
            }
            if (translation == null) return Term;
            return applyParameters ? ApplyLocalizationParams(translation, localParametersRoot) : translation;
        }

        /// <summary>
        /// Replaces each {[NAME]} by the value from a parameter manager on root, else from a global one;
        /// a placeholder no manager knows stays as it is.
        /// </summary>
        internal static string ApplyLocalizationParams(string translation, GameObject root)
        {
            if (translation == null || !translation.Contains("{[")) return translation;
            ILocalizationParamsManager[] local = root != null ? root.GetComponents<ILocalizationParamsManager>() : Array.Empty<ILocalizationParamsManager>();
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            while (true)
            {
                int start = translation.IndexOf("{[", pos, StringComparison.Ordinal);
                int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
                if (end < 0) break;
                string name = translation.Substring(start + 2, end - start - 2);
                string value = local.Concat(ParamManagers).Where(m => !(m is UnityEngine.Object o) || o != null)
                    .Select(m => m.GetParameterValue(name)).FirstOrDefault(v => v != null);
                sb.Append(translation, pos, start - pos);
                sb.Append(value ?? translation.Substring(start, end + 2 - start));
                pos = end + 2;
            }
            sb.Append(translation, pos, translation.Length - pos);
            return sb.ToString();
        }
    }
}
