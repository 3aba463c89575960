using System;
using System.Collections;

namespace drateNex
{
    /// <summary>
    /// The main menu's store and community buttons.
    /// </summary>
    public interface IButonsEventHandler
    {
        void GhButonClick();
        void HowToPlayClick();
        void OpenFacebook();
        void OpenSupport();
    }

    /// <summary>
    /// Game events that are reported to analytics.
    /// </summary>
    public interface IEventHandler
    {
        void OnAchievementUnlocked(string key);
        void OnStoryFinished(int level, bool isSkipped, bool isBeforeLevel);
        void OnLevelStoryFinished(int level, bool isSkipped);
        void OnChangeLanguage(string oldLanguage, string newLanguage);
        void OnShopItemBought(string name);
        void TryLogIn();
    }

    /// <summary>
    /// Level start and end, the ads around levels and the promotions of the menu screens.
    /// </summary>
    public interface ILevelEventsIntreface
    {
        void OnLevelStartEvent();
        void OnEndLevelEvent(bool isHeartCollected, int starCount, int score);
        void ShowRewardedVideo(int levelNumber, Action revardCallback);
        void OnMoveToNextScene(Action OnEnd);
        IEnumerator BetweenLevelsCheck();
        void PromotionMapSceneEnforce();
        void PromotionMainMenuEnforce();
    }

    /// <summary>
    /// What GhController needs from the game: the current level, setting and difficulty, and the
    /// game's reactions to the store and ads (unlock, scene reload, notices, pause). Methods that
    /// GhController calls from an SDK callback may run off the main thread.
    /// </summary>
    public interface IGameEventHandler
    {
        int GetCurrentLevelNumber();
        string GetDifficulty();
        int GetSettingIndex(int levelNumber);
        void OnFullGameUnlocked();
        void TryReloadScene();
        void ShowInfoPanel(string text);
        void PauseGameSet(bool isPause);
        void OnAdManagerInitialize(bool isInitialized);
    }
}
