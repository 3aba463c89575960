/*
 * Builds analytics events as string-to-string dictionaries that carry an event name, through
 * static factory methods. SendEvent passes the name, with the dictionary itself as the parameters,
 * to AppsFlyer. Level-based events start from the constructor that fills episode, level and
 * level_type, and each factory then adds its own keys. Booleans are sent as lowercase text.
 */
using AppsFlyerSDK;
using obrario;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace drateNex
{
    public class AppsFlyerEvent : Dictionary<string, string>
    {
        /// <summary>
        /// Events built with this constructor carry no parameters until a factory adds some.
        /// </summary>
        private AppsFlyerEvent(string name) { this.name = name; }
        /// <summary>
        /// Uses the indexer to set these three keys. A later Add with one of these keys would
        /// throw, so the level factories add only other keys.
        /// </summary>
        private AppsFlyerEvent(string name, Level level): this(name)
        {
            this["episode"] = level.chapter.ToString();
            this["level"] = level.number.ToString();
            this["level_type"] = LevelTypeToString(level.type);
        }
        public readonly string name;
        
        private static string LevelTypeToString(LevelType type)
        {
            switch (type)
            {
                case LevelType.regular: return "regular";
                case LevelType.bonus: return "bonus";
                case LevelType.challenge: return "challenge";
                // Any other LevelType is reported as unknown instead of failing.
                default: return "unknown";
            }
        }

        /// <summary>
        /// The event object serves as its own parameter dictionary, so every key a factory added
        /// goes out with it.
        /// </summary>
        internal static void SendEvent(AppsFlyerEvent _event)
        {
            AppsFlyer.sendEvent(_event.name, _event);
        }

        internal static AppsFlyerEvent AppOpened() { return new AppsFlyerEvent("app_opened"); }
        internal static AppsFlyerEvent SetLanguage(string oldLanguage, string newLanguage) {
            var appsFlyerEvent = new AppsFlyerEvent("set_language"); 
            appsFlyerEvent.Add("new", newLanguage);
            appsFlyerEvent.Add("old", oldLanguage);
            return appsFlyerEvent;
        }
        internal static AppsFlyerEvent GhosAppClicked() { return new AppsFlyerEvent("ghos_app_clicked"); }
        internal static AppsFlyerEvent HowToPlay() { return new AppsFlyerEvent("how_to_play"); }
        internal static AppsFlyerEvent PushNotification(string answer)
        {
            var appsFlyerEvent = new AppsFlyerEvent("push_notification"); 
            appsFlyerEvent.Add("Answer", answer);
            return appsFlyerEvent;
        }

        /// <summary>
        /// Shares the story_finished name with LevelStoryFinished. This one reports position as
        /// before or after with a fixed story_step of 1, while LevelStoryFinished reports
        /// before_level with the level number as the step.
        /// </summary>
        internal static AppsFlyerEvent StoryFinished(Level level, bool isSkipped, bool isBeforeLevel)
        {
            var appsFlyerEvent = new AppsFlyerEvent("story_finished");
            appsFlyerEvent.Add("episode", level.chapter.ToString());
            appsFlyerEvent.Add("level", level.number.ToString());
            // bool.ToString gives True or False, so ToLower yields true or false.
            appsFlyerEvent.Add("skipped", isSkipped.ToString().ToLower());
            appsFlyerEvent.Add("position", isBeforeLevel ? "before" : "after");
            appsFlyerEvent.Add("story_step", "1");
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent LevelStoryFinished(Level level, bool isSkipped)
        {
            var appsFlyerEvent = new AppsFlyerEvent("story_finished");
            appsFlyerEvent.Add("episode", level.chapter.ToString());
            appsFlyerEvent.Add("level", level.number.ToString());
            appsFlyerEvent.Add("skipped", isSkipped.ToString().ToLower());
            appsFlyerEvent.Add("position", "before_level");
            appsFlyerEvent.Add("story_step", level.number.ToString());
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent TutorialFinished(int episode, int level, bool isSkip)
        {
            var appsFlyerEvent = new AppsFlyerEvent("tutorial_finished");
            appsFlyerEvent.Add("episode", episode.ToString());
            appsFlyerEvent.Add("level", level.ToString());
            appsFlyerEvent.Add("skipped", isSkip.ToString().ToLower());
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent LevelStarted(Level level)
        {
            // Sends only the three level keys set by the constructor.
            return new AppsFlyerEvent("level_started", level);
        }

        internal static AppsFlyerEvent LevelPlayed(Level level, int score, int stars, bool isHeartCollected)
        {
            AppsFlyerEvent appsFlyerEvent = new AppsFlyerEvent("level_played", level);
            appsFlyerEvent.Add("event_achieved", isHeartCollected.ToString().ToLower());
            // has_event is false only for bonus levels.
            appsFlyerEvent.Add("has_event", (level.type != LevelType.bonus).ToString().ToLower());
            // The difficulty text comes from GhController.GameEventHandler and is lowercased.
            appsFlyerEvent.Add("difficulty", GhController.GameEventHandler.GetDifficulty().ToLower());
            // mouse_found is always sent as false.
            appsFlyerEvent.Add("mouse_found", "false");
            appsFlyerEvent.Add("score", score.ToString());
            appsFlyerEvent.Add("stars_achieved", stars.ToString());
            // won follows stars: 0 stars gives false, and 1 or more gives true.
            appsFlyerEvent.Add("won", (stars>0).ToString().ToLower());
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent PayWallShown(string from)
        {
            AppsFlyerEvent appsFlyerEvent = new AppsFlyerEvent("paywall_shown");
            appsFlyerEvent.Add("from", from);
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent AchievementUnlocked(string name)
        {
            AppsFlyerEvent appsFlyerEvent = new AppsFlyerEvent("achievement_unlocked");
            appsFlyerEvent.Add("achievement_name", name);
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent ShopItemBought(string name)
        {
            AppsFlyerEvent appsFlyerEvent = new AppsFlyerEvent("shop_item_bought");
            appsFlyerEvent.Add("item", name);
            return appsFlyerEvent;
        }

        internal static AppsFlyerEvent VideoAdStarted(Level level, LevelMoment position)
        {
            AppsFlyerEvent appsFlyerEvent = new AppsFlyerEvent("video_ad_started", level);
            // Any LevelMoment other than before is reported as after.
            appsFlyerEvent.Add("position", position == LevelMoment.before ? "before" : "after");
            return appsFlyerEvent;
        }
    }
} // drateNex
