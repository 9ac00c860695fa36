/*
 * Writes German and English translation files into a temporary mod folder and loads the mod under
 * different UI cultures to check which text ModTranslation returns. German reads de.json, a
 * culture with no file of its own falls back to en.json, and keys found nowhere come back
 * unchanged. The finally block reloads from the test output folder under the original culture
 * before deleting the folder, so later tests see the usual translations.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Mafi.Core.Mods;
using Xunit;

namespace CargoFlightMod.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// ModTranslation loads once per process; this clears that, then loads as the mod's
        /// constructor does, for the given culture and mod folder.
        /// </summary>
        private static void LoadMod(string root, CultureInfo culture)
        {
            // The culture is set before the constructor because loading happens there.
            CultureInfo.CurrentUICulture = culture;
            typeof(ModTranslation).GetField("s_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            new CargoFlightMod(new ModManifest(root));
        }

        [Fact]
        public void Translations_AreReadForTheCurrentCulture_ElseFromEnglish()
        {
            var culture = CultureInfo.CurrentUICulture;
            // A GUID in the folder name keeps each run's files apart.
            string root = Path.Combine(Path.GetTempPath(), "CargoFlightModTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "translations"));
            File.WriteAllText(Path.Combine(root, "translations", "de.json"),
                "{ \"Airport (4 modules)\": \"Flughafen (4 Module)\", \"{0} of {1}\": \"{0} von {1}\", \"Count: {0}\": \"Anzahl: {1}\" }");
            File.WriteAllText(Path.Combine(root, "translations", "en.json"), "{ \"Airport (4 modules)\": \"Airport (en.json)\" }");
            try
            {
                LoadMod(root, new CultureInfo("de-DE"));
                Assert.Equal("Flughafen (4 Module)", ModTranslation.Get("Airport (4 modules)"));
                // Placeholders are filled into the German template: 3 and 4 give "3 von 4".
                Assert.Equal("3 von 4", ModTranslation.GetFmt("{0} of {1}", 3, 4));
                // The German template asks for an argument that isn't given: the English one is used.
                Assert.Equal("Count: 5", ModTranslation.GetFmt("Count: {0}", 5));
                // A key in neither file is returned as written.
                Assert.Equal("Not translated", ModTranslation.Get("Not translated"));

                LoadMod(root, new CultureInfo("fr-FR"));
                // There is no fr.json, so French falls back to en.json's text rather than the key.
                Assert.Equal("Airport (en.json)", ModTranslation.Get("Airport (4 modules)"));
            }
            finally
            {
                LoadMod(AppContext.BaseDirectory, culture);
                Directory.Delete(root, true);
            }
        }
    }
}
