/*
 * AppEventTracker passes each AppEvent to native code as its name plus its parameter dictionary
 * converted by SdkLibrary.ToParams. An AppEvent can be made only through its static factories,
 * which fix the event name and fill string parameters; level events take chapter, number and type
 * from a Level.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace obrario
{
    public static class AppEventTracker
    {
        [DllImport(SdkLibrary.LibraryName)]
        static extern void AppEventTracker_initialize();

        [DllImport(SdkLibrary.LibraryName)]
        static extern void AppEventTracker_trackEvent(string name, SdkLibrary.CParam[] parameters,
                                                      int numParams);

        public static void initialize()
        {
            AppEventTracker_initialize();
        }

        public static void trackEvent(AppEvent appEvent)
        {
            // The dictionary becomes a CParam array, whose length goes along as the parameter
            // count.
            var parameters = SdkLibrary.ToParams(appEvent.parameters);
            AppEventTracker_trackEvent(appEvent.name, parameters, parameters.Length);
        }
    }

    /// <summary>
    /// An analytics event: a name and its string parameters, built by the factories below.
    /// </summary>
    public class AppEvent
    {
        internal readonly string name;
        /// <summary>
        /// Filled through the indexer, so setting a key twice keeps the last value instead of
        /// throwing.
        /// </summary>
        internal readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        /// <summary>
        /// Private, so every event comes from one of the factories below.
        /// </summary>
        private AppEvent(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Level events carry chapter, number and type; the type goes as its integer, the value
        /// shared with native code.
        /// </summary>
        private AppEvent(string name, Level level) : this(name)
        {
            parameters["chapter"] = level.chapter.ToString();
            parameters["number"] = level.number.ToString();
            parameters["type"] = ((int)level.type).ToString();
        }

        public static AppEvent AchievementUnlocked(string key)
        {
            var appEvent = new AppEvent("achievement_unlocked");
            appEvent.parameters["key"] = key;
            return appEvent;
        }

        public static AppEvent PlayerId(string id)
        {
            var appEvent = new AppEvent("player_id");
            appEvent.parameters["id"] = id;
            return appEvent;
        }

        public static AppEvent PayWallShown()
        {
            return new AppEvent("paywall_shown");
        }

        public static AppEvent LevelStarted(Level level)
        {
            return new AppEvent("level_started", level);
        }

        public static AppEvent LevelEnded(Level level, int starCount, bool heart)
        {
            var appEvent = new AppEvent("level_ended", level);
            appEvent.parameters["stars"] = starCount.ToString();
            // Example: LevelEnded(level, 3, true) carries chapter, number and type plus stars "3"
            // and heart "1"; a false heart gives "0".
            appEvent.parameters["heart"] = heart ? "1" : "0";
            return appEvent;
        }
    }

    /// <summary>
    /// A level as the SDK reports it: its chapter (setting), its number and its type.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Set once by the constructor and read by the AppEvent level constructor.
        /// </summary>
        public readonly int chapter;
        public readonly int number;
        public readonly LevelType type;

        public Level(int chapter, int number, LevelType type)
        {
            this.chapter = chapter;
            this.number = number;
            this.type = type;
        }
    }
}
