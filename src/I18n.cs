/*
 * Loads translated UI strings from XML files embedded in the app assembly and looks them up by
 * key. Init reads the saved "LANG" setting, which falls back to the device culture's two-letter
 * code, and LoadLang turns the matching resource into the shared res dictionary. SetLanguage
 * replaces that dictionary and saves the choice. get reads only from res, which starts empty, so a
 * lookup before Init returns "E: " plus the key. Languages lists the choices, and its key order
 * sets the indexes that CurrentLanguageID returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using it.dratefen.calibrator.Models;
using Xamarin.Forms;

namespace it.dratefen.calibrator {
    /// <summary>
    /// One translation entry: key comes from the element's XML attribute and Value from its text.
    /// </summary>
    public class Locale {

        [XmlAttribute]
        public string key { get; set; }

        [XmlText]
        public string Value { get; set; }

    }

    public static class I18n {

        static I18n() {
            Languages = new Dictionary<string, string> {
                { "fr", "Française" },
                { "de", "Deutsche" },
                { "en", "English" },
                { "it", "Italiano" },
                { "es", "Español" }
            };
        }

        /// <summary>
        /// Active translation table, replaced as a whole by Init and SetLanguage.
        /// </summary>
        static Dictionary<string, string> res = new Dictionary<string, string>();
        static void DumpEmbeddedFiles() {
            var assembly = (typeof(App)).GetTypeInfo().Assembly;
            var resources = assembly.GetManifestResourceNames();
            foreach (var resxFile in resources) {
            }
        }

        static Dictionary<string, string> LoadLang(string lang) {
            var temp = new Dictionary<string, string>();
            var assembly = (typeof(App)).GetTypeInfo().Assembly;
            var assemblyName = assembly.GetName().Name;

            // On Android the resource name has an extra ".I18n" segment, so "de" becomes the
            // assembly name followed by ".I18n.de.xml".
            var pattern = Device.RuntimePlatform == "Android" ? "{0}.I18n.{1}.xml" : "{0}.{1}.xml";
            var locfile = string.Format(pattern , assemblyName, lang);


            var langstream = assembly.GetManifestResourceStream(locfile);

            // A language with no embedded file falls back to "en". If that is also missing, temp
            // stays empty and every get returns "E: " plus the key.
            if (langstream == null) {
                locfile = string.Format(pattern, assemblyName, "en");
                langstream = assembly.GetManifestResourceStream(locfile);
            }


            if (langstream != null)
                using (var rlang = new StreamReader(langstream)) {
                    var serializer = new XmlSerializer(typeof(List<Locale>));
                    var file = (List<Locale>)serializer.Deserialize(rlang);
                    foreach (var l in file) {
                        // When a key appears twice, the first entry wins and later ones are
                        // dropped.
                        if (!temp.ContainsKey(l.key))
                            temp.Add(l.key, l.Value);
                    }
                }
            return temp;
        }

        public static int CurrentLanguageID {
            get {
                // Reads the same setting and default as Init, so the index matches the language
                // that was loaded.
                var key = Settings.GetString("LANG", CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
                var keys = Languages.Keys.ToArray();

                for (int index = 0; index < keys.Length; index++) {
                    if (key == keys[index]) {
                        return index;
                    }
                }
                // No match, such as a saved or device code like "pt", gives 2, the position "en"
                // was inserted at.
                return 2;
            }
        }

        #region Public methods/API
        public static void Init() {
            DumpEmbeddedFiles();

            var a = Settings.GetString("LANG", CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
            res = LoadLang(a);
        }

        public static Dictionary<string, string> Languages;

        public static void SetLanguage(string language) {
            // The code is saved even when no file exists for it, so the next Init loads the
            // English fallback again.
            res = LoadLang(language);
            Settings.SetString("LANG", language);
        }

        /// <summary>
        /// Gets the translation for the given key
        /// </summary>
        /// <returns>The translation was injected in compile time</returns>
        /// <c>Example:</c> 
        /// <code>
        /// I18n.get("none") // returns 'Ninguno'
        /// </code>
        /// <param name="key">Key.</param>
        public static string get(string key) {
            if (res == null) return "E: Resource not init";
            // A missing key returns its own name marked, e.g. get("none") with no entry gives "E:
            // none".
            return res.ContainsKey(key) ? res[key] : "E: "+key;
        }
        #endregion
    }

}
