using System;
using System.IO;
using UnityEngine;

namespace game
{
    /// <summary>
    /// Build flavours; several can be active at once.
    /// </summary>
    [Flags]
    public enum BUILDS_TYPE
    {
        PELLANO = 1,
        COLLECTION = 2,
        NEED_TO_BUY = 4
    }

    public enum BUILD_LANG
    {
        ENG,
        RUS,
        DCH,
        KOR
    }

    /// <summary>
    /// Static game state: the build flavour read from GameControllerConfig, the platform flags and
    /// the current level and menu.
    /// </summary>
    public static class GameController
    {
        private const string ConfigName = "GameControllerConfig";

        public static GameControllerConfig Config { get; private set; }

        public static int CurrentLevelNumber { get; set; }

        /// <summary>
        /// 0 opens the main menu, above 0 the map screen of that number.
        /// </summary>
        public static int CurrentMenuNumber { get; set; }

        /// <summary>
        /// Ten levels a setting: 1..10 is setting 0, 51..60 setting 5.
        /// </summary>
        public static int CurrentSettingIndex => GetSettingIndex(CurrentLevelNumber);

        public static bool isDebugBuild { get; set; }
        public static bool isCollectorMode { get; set; }
        public static bool isMapCheats { get; set; }
        public static bool isGamePlayCheats { get; set; }
        public static bool isDesktopBuild { get; set; }
        public static bool isBigUi { get; set; }
        public static bool isNotLoading { get; set; }

        public static string AudioSavePath { get; set; }
        public static string ImagesSavePath { get; set; }

        public static void Initialize()
        {
            Config = Resources.Load<GameControllerConfig>(ConfigName);
            if (Config == null)
            {
                Debug.LogError("GameControllerConfig not found");
                Config = ScriptableObject.CreateInstance<GameControllerConfig>();
            }

            isDebugBuild = Debug.isDebugBuild;
            isMapCheats = isDebugBuild;
            isGamePlayCheats = isDebugBuild;
            if (isDebugBuild)
            {
                new GameObject("ConsoleToGUI").AddComponent<ConsoleToGUI>().Initialize();
            }
            isCollectorMode = IsTypeActive(BUILDS_TYPE.COLLECTION);
            isDesktopBuild = SystemInfo.deviceType == DeviceType.Desktop;
            isBigUi = SystemInfo.deviceType == DeviceType.Handheld;

            AudioSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Application.productName);
            ImagesSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Application.productName);

            Debug.Log("GameController: " + Config._buildsType + ", " + Config.BuildLanguage + ", " + Application.platform);
        }

        public static bool IsTypeActive(BUILDS_TYPE type)
        {
            return (Config._buildsType & type) != 0;
        }

        public static int GetSettingIndex(int levelNumber)
        {
            // Levels above 60 belong to the setting of the standard level that GhController.IsLevelFree maps them to.
            if (levelNumber > 100)
                levelNumber = (levelNumber - 100) * 10 - 5;
            else if (levelNumber > 60)
                levelNumber = (levelNumber - 60) * 10;
            return Mathf.Clamp((levelNumber - 1) / 10, 0, 5);
        }

        public static void SetSystemCursor(bool isSystem)
        {
            Cursor.SetCursor(isSystem ? null : Config._gameCursor, Vector2.zero, CursorMode.Auto);
        }

        /// <summary>
        /// Runs once, on the main thread, after the policy is accepted.
        /// </summary>
        public static void InitGhController()
        {
            drateNex.GhController.Initialize(new GameEventHandler());
        }
    }
}
