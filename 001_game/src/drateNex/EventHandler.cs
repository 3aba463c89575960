/*
 * Forwards game events to the event trackers. Each handler builds an event from its arguments and
 * sends it, turning level numbers into Level values through GhController.LevelBy. Language changes
 * are sent only after GhController exists and only when the language really changed.
 */
using obrario;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace drateNex
{
    public class EventHandler : IEventHandler
    {
        public void OnAchievementUnlocked(string key)
        {
            AppEventTracker.trackEvent(AppEvent.AchievementUnlocked(key));
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.AchievementUnlocked(key));
        }

        public void OnStoryFinished(int level, bool isSkipped, bool isBeforeLevel)
        {
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.StoryFinished(GhController.LevelBy(level), isSkipped, isBeforeLevel));
        }

        public void OnLevelStoryFinished(int level, bool isSkipped)
        {
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.LevelStoryFinished(GhController.LevelBy(level), isSkipped));
        }

        public void OnChangeLanguage(string oldLanguage, string newLanguage)
        {
            // Language changes reported before GhController is initialized are dropped rather than
            // sent.
            if (!GhController.IsInitialize())
            {
                return;
            }

            if (oldLanguage == newLanguage)
            {
                return;
            }

            AppsFlyerEvent.SendEvent(AppsFlyerEvent.SetLanguage(oldLanguage, newLanguage));
        }

        public void OnShopItemBought(string name)
        {
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.ShopItemBought(name));
        }

        public void TryLogIn()
        {
        }

        /// <summary>
        /// Sends the local user's id as a tracked event only on a successful sign-in; a failed
        /// sign-in records nothing.
        /// </summary>
        private void AuthenticateCallback(bool success)
        {
            if (success)
            {
                AppEventTracker.trackEvent(AppEvent.PlayerId(Social.localUser.id));
            }
        }
    }
}
