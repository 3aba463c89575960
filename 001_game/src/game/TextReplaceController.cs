/*
 * Static localisation store. Instance loads a phrase dictionary, from XmlConfigHandler on desktop
 * or from Resources/Strings/strings_<language> on mobile. It then translates every Text on all
 * canvases now and on each later scene load, and retitles the Windows window. Lookups fall back to
 * the key itself. Placeholders written as #p are filled from the shared StringBuilder, so these
 * helpers are not reentrant. SetLanguage reloads the dictionary and reports the change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace game
{
    public class TextReplaceController
    {
        /// <summary>
        /// Localisation variables
        /// </summary>
        private const string ConfigFilename = "Config";
        private const string StringsDirectory = "Strings";
        private const string DictionaryPrefixName = "strings_";
        private const string DefaultConfigName = "DefaultConfig";
        private const string LastLanguageKey = "LastLanguage";

        public const string DefaultLanguage = "en";

        /// <summary>
        /// Set by Instance; no code in these files reads it.
        /// </summary>
        public static bool isInstance = false;


        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool SetWindowTextW(System.IntPtr hwnd, string lpString);


        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// Dictionaries dictionary_name and string "string1, string2"
        /// </summary>

        static Dictionary<string, string> TextDictionary = new Dictionary<string, string>();

        /// <summary>
        /// For build stringBuilder and don't make garbage
        /// </summary>
        static StringBuilder stringBuilder = new StringBuilder(128);

        /// <summary>
        /// Order matters: the dictionary must be filled before the current canvases are translated.
        /// Each call adds another sceneLoaded subscription.
        /// </summary>
        public static void Instance()
        {
            isInstance = true;
            Debug.Log("InstanceText_1");
            FillDictionary();
            Debug.Log("InstanceText_2");

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            Debug.Log("InstanceText_3");

            OnSceneLoadedHandler();

            RenameMainWindow();
        }

        static void FillDictionary()
        {
            // On any platform not listed here, the dictionary keeps its previous contents, so
            // lookups may return the keys unchanged.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    FillDictionary(XmlConfigHandler.LoadDictionaryElements());
                    break;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    FillDictionary(GetLastOrDefaultLanguage());
                    break;
            }
        }

        public static void SetLanguage(string language)
        {
            var lastLanguage = GetLastOrDefaultLanguage();
            // The language actually loaded, which may have fallen back to "en", is what gets saved
            // and reported.
            language = FillDictionary(language);
            ProfileManager.SetString(LastLanguageKey, language);
            CheckAdsEnabled();

            drateNex.GhController.EventHandler.OnChangeLanguage(lastLanguage, language);
        }

        static string LoadDictionaryXml(string language)
        {
            var textAsset = LoadDictionary(language);
            return textAsset == null ? null : textAsset.text;
        }

        public static bool IsDictionaryExist(string language)
        {
            var textAsset = LoadDictionary(language);
            return textAsset != null;
        }

        static TextAsset LoadDictionary(string language)
        {
            var path = StringsDirectory + "/" + DictionaryPrefixName + language;
            return Resources.Load<TextAsset>(path);
        }

        public static string GetLastOrDefaultLanguage()
        {
            return ProfileManager.GetString(LastLanguageKey, GetSystemLanguageName());
        }

        static string FillDictionary(string language)
        {
            // A language with no or empty resource, for example "xx", falls back to "en".
            if (string.IsNullOrEmpty(LoadDictionaryXml(language)))
            {
                language = DefaultLanguage;
            }
            var xml = LoadDictionaryXml(language);

            TextDictionary.Clear();
            // Uses each group/phrase element's first attribute as the key and its last as the
            // text. Phrases with fewer than two attributes are skipped, the first of any duplicate
            // key wins, and '~' becomes a newline.
            foreach ((string tag, string text) in XElement.Parse(xml).Elements("group").Elements("phrase").Select(x => x.Attributes()).Where(a => a.Count() >= 2).Select(a => (a.First().Value, a.Last().Value)))
            {
                if (TextDictionary.ContainsKey(tag))
                {
                    Debug.Log("Double Key:" + tag);
                    continue;
                }
                TextDictionary.Add(tag, text.Replace('~', '\n'));
            }

            return language;
        }

        static void FillDictionary(IEnumerable<(XAttribute, XAttribute)> dictionaryElements)
        {
            TextDictionary.Clear();
            foreach ((XAttribute tag, XAttribute text) in dictionaryElements)
            {
                if (TextDictionary.ContainsKey(tag.Value))
                {
                    Debug.Log("Double Key:" + tag.Value);
                    continue;
                }
                TextDictionary.Add(tag.Value, text.Value.Replace('~', '\n'));
            }
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            OnSceneLoadedHandler();
            CheckAdsEnabled();
        }

        static void CheckAdsEnabled()
        {
            // With ads enabled, the BuyNow entry takes the NoAds text, so the dictionary must
            // contain NoAds.
            if (drateNex.GhController.GetAdsEnabled())
            {
                TextDictionary["BuyNow"] = TextDictionary["NoAds"];
            }
        }

        /// <summary>
        /// Replacing language variables on appropriate strings
        /// WARNING: all panels are should be enabled with all children for this ! 
        /// </summary>

        static void OnSceneLoadedHandler()
        {
            var canvases = GameObject.FindObjectsOfType<Canvas>();
            foreach (var canvasElement in canvases)
            {
                TextReplaceController.SetPanelParametr(canvasElement.gameObject);
            }
        }

        public static void SetPanelParametr(GameObject panel)
        {
            // Includes inactive children. Each Text's current content is used as the key, so an
            // untranslated text stays as it was, minus any '%'.
            foreach (var text in panel.GetComponentsInChildren<Text>(true))
            {
                text.text = GetText(text.text);
            }
        }

        public static void SetTextParametr(Text t)
        {
            if (t.font)
                if (t.font.name.Contains("Sunday-Regular"))
                    t.text = t.text.ToLower();
        }

        /// <summary>
        /// Search replace to TextDictionary else return key
        /// </summary>

        public static string GetText(string key)
        {
            
            // Removes every '%', so "%Play%" is looked up as "Play".
            stringBuilder.Clear().Append(key).Replace("%", "");
            return GetTextByKey(stringBuilder.ToString());
        }

        /// <summary>
        /// Using a dictionary key, retrieve the text from the localization files
        /// </summary>
        public static string GetTextByKey(string key)
        {
            // Null or empty keys come back unchanged, and a missing key returns the key itself.
            if (string.IsNullOrEmpty(key)) return key;

            string value;
            TextDictionary.TryGetValue(key, out value);
            return value ?? key;
        }

        public static string GetTextWithParameter<T>(string key, T parameter)
        {
            stringBuilder.Clear().Append(GetTextByKey(key));
            // Replaces every "#p": "Level #p" with 3 gives "Level 3".
            return stringBuilder.Replace("#p", parameter.ToString()).ToString();
        }

        public static IEnumerable<KeyValuePair<string, string>> GetPairsContains(string keyPart)
        {
            return TextDictionary.Where(p => p.Key.Contains(keyPart));
        }

        public static string GetTextWithParameters(string key, string[] parameters)
        {
            // Extra parameters are ignored and unused "#p" markers stay. "#p of #p" with {"2","5"}
            // gives "2 of 5".
            stringBuilder.Clear().Append(GetTextByKey(key));

            // Each parameter takes the place of the first "#p" left.
            for (int i = 0; i < parameters.Length; i++)
            {
                int index = stringBuilder.ToString().IndexOf("#p");
                if (index >= 0)
                    stringBuilder.Replace("#p", parameters[i], index, 2);
            }
            return stringBuilder.ToString();
        }

        public static string GetTextThroughParameter<T>(string key, T parametr)
        {
            // The result after substitution is looked up again as a key and is returned as-is if
            // no entry matches.
            return GetTextByKey(GetTextWithParameter(key, parametr));
        }

        /// <summary>
        /// Return array of string from the dictionary
        /// </summary>
        /// <param name="keyPart"></param>
        /// <returns></returns>
        public static string[] GetStringsContains(string keyPart)
        {
            List<string> strings = new List<string>(100);

            // Values come in dictionary enumeration order.
            foreach (var item in TextDictionary)
            {
                if (item.Key.Contains(keyPart))
                {
                    strings.Add(item.Value);
                }
            }
            return strings.ToArray();
        }
        public static string GetLevelName(int index)
        {
            return TextReplaceController.GetTextWithParameter("Level", GetShortLevelName(index));
        }
        public static string GetShortLevelName(int index)
        {
            stringBuilder.Clear();
            // The level number is itself a key, falling back to the digits. A zero-width space is
            // then appended.
            stringBuilder.Append(GetTextByKey(index.ToString())).Append('\u200B');
            return stringBuilder.ToString();
        }

        public static string GetSystemLanguageName()
        {
            // Languages not mapped here use "en".
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    return "en";
                case SystemLanguage.Russian:
                    return "ru";
                case SystemLanguage.Dutch:
                    return "nl";
                case SystemLanguage.French:
                    return "fr";
                case SystemLanguage.German:
                    return "de";
                case SystemLanguage.Italian:
                    return "it";
                case SystemLanguage.Spanish:
                    return "es";
                case SystemLanguage.Portuguese:
                    return "pt";
                default:
                    return DefaultLanguage;
            }
        }

        public static void CheckLanguage()
        {
            drateNex.GhController.EventHandler.OnChangeLanguage(GetSystemLanguageName(), GetLastOrDefaultLanguage());
        }

        static void RenameMainWindow()
        {
            string titleName = "";
            // The title is picked before the platform check, so the key lookup runs on every
            // platform.
            if (GameController.isCollectorMode)
            {
                titleName = GetTextByKey("TitleName_CE");
            }
            else
            {
                titleName = GetTextByKey("TitleName");
            }
            // Uses Windows API calls, so it runs only on Windows, where user32.dll exists.
            if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.WindowsEditor)
                return;
            string productName = Application.productName;
            // Finds the window by product name and gives it the localized title.
            System.IntPtr windowPtr = FindWindow(null, productName);
            SetWindowTextW(windowPtr, titleName);
        }
    }
}
