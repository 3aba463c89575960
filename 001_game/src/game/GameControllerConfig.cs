/*
 * Editor-creatable build settings asset holding build type flags, a cursor texture, the build
 * language and a Steam API switch. It also provides static helpers that map a language to its
 * strings file name and build a logo file name.
 */
namespace game 
{

    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Marker attribute with no data; it only tags fields such as _buildsType.
    /// </summary>
    public class EnumFlagsAttribute : PropertyAttribute
    {

        public EnumFlagsAttribute()
        {
        }
    }

    [CreateAssetMenu(fileName = "GameControllerConfig", menuName = "GameController Config", order = 52)]
    public class GameControllerConfig : ScriptableObject
    {
        public static Dictionary<BUILD_LANG, string> LangToDictionaryFileMap;

        [EnumFlags]
        [SerializeField]
        public BUILDS_TYPE _buildsType;

        [SerializeField]
        public Texture2D _gameCursor;
        [SerializeField]
        public BUILD_LANG BuildLanguage;

        public bool IsSteamApiEnabled = false;


        /// <summary>
        /// Runs once before first use. Only ENG, RUS, DCH and KOR get a strings file.
        /// </summary>
        static GameControllerConfig()
        {
            LangToDictionaryFileMap = new Dictionary<BUILD_LANG, string>();

            LangToDictionaryFileMap.Add(BUILD_LANG.ENG, @"strings_en.xml");
            LangToDictionaryFileMap.Add(BUILD_LANG.RUS, @"strings_ru.xml");
            LangToDictionaryFileMap.Add(BUILD_LANG.DCH, @"strings_de.xml");
            LangToDictionaryFileMap.Add(BUILD_LANG.KOR, @"strings_kr.xml");
        }

        /// <summary>
        /// Builds logo[_CE]_LANG.png. RUS and DCH get their own suffix, and every other language,
        /// KOR included, falls back to _ENG, so RUS with collectors gives logo_CE_RUS.png.
        /// </summary>
        public static string GetLogoFileNameByLang(BUILD_LANG lang, bool isCollectors)
        {
            string file = @"logo";
            if (isCollectors) { file += @"_CE"; }
            switch (lang)
            {
                case BUILD_LANG.RUS:
                    {
                        file += @"_RUS";
                        break;
                    }
                case BUILD_LANG.DCH:
                    {
                        file += @"_DCH";
                        break;
                    }
                default:
                    {
                        file += @"_ENG";
                        break;
                    }
            }
            file += @".png";

            return file;
        }
    }
}
