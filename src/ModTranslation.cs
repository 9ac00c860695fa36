using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Mafi;
using Mafi.Localization;

namespace CargoFlightMod
{
    /// <summary>
    /// Per-mod translation manager.
    /// Loads translations from the mod's own "{lang}.json" file and registers them with
    /// LocalizationManager.CreateAlreadyLocalizedStr.
    ///
    /// Usage:
    ///   text.Value = ModTranslation.Get("English text here");
    ///   text.Value = ModTranslation.GetFmt("Count: {0}", n);
    ///   item.SetText(ModTranslation.Loc("English text here")); // for IDetailButtonWithText etc
    /// </summary>
    internal static class ModTranslation
    {
        /// <summary>
        /// Set only after a file was read and registered. A missing file or a failure leaves it
        /// false, so later calls retry.
        /// </summary>
        private static bool s_initialized = false;
        private static string s_modRootPath = null;
        private static readonly Dictionary<string, string> s_translations = new Dictionary<string, string>();

        /// <summary>
        /// Initialize translations from the mod's own translations/{lang}.json file,
        /// falling back to translations/en.json. Does nothing once loaded.
        /// Strings are also registered with LocalizationManager.CreateAlreadyLocalizedStr.
        /// </summary>
        public static void Initialize(string modRootPath)
        {
            if (s_initialized) return;

            try
            {
                s_modRootPath = modRootPath;
                // Use the game's current culture to choose the language file
                string lang = LocalizationManager.CurrentLangInfo.CultureInfoId;
                // The region is dropped so one file serves a language, e.g. "de-DE" gives "de". A
                // null id or one shorter than two characters gives "en".
                string shortLang = lang != null && lang.Length >= 2 ? lang.Substring(0, 2) : "en";

                // Check mod's own translations folder
                string translationsDir = Path.Combine(modRootPath, "translations");
                string langFile = Path.Combine(translationsDir, shortLang + ".json");

                // If exact match not found, try "en.json" as fallback
                if (!File.Exists(langFile))
                    langFile = Path.Combine(translationsDir, "en.json");

                if (File.Exists(langFile))
                {
                    // Clears entries left by an earlier attempt that threw after filling the
                    // dictionary.
                    s_translations.Clear();
                    string json = File.ReadAllText(langFile);
                    var parsed = ParseJson(json);
                    s_translations.AddRange(parsed);

                    // Also register with LocalizationManager
                    foreach (var kvp in parsed)
                    {
                        // Keys are the English texts, so the same English string maps to one
                        // registered localized value.
                        LocalizationManager.CreateAlreadyLocalizedStr(kvp.Key, kvp.Value);
                    }

                    s_initialized = true;
                    Log.Info($"[CargoFlightMod] ModTranslation: loaded {parsed.Count} entries from {langFile}");
                }
                else
                {
                    Log.Warning($"[CargoFlightMod] ModTranslation: translation file not found: {langFile}");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[CargoFlightMod] ModTranslation.Initialize failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Get translated string for English text. Returns the original if not found.
        /// </summary>
        public static string Get(string englishText)
        {
            // Loads lazily, so calls made before Initialize still try the stored root or the
            // assembly folder.
            if (!s_initialized)
                TryInitialize();

            if (s_translations.TryGetValue(englishText, out string translated))
                return translated;

            return englishText;
        }

        /// <summary>
        /// Get translated string with format arguments.
        /// </summary>
        public static string GetFmt(string template, params object[] args)
        {
            // If the translated template does not fit the arguments, the English template is used.
            // If that also throws, the exception reaches the caller.
            string translated = Get(template);
            try
            {
                return string.Format(translated, args);
            }
            catch
            {
                return string.Format(template, args);
            }
        }

        /// <summary>
        /// Create a LocStrFormatted for IDetailButtonWithText or similar APIs,
        /// containing the translated string.
        /// </summary>
        public static LocStrFormatted Loc(string text)
        {
            return new LocStrFormatted(Get(text));
        }

        /// <summary>
        /// Get a LocStr for a string field. Used when a string value needs to be stored as
        /// LocStr (e.g., label strings in data classes).
        /// </summary>
        public static string LocStr(string text)
        {
            return Get(text);
        }

        /// <summary>
        /// Get formatted LocStrFormatted for a format string with arguments.
        /// </summary>
        public static LocStrFormatted LocFmt(string template, params object[] args)
        {
            return new LocStrFormatted(GetFmt(template, args));
        }

        /// <summary>
        /// Create a LocStr directly for use in APIs that accept LocStr.
        /// Uses LocalizationManager.GetLocalizedString0Arg with the translated text.
        /// </summary>
        public static LocStr Str(string id, string enUs, string comment = "")
        {
            string translated = Get(enUs);
            return LocalizationManager.GetLocalizedString0Arg(id, translated,
                comment, useUpperCase: false, useAcronyms: false);
        }

        /// <summary>
        /// Quick alias for Get.
        /// </summary>
        public static string Tr(string key) => Get(key);

        // ── JSON Parsing ──────────────────────────────────────────────────────

        private static Dictionary<string, string> ParseJson(string json)
        {
            var result = new Dictionary<string, string>();
            // Match "key": "value" pairs, handling escape sequences
            var pattern = @"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)""";
            foreach (Match m in Regex.Matches(json, pattern))
            {
                string key = Unescape(m.Groups[1].Value);
                string value = Unescape(m.Groups[2].Value);
                // On a duplicate key the last occurrence wins.
                result[key] = value;
            }
            return result;
        }

        private static string Unescape(string s)
        {
            // Only \", \\, \n and \t are converted; other escape sequences stay as written.
            return Regex.Replace(s, @"\\([""\\nt])", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        /// <summary>
        /// Overwrites existing keys instead of throwing as Dictionary.Add would.
        /// </summary>
        private static void AddRange(this Dictionary<string, string> dict, Dictionary<string, string> other)
        {
            foreach (var kvp in other)
                dict[kvp.Key] = kvp.Value;
        }

        private static void TryInitialize()
        {
            if (s_initialized) return;

            try
            {
                // Try from stored mod root path first
                string modRoot = s_modRootPath;
                // Without a stored root, the folder of this assembly is tried as the mod root.
                if (string.IsNullOrEmpty(modRoot))
                {
                    // Try from assembly location
                    string asmLocation = Assembly.GetExecutingAssembly().Location;
                    if (!string.IsNullOrEmpty(asmLocation))
                        modRoot = Path.GetDirectoryName(asmLocation);
                }

                if (!string.IsNullOrEmpty(modRoot))
                    Initialize(modRoot);
            }
            catch (Exception ex)
            {
                Log.Warning("[CargoFlightMod] ModTranslation.TryInitialize failed: " + ex.Message);
            }
        }
    }
}
