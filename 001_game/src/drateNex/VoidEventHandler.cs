/*
 * Each event callback here does nothing. GhController holds this as its default event handler
 * until Initialize replaces it, so events raised earlier are dropped.
 */
using obrario;

namespace drateNex
{
    internal class VoidEventHandler : IEventHandler
    {
        public void OnAchievementUnlocked(string key)
        {
        }

        public void OnChangeLanguage(string oldLanguage, string newLanguage)
        {
        }

        public void OnLevelStoryFinished(int level, bool isSkipped)
        {
        }

        public void OnShopItemBought(string name)
        {
        }

        public void OnStoryFinished(int level, bool isSkipped, bool isBeforeLevel)
        {
        }

        public void TryLogIn()
        {
        }
    }
}
