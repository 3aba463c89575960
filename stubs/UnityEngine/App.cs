// Stand-in for UnityEngine.Application, Debug, Screen, SystemInfo and their enums. The platform and folders come
// from environment variables (GAME_PLATFORM, GAME_DATA_PATH, GAME_PERSISTENT_DATA_PATH, GAME_STREAMING_ASSETS_PATH),
// read at first use and again by Host.Reset.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Dutch = 9,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Unknown = 42
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    internal static class AppSettings
    {
        internal static RuntimePlatform s_Platform;
        internal static string s_DataPath;
        internal static string s_PersistentDataPath;
        internal static string s_StreamingAssetsPath;

        static AppSettings() => Load(null);

        internal static void Load(string persistentDataPath)
        {
            var platform = Environment.GetEnvironmentVariable("GAME_PLATFORM");
            s_Platform = RuntimePlatform.Android;
            if (!string.IsNullOrEmpty(platform) && !Enum.TryParse(platform, true, out s_Platform))
            {
                s_Platform = RuntimePlatform.Android;
                Console.WriteLine("Warning: GAME_PLATFORM '" + platform + "' is not a RuntimePlatform name; using Android");
            }
            s_DataPath = Env("GAME_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Resources"));
            s_StreamingAssetsPath = Env("GAME_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            s_PersistentDataPath = persistentDataPath ?? Env("GAME_PERSISTENT_DATA_PATH",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-standin"));
        }

        private static string Env(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        internal static bool IsHandheld => s_Platform == RuntimePlatform.Android || s_Platform == RuntimePlatform.IPhonePlayer;
    }

    public static class Application
    {
        public static event LogCallback logMessageReceived;

        internal static void ClearLogHandlers() => logMessageReceived = null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static RuntimePlatform platform => AppSettings.s_Platform;

        /// <summary>
        /// Fixed at English here; Unity reports the language set on the device.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        /// <summary>
        /// Always "Game" in this stub; Unity returns the product name from the player settings.
        /// </summary>
        public static string productName => "Game";

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(AppSettings.s_PersistentDataPath);
                return AppSettings.s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath => AppSettings.s_StreamingAssetsPath;

        /// <summary>
        /// No browser is opened: the address is only logged and recorded in Host.OpenedUrls,
        /// whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            Host.OpenedUrls.Add(url);
        }

        // OnApplicationQuit goes to every live MonoBehaviour at the end of the frame (at once outside a frame);
        // then Host.Run stops.
        public static void Quit() => Host.RequestQuit();
    }

    public static class Debug
    {
        [ThreadStatic]
        private static bool s_InHandler;

        // The stand-in plays a release build unless a test asks for a development build (Host.DebugBuild).
        public static bool isDebugBuild => Host.DebugBuild;

        public static void Log(object message) => Write(LogType.Log, Format(message), "");

        public static void LogWarning(object message) => Write(LogType.Warning, Format(message), "");

        public static void LogError(object message) => Write(LogType.Error, Format(message), Environment.StackTrace);

        public static void LogException(Exception exception)
        {
            var frame = exception.StackTrace?.Split('\n')[0].Trim();
            var line = exception.GetType().Name + ": " + exception.Message + (string.IsNullOrEmpty(frame) ? "" : " (" + frame + ")");
            Write(LogType.Exception, line, exception.ToString());
        }

        private static string Format(object message) => message == null ? "Null" : message.ToString();

        private static void Write(LogType type, string condition, string stackTrace)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
            Console.WriteLine(prefix + condition);
            if (s_InHandler)
            {
                return;
            }
            s_InHandler = true;
            try
            {
                Application.RaiseLog(condition, stackTrace, type);
            }
            finally
            {
                s_InHandler = false;
            }
        }
    }

    public static class Screen
    {
        private static bool s_FullScreen = true;

        internal static void Reset() => s_FullScreen = true;

        // A landscape phone (19.5:9) on handheld platforms, a full HD monitor otherwise.
        public static int width => AppSettings.IsHandheld ? 2340 : 1920;

        /// <summary>
        /// The height is fixed like the width; Unity reports the current resolution of the screen
        /// or window.
        /// </summary>
        public static int height => 1080;

        /// <summary>
        /// Setting this only stores the flag; in Unity it switches the window between full-screen
        /// and windowed mode.
        /// </summary>
        public static bool fullScreen
        {
            get => s_FullScreen;
            set => s_FullScreen = value;
        }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => AppSettings.IsHandheld ? DeviceType.Handheld : DeviceType.Desktop;
    }
}
