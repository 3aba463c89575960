using System.Threading;
using drateNex;
using UnityEngine;

namespace game
{
    /// <summary>
    /// The game's side of the store and ads layer (drateNex.GhController): the current level,
    /// setting and difficulty, and what the game does when the full game unlocks, a scene must
    /// reload, a notice is shown or an ad pauses play. Created on the main thread by
    /// GameController.InitGhController; calls that can come from an SDK callback are moved to the
    /// main thread through the Dispatcher.
    /// </summary>
    public class GameEventHandler : IGameEventHandler
    {
        /// <summary>
        /// The main menu with its map screens: the only scene that shows which levels are locked
        /// and the ads and buy buttons, so the only one that a store or ads change reloads.
        /// </summary>
        private const string MenuSceneName = "MainMenuScene";

        private readonly int _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        private volatile bool _isReloadQueued;
        private bool _isPaused;
        private float _timeScaleBeforePause = 1f;

        public int GetCurrentLevelNumber()
        {
            return GameController.CurrentLevelNumber;
        }

        public int GetSettingIndex(int levelNumber)
        {
            return GameController.GetSettingIndex(levelNumber);
        }

        /// <summary>
        /// The profile's difficulty name, e.g. "MEDIUM"; MEDIUM when no profile manager exists.
        /// </summary>
        public string GetDifficulty()
        {
            return ProfileManager.CurrentProfileDifficulty.ToString();
        }

        /// <summary>
        /// GhController itself lifts the level limit; the game only notes it.
        /// </summary>
        public void OnFullGameUnlocked()
        {
            Debug.Log("Full game unlocked");
        }

        /// <summary>
        /// Reloads the main menu on the main thread, so that it shows the new level limit and ads
        /// state; other scenes are left alone, since a reload would restart a level or a cartoon.
        /// Several calls before the reload runs give one reload.
        /// </summary>
        public void TryReloadScene()
        {
            if (_isReloadQueued)
            {
                return;
            }

            _isReloadQueued = true;
            Dispatcher.RunOnMainThread(new ActionContainer(ReloadMenuScene, "ReloadMenuScene"));
        }

        private void ReloadMenuScene()
        {
            _isReloadQueued = false;
            var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (SceneManager.Instance == null || sceneName != MenuSceneName)
            {
                Debug.Log($"TryReloadScene: {sceneName} is not reloaded");
                return;
            }

            // MoveToScene sets the menu number to 0 for the main menu; keeping it makes a reload
            // on a map screen come back to that map screen.
            var menuNumber = GameController.CurrentMenuNumber;
            SceneManager.Instance.MoveToScene(sceneName, true);
            GameController.CurrentMenuNumber = menuNumber;
        }

        /// <summary>
        /// The key's text in the current language, in the scene's message panel when it has one
        /// (PlayerControl's), and in the log.
        /// </summary>
        public void ShowInfoPanel(string text)
        {
            Debug.Log("Info: " + TextReplaceController.GetTextByKey(text));

            var playerControl = FindInActiveScene<PlayerControl>();
            if (playerControl != null && playerControl.mesagePanel != null && playerControl.messageField != null)
            {
                playerControl.ActivateMessagePanel(text);
            }
        }

        /// <summary>
        /// Stops the game under an ad through timeScale, as the game's menus do, and pauses the
        /// scene music; unpausing restores the time scale from before. An unpause with no pause
        /// before it changes nothing.
        /// </summary>
        public void PauseGameSet(bool isPause)
        {
            if (Thread.CurrentThread.ManagedThreadId != _mainThreadId)
            {
                Dispatcher.RunOnMainThread(new ActionContainer(() => PauseGameSet(isPause), "PauseGameSet"));
                return;
            }

            if (isPause == _isPaused)
            {
                return;
            }

            _isPaused = isPause;
            if (isPause)
            {
                _timeScaleBeforePause = Time.timeScale;
                Time.timeScale = 0f;
                CSoundManager.PauseSceneMusic();
            }
            else
            {
                Time.timeScale = _timeScaleBeforePause;
                CSoundManager.ContinueSceneMusic();
            }
        }

        /// <summary>
        /// Ads state is read when a scene loads (the "BuyNow" text, the locked level card), so
        /// the menu reloads once ads are ready.
        /// </summary>
        public void OnAdManagerInitialize(bool isInitialized)
        {
            Debug.Log($"AdManager initialized: {isInitialized}");
            if (isInitialized)
            {
                TryReloadScene();
            }
        }

        private static T FindInActiveScene<T>() where T : Component
        {
            foreach (var root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
            {
                var found = root.GetComponentInChildren<T>(true);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
