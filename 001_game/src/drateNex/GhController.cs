/*
 * Links the game to the event-tracking, ads, purchase and promotion services through static state.
 * Initialize stores the game's handler, creates one persistent object, swaps the no-op handlers
 * for live ones, starts the SDKs and reads the free-level limit. FreeLevelMaxIndex and the cached
 * unlock flag are read by IsLevelFree, and ReloadHM recomputes them at start, after the pay wall
 * closes and after purchases. LevelEventsIntreface keeps the last level result until the
 * between-levels coroutine has run its promotion. VideoManager lets one ad at a time hold a
 * pending callback, which runs on the main thread once the ad ends.
 */
using System;
using System.Collections.Generic;
using AppsFlyerSDK;
using obrario;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace drateNex
{
    // ReSharper disable once CheckNamespace

    public class GhController : MonoBehaviour
    {
        private static readonly int DefaultFreeLevels = 10;
        private static bool _isFullGameUnlocked;
        private const int SaveMaxInt = 1024;
        /// <summary>
        /// Highest free level position. It starts at SaveMaxInt, the same value used for an
        /// unlocked game, until ReloadHM reads the vending count.
        /// </summary>
        public static int FreeLevelMaxIndex { get; private set; } = SaveMaxInt;

        /// <summary>
        /// Set once by Initialize; its presence is what IsInitialize reports.
        /// </summary>
        private static GhController Instance;

        /// <summary>
        /// These start as no-op handlers, so calls made before Initialize do nothing.
        /// GameEventHandler has no default and stays null until Initialize.
        /// </summary>
        public static IButonsEventHandler ButonsEventHandler { get; private set; } = new VoidButonsEventHandler();
        public static IEventHandler EventHandler { get; private set; } = new VoidEventHandler();
        public static ILevelEventsIntreface LevelEventsIntreface { get; private set; } = new VoidLevelEventsIntreface();
        internal static IGameEventHandler GameEventHandler { get; private set; }

        /// <summary>
        /// Reads GameEventHandler, so it is only usable after Initialize; CurrentLevelType and
        /// LastLevel inherit the same rule.
        /// </summary>
        internal static int CurrentLevelNumber => GameEventHandler.GetCurrentLevelNumber();
        internal static LevelType CurrentLevelType => TypeOfLevel(CurrentLevelNumber);

        private static LevelType TypeOfLevel(int levelNumber)
        {
            // Numbers above 100 are bonus, 61 to 100 are carousel, and everything else is normal;
            // for example, 75 and 100 are both carousel and 60 is normal.
            return levelNumber > 100
                ? LevelType.universal_bonus
                : levelNumber > 60 ? LevelType.carousel : LevelType.normal;
        }

        public static bool GetAdsEnabled()
        {
            return IsInitialize() && AdManager.getAdsEnabled();
        }

        internal static Level LastLevel => LevelBy(CurrentLevelNumber);

        internal static Level LevelBy(int number)
        {
            // Builds a new Level on each call, with the setting index asked from the game handler.
            return new Level(GameEventHandler.GetSettingIndex(number), number, TypeOfLevel(number));
        }

        internal static bool IsFullGameUnlocked
        {
            get
            {
                // Latches: once Vending reports an unlock, the cached flag stays true and Vending
                // is no longer asked, because of the short-circuit.
                var result = _isFullGameUnlocked || Vending.isFullGameUnlocked();
                _isFullGameUnlocked = result;
                return result;
            }
        }

        public static bool IsLevelFree(int index)
        {
            // Desktop devices and unlocked games skip the limit entirely.
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                return true;
            }

            if (IsFullGameUnlocked)
            {
                return true;
            }

            // Normal levels compare directly with the limit.
            if (index <= 60)
            {
                return index <= FreeLevelMaxIndex;
            }

            if (index > 100)
            {
                // Bonus and carousel numbers map onto the same scale before the comparison. Bonus
                // 101 becomes 5 and carousel 61 becomes 10, so with a limit of 10 both are free,
                // while carousel 62, mapped to 20, is not.
                index = (index - 100) * 10 - 5;

            }
            else
            {
                index = (index - 60) * 10;
            }

            return index <= FreeLevelMaxIndex;
        }

        internal static bool IsInitialize()
        {
            // Uses UnityEngine.Object's bool conversion, so a destroyed controller also counts as
            // not initialized.
            return Instance;
        }

        /// <summary>
        /// Runs once; a second call returns early and its handler is ignored. The handler must be
        /// set before StartObraRio, because the consent callback calls it.
        /// </summary>
        public static void Initialize(IGameEventHandler handler)
        {
            if (Instance)
            {
                return;
            }

            GameEventHandler = handler;

            // The controller lives on its own object kept across scene loads, so coroutines
            // started on it, such as the review flow, survive scene changes.
            Instance = new GameObject("GhController").AddComponent<GhController>();
            DontDestroyOnLoad(Instance);

            ButonsEventHandler = new ButonsEventHandler();
            EventHandler = new EventHandler();
            LevelEventsIntreface = new LevelEventsIntreface();

            StartObraRio();
            AppPurchaseEventHandler.Initialize();
            // Reads the free-level limit without asking for a scene reload.
            ReloadHM(false);
        }

        public static void TryShowPayWall(string position, bool isDebugBuild = false)
        {
            if (isDebugBuild)
            {
                // Debug builds lift the limit locally without Vending. Only FreeLevelMaxIndex
                // changes, so a later ReloadHM can lower it again from the vending count.
                FreeLevelMaxIndex = SaveMaxInt;
                GameEventHandler.OnFullGameUnlocked();
                GameEventHandler.TryReloadScene();

                return;
            }

            if (InternetConnectionChecker.Check())
            {
                ShowPayWall(position);
            }
            else
            {
                GameEventHandler.ShowInfoPanel("PayWallNotReachable");
            }
        }

        public static void ShowPayWall(string position)
        {
            // Tracking events are sent only when Vending reports that the pay wall opened.
            if (!Vending.showPayWall(OnPayWallClosed))
            {
                return;
            }

            AppEventTracker.trackEvent(AppEvent.PayWallShown());
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.PayWallShown(position));
        }

        private static void OnPayWallClosed(bool canceled)
        {
            Debug.Log("OnPayWallClosed");

            // Canceling fires the pay-wall-cancel promotion; any other close rereads the purchase
            // state and reloads the scene only if the limit changed.
            if (canceled)
            {
                Promotion.enforce(PromotionEvent.PayWallCancel());
                return;
            }

            ReloadHM(true);
        }

        internal static void ReloadHM(bool isNeedReloadScene)
        {
            // The old limit is kept so that the scene reloads only when the result differs.
            var lastFreeLevelMaxIndex = FreeLevelMaxIndex;
            if (IsFullGameUnlocked)
            {
                FreeLevelMaxIndex = SaveMaxInt;

                Dispatcher.RunOnMainThread(new ActionContainer(() =>
                {
                    GameEventHandler.OnFullGameUnlocked();
                }
                , "OnFullGameUnlocked"));
            }
            else
            {
                var vendingLevels = Vending.getNumberOfFreeLevels();
                // A count of -1 leaves the current limit in place; for example, the initial 1024
                // stays if Vending has no count yet.
                if (vendingLevels != -1)
                {
                    FreeLevelMaxIndex = vendingLevels;
                }
            }

            // Example: a limit of 10 before a purchase that unlocks the game becomes 1024, so the
            // scene reloads. A restore that leaves 10 in place does not reload.
            if (isNeedReloadScene && lastFreeLevelMaxIndex != FreeLevelMaxIndex)
            {
                Dispatcher.RunOnMainThread(new ActionContainer(() =>
                {
                    GameEventHandler.TryReloadScene();
                }
                , "TryReloadScene"));
            }

            Debug.Log($"VendingFreeLevelMax = {Vending.getNumberOfFreeLevels()}");
            Debug.Log($"FreeLevelMax = {FreeLevelMaxIndex}");
        }

        public static void RequestReviewFlow()
        {
            if (Instance != null)
            {
                // RequestReviewer.ShowText yields nothing, so this coroutine ends at once.
                Instance.StartCoroutine(RequestReviewer.ShowText());
            }
        }

        public static void TryRestorePurchases()
        {
            if (InternetConnectionChecker.Check())
            {
                AppPurchaseEventHandler.RestorePurchases(PurchasesCallback);
            }
            else
            {
                ShowInfoPanel(ErrorCode.NoInternetConnection);
            }
        }

        private static void PurchasesCallback(InAppPurchaseEvent.EventType result)
        {
            if (result == InAppPurchaseEvent.EventType.PurchaseSuccess)
            {
                // Every result, success included, is then shown as a panel named after the enum
                // value.
                ReloadHM(true);
            }

            ShowInfoPanel(result);
        }

        internal static void ShowInfoPanel(Enum errorCode)
        {
            // The enum value's name becomes the panel's text key.
            ShowInfoPanel(errorCode.ToString());
        }

        internal static void ShowInfoPanel(string text)
        {
            Dispatcher.RunOnMainThread(new ActionContainer(() =>
            {
                GameEventHandler.ShowInfoPanel(text);
            }
            , "ShowInfoPanel"));
        }

        private static void StartObraRio()
        {
            Debug.Log("--------InitStart------------------");
            // The tracking SDK is initialized and started before the app-opened event below is
            // sent.
            AppsFlyer.setIsDebug(true);
            AppsFlyer.initSDK(GhConstants.AppsFlyerDevKey, GhConstants.AppsFlyerAppId);
            Debug.Log("--------InitFlySDK-----------------");
            AppsFlyer.startSDK();
            Debug.Log("--------StartFlySDK----------------");
            PellaNoSdk.sdkInitialize();
            Debug.Log("--------StartOBRARIO-----------------");

            // The ad manager, and with it the consent flow, starts only when the game is not
            // unlocked.
            if (!IsFullGameUnlocked)
            {
                InityalyzeAdManager();
            }

            AppsFlyerEvent.SendEvent(AppsFlyerEvent.AppOpened());
            Debug.Log("--------ObraRioStarted---------------");
        }

        public static void StartConsentFlow(Action onAccepted)
        {
            // Runs the consent flow with the caller's own callback; unlike InityalyzeAdManager,
            // nothing here sets up the ad manager afterwards.
            AdManager.startConsentFlow(onAccepted.Invoke);
        }

        private static void InityalyzeAdManager()
        {
            AdManager.startConsentFlow(OnConsentFlowFinished);
        }

        private static void OnConsentFlowFinished()
        {
            AdManager.setDefaultConfigFromJson(GhConstants.AdManagerConfig);
            // The scene reload below runs at once, without waiting for this initialize callback,
            // which reports the ad manager's state to the game separately.
            AdManager.initialize(() =>
            {
                Debug.Log("--------AdManagerDeligate--------");
                GameEventHandler.OnAdManagerInitialize(AdManager.isInitialized());
            }, GhConstants.AdmobAppId);

            GameEventHandler.TryReloadScene();
        }
    }

    public class LevelEventsIntreface : ILevelEventsIntreface
    {
        /// <summary>
        /// Promotion event of the last finished level. OnEndLevelEvent sets it and
        /// EndBetweenLevelsCheck clears it, which is what BetweenLevelsCheck waits for.
        /// </summary>
        private PromotionEvent LevelEnd;

        public void OnLevelStartEvent()
        {
            var level = GhController.LastLevel;
            AppEventTracker.trackEvent(AppEvent.LevelStarted(level));
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.LevelStarted(level));
        }

        public void OnEndLevelEvent(bool isHeartCollected, int starCount, int score)
        {
            var level = GhController.LastLevel;
            AppEventTracker.trackEvent(AppEvent.LevelEnded(level, starCount, isHeartCollected));
            AppsFlyerEvent.SendEvent(AppsFlyerEvent.LevelPlayed(level, score, starCount, isHeartCollected));
            // Whether any star was earned is passed as the level's result.
            LevelEnd = PromotionEvent.LevelEnd(level, starCount > 0);
        }

        public void ShowRewardedVideo(int levelNumber, Action revardCallback)
        {
            Dispatcher.RunOnMainThread(new ActionContainer(() =>
            {
                VideoManager.ShowRewardedVideo(levelNumber, revardCallback);
            }
            , "ShowRewardedVideo"));
        }

        public void OnMoveToNextScene(Action OnEnd)
        {
            // Free levels move on at once; other levels show an interstitial first and continue in
            // its callback.
            if (GhController.IsLevelFree(GhController.CurrentLevelNumber))
            {
                OnEnd();
                return;
            }

            Dispatcher.RunOnMainThread(new ActionContainer(() =>
            {
                VideoManager.ShowInterstitialsVideo(OnEnd);
            }
            , "ShowInterstitialsVideo"));
        }

        public System.Collections.IEnumerator BetweenLevelsCheck()
        {
            // With no finished level there is nothing to promote.
            if (LevelEnd == null)
            {
                yield break;
            }

            // Completing level 60, the last normal level, also fires the pre-credits promotion.
            if (LevelEnd.status == PromotionEvent.LevelStatus.Win && LevelEnd.level.number == 60)
            {
                Promotion.enforce(PromotionEvent.GameEndPreCredits());
            }

            // enforce reports whether a promotion was shown. If it was, EndBetweenLevelsCheck
            // arrives later as its callback; otherwise it is called right here.
            var isPromotionEventShowedPromotion = Promotion.enforce(LevelEnd, EndBetweenLevelsCheck);

            if (!isPromotionEventShowedPromotion)
            {
                EndBetweenLevelsCheck();
            }

            // Yields each frame until the pending event is cleared, so a caller yielding on this
            // coroutine waits for the promotion to close.
            while (LevelEnd != null)
            {
                yield return null;
            }
        }

        public void PromotionMapSceneEnforce()
        {
            obrario.Promotion.enforce(obrario.PromotionEvent.MapScene());
        }

        public void PromotionMainMenuEnforce()
        {
            Promotion.enforce(PromotionEvent.MainMenu());
        }

        private void EndBetweenLevelsCheck()
        {
            LevelEnd = null;
        }
    }

    internal static class RequestReviewer
    {
        internal static System.Collections.IEnumerator ShowText()
        {
            yield break;
        }
    }

    internal static class VideoManager
    {
        /// <summary>
        /// Callback of the ad in progress. EmptyAction means none, and any other value blocks new
        /// ads until a callback resets it.
        /// </summary>
        private static Action _finalAction = EmptyAction;

        internal static void ShowInterstitialsVideo(Action OnEnd)
        {
            if (_finalAction != EmptyAction)
            {
                return;
            }

            _finalAction = OnEnd;
            // A successful show pauses the game until InterstitialsVideoCallback. Any other result
            // finishes at once through the rewarded path, whose default state runs OnEnd and
            // clears the pending action.
            if (AdManager.showInterstitial(AppsFlyerEvent.VideoAdStarted(GhController.LastLevel, LevelMoment.End)
                , InterstitialsVideoCallback) == AdResult.Success)
            {
                GhController.GameEventHandler.PauseGameSet(true);
            }
            else
            {
                SaveRewardedVideoCallback();
            }
        }

        private static void InterstitialsVideoCallback(AdPresentationState state)
        {
            // Runs for every end state, then clears the action so the next ad may start.
            GhController.GameEventHandler.PauseGameSet(false);
            _finalAction();
            _finalAction = EmptyAction;
        }

        internal static void ShowRewardedVideo(int levelNumber, Action revardCallback)
        {
            if (_finalAction != EmptyAction)
            {
                return;
            }

            // The connection is checked before the pending action is set, so a failed check leaves
            // no ad in progress.
            if (!InternetConnectionChecker.Check())
            {
                GhController.ShowInfoPanel(AdResult.NoInternet);
                return;
            }

            _finalAction = revardCallback;
            var result = AdManager.showRewardedVideo(
                AppsFlyerEvent.VideoAdStarted(GhController.LevelBy(levelNumber), LevelMoment.Start),
                SaveRewardedVideoCallback);

            Debug.Log($"Show rewarded video: {result}");

            // The action is already cleared if the reward callback ran during the show call, so
            // nothing remains to do.
            if (_finalAction == EmptyAction)
            {
                return;
            }

            // On failure the pending reward is cleared first, so a later callback can't grant it;
            // NoConfig, and a no fill that may play without fill, keep it for the grant below.
            if (result != AdResult.Success && result != AdResult.NoConfig
                && !(result == AdResult.Unavailable && AdManager.canPlayWithNoFill()))
            {
                _finalAction = EmptyAction;
            }

            var action = GetRewardedVideoAction(result);
            action.Invoke();
        }

        private static Action GetRewardedVideoAction(AdResult result)
        {
            if (result == AdResult.Unavailable)
            {
                // Unavailable becomes NoConfig when playing without fill is allowed, which grants
                // the reward at once. Otherwise it becomes Fallback, which only shows a panel.
                result = AdManager.canPlayWithNoFill() ? AdResult.NoConfig : AdResult.Fallback;
            }

            switch (result)
            {
                case AdResult.NoConfig:
                    return () => { SaveRewardedVideoCallback(); };
                case AdResult.Success:
                    // Success only pauses the game; the reward arrives later through the callback
                    // passed to showRewardedVideo.
                    return () => { GhController.GameEventHandler.PauseGameSet(true); };
                case AdResult.EventFrequency:
                    return () => { GhController.ShowPayWall("map_scene"); };
                case AdResult.NoInternet:
                    return () => { GhController.ShowInfoPanel(AdResult.NoInternet); };
                case AdResult.Fallback:
                    return () => { GhController.ShowInfoPanel(AdResult.Fallback); };
                default:
                    return () => { Debug.LogError($"AdManager error: {result}"); };
            }
        }

        /// <summary>
        /// The default state lets failure paths finish a pending action as if the user had been
        /// rewarded.
        /// </summary>
        private static void SaveRewardedVideoCallback(AdPresentationState state = AdPresentationState.State_RW_USER_REWARDED)
        {
            Dispatcher.RunOnMainThread(new ActionContainer(() =>
                {
                    RewardedVideoCallback(state);
                }
                , "RewardedVideoCallback"));
        }

        private static void RewardedVideoCallback(AdPresentationState state)
        {
            GhController.GameEventHandler.PauseGameSet(false);
            Debug.Log($"RewardedVideoCallback state: {state}");
            // Only a rewarded state runs the pending action, but every state unpauses the game and
            // clears the action.
            if (state == AdPresentationState.State_RW_USER_REWARDED)
            {
                _finalAction();
            }

            _finalAction = EmptyAction;
        }

        private static void EmptyAction()
        {
        }
    }

    /// <summary>
    /// No-op button handler that GhController holds until Initialize replaces it.
    /// </summary>
    public class VoidButonsEventHandler : IButonsEventHandler
    {
        public void GhButonClick()
        {
        }

        public void HowToPlayClick()
        {
        }

        public void OpenFacebook()
        {
        }

        public void OpenSupport()
        {
        }
    }
}
