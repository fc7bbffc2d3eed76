/*
 * Builds a static lookup from the serialized sprite array and serves sprites for one language
 * chosen when the table is initialized. Init splits each sprite name at its last underscore into a
 * key and a language code, and groups array indices by language name. It then picks a language,
 * preferring Steam's game language over Unity's system language, and keeps only that language's
 * map for Get. All lookup state is static, so the instance that last called Init becomes the
 * active table. Get returns null until Init has run.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using UnityEngine;

namespace Assets.Game.Scripts.Localization
{
    /// <summary>
    /// Localized asset table for sprites.
    /// </summary>
    [CreateAssetMenu(fileName = "LocalizedSpriteTable", menuName = "Content/Localized Sprite Table", order = 1)]
    public class LocalizedSpriteTable : ScriptableObject
    {
        /// <summary>
        /// Each sprite name must end in an underscore plus a language code; the lookup stores a
        /// sprite's position in this array.
        /// </summary>
        [SerializeField] private Sprite[] _sprites;

        /// <summary>
        /// Maps a language name to a map from key to index into _sprites. It is rebuilt by each
        /// Init call.
        /// </summary>
        private static Dictionary<string, Dictionary<string, int>> _map;
        /// <summary>
        /// The inner map of _map for the current language; Get reads only this one.
        /// </summary>
        private static Dictionary<string, int> _languageMap;
        private static string _language;
        /// <summary>
        /// The table whose _sprites the indices in _languageMap refer to.
        /// </summary>
        private static LocalizedSpriteTable _activeTable;
        private static bool _initialized;

        public static event Action LanguageChanged;
        public static string Language => _language;

        /// <summary>
        /// Returns the corresponding sprite for the given key.
        /// </summary>
        public static Sprite Get(string key)
        {
            // Returns null before Init, so the static maps are never read while unset. An unknown
            // key also returns null.
            if (!_initialized || !_languageMap.ContainsKey(key))
            {
                return null;
            }

            return _activeTable._sprites[_languageMap[key]];
        }

        /// <summary>
        /// Creates the associated keys to the corresponding array indexes.
        /// </summary>
        public void Init()
        {
            _map = new Dictionary<string, Dictionary<string, int>>(16);

            for (int i = 0; i < _sprites.Length; i++)
            {
                string name = _sprites[i].name;
                // Implementing the assumption that _ is not used in keys..
                int indexOfLangCode = name.LastIndexOf("_", StringComparison.Ordinal);
                // The name is split at its last underscore. For example, "title_fr" has its last
                // underscore at index 5, which gives the key "title".
                string key = name.Substring(0, indexOfLangCode);
                // The length is 8 - 1 - 5 = 2, which takes everything after the underscore: "fr",
                // mapped to "French".
                string code = name.Substring(indexOfLangCode + 1, name.Length - 1 - indexOfLangCode);
                // Unrecognized codes map to English, so those sprites join the English map.
                string language = ToLanguage(code);

                if (!_map.ContainsKey(language))
                {
                    _map[language] = new Dictionary<string, int>(16);
                }

                // If a key appears twice in the same language, the later index overwrites the
                // earlier one.
                _map[language][key] = i;
            }

            _language = GetSystemLanguage();
            // If no sprites exist for the detected language, the English map is used instead.
            _languageMap = _map.TryGetValue(_language, out var languageMap) ? languageMap : _map["English"];
            _activeTable = this;
            // This flag is set last, so Get sees the maps only once they are fully built.
            _initialized = true;
        }

        /// <summary>
        /// Converts a language code to a language name (based on the keys depot).
        /// </summary>
        private static string ToLanguage(string languageCode)
        {
            // Returns names that match the strings GetSystemLanguage produces, so the two can be
            // compared as keys of _map.
            switch (languageCode)
            {
                case "sch":
                    return "ChineseSimplified";
                case "tch":
                    return "ChineseTraditional";
                case "en":
                    return "English";
                case "fr":
                    return "French";
                case "de":
                    return "German";
                case "jp":
                    return "Japanese";
                case "kr":
                    return "Korean";
                case "br":
                    return "Portuguese,Brazilian";
                case "ru":
                    return "Russian";
                case "sp":
                    return "Spanish";
                case "tr":
                    return "Turkish";
                default:
                    return "English"; // Fallback
            }
        }

        /// <summary>
        /// Retrieves the language of the current running system (preferring Steam > system language).
        /// </summary>
        private static string GetSystemLanguage()
        {
            try
            {
                // If Steam reports a language not listed below, the switch falls through to
                // Unity's system language.
                if (SteamHandler.Running)
                {
                    string language = SteamHandler.Instance.GameLanguage;

                    switch (language)
                    {
                        case "chinese":
                            return nameof(SystemLanguage.ChineseSimplified);
                        case "schinese":
                            return nameof(SystemLanguage.ChineseSimplified);
                        case "tchinese":
                            return nameof(SystemLanguage.ChineseTraditional);
                        case "english":
                            return nameof(SystemLanguage.English);
                        case "french":
                            return nameof(SystemLanguage.French);
                        case "german":
                            return nameof(SystemLanguage.German);
                        case "japanese":
                            return nameof(SystemLanguage.Japanese);
                        case "korean":
                            return nameof(SystemLanguage.Korean);
                        case "koreana":
                            return nameof(SystemLanguage.Korean);
                        case "portuguese":
                            return nameof(SystemLanguage.Portuguese);
                        case "brazilian":
                            return "Portuguese,Brazilian"; // Brazilian is missing in Unity's localization system.
                        case "russian":
                            return nameof(SystemLanguage.Russian);
                        case "spanish":
                            return nameof(SystemLanguage.Spanish);
                        case "turkish":
                            return nameof(SystemLanguage.Turkish);
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so detection still falls back to the
                // system language.
                Debug.LogError(exception);
            }

            // Unity's generic Chinese is reported as ChineseSimplified, because ToLanguage only
            // produces the Simplified and Traditional names.
            return Application.systemLanguage == SystemLanguage.Chinese
                ? SystemLanguage.ChineseSimplified.ToString()
                : Application.systemLanguage.ToString();
        }
    }
}
