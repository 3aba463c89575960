/*
 * Wraps the native ad SDK through P/Invoke: each request stores the caller's Action in a static
 * slot and hands native code a static delegate instead. When native code calls back, the matching
 * static method marked MonoPInvokeCallback, which AOT platforms need for native-to-managed calls,
 * takes the slot's Action, empties the slot and invokes the Action. Each kind (consent,
 * initialization, interstitial, rewarded video) has a single slot, so a new request of one kind
 * replaces the Action of an unanswered one. The param pointer is always IntPtr.Zero and unused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace obrario
{
    public static class AdManager
    {
        /// <summary>
        /// The signatures must match the function pointers the native functions expect; the ad
        /// state crosses the boundary as an int.
        /// </summary>
        private delegate void CDoneCallbackDelegate(IntPtr param);

        private delegate void CAdCallbackDelegate(int adPresentationState, IntPtr param);

        /// <summary>
        /// Kept in static fields, so the pointers that native code holds stay valid.
        /// </summary>
        private static readonly CDoneCallbackDelegate _consentCallbackDelegate =
            _internalConsentCallbackDelegate;

        private static readonly CDoneCallbackDelegate _initializedCallbackDelegate =
            _internalInitializedCallbackDelegate;

        private static readonly CAdCallbackDelegate _interstitialCallbackDelegate =
            _internalInterstitialCallbackDelegate;

        private static readonly CAdCallbackDelegate _rewardedVideoCallbackDelegate =
            _internalRewardedVideoCallbackDelegate;

        /// <summary>
        /// One pending Action per kind; null when no request waits on native code.
        /// </summary>
        private static Action _externalConsentCallback = null;
        private static Action _externalInitializedCallback = null;
        private static Action<AdPresentationState> _externalInterstitialCallback = null;
        private static Action<AdPresentationState> _externalRewardedVideoCallback = null;

        /// <summary>
        /// Every import names the same library through SdkLibrary.LibraryName; strings go with the
        /// default marshalling.
        /// </summary>
        [DllImport(SdkLibrary.LibraryName)]
        static extern bool AdManager_getAdsEnabled();

        [DllImport(SdkLibrary.LibraryName)]
        static extern void AdManager_startConsentFlow(CDoneCallbackDelegate onFinished, IntPtr param);

        [DllImport(SdkLibrary.LibraryName)]
        static extern void AdManager_setDefaultConfigFromJson(string json);

        [DllImport(SdkLibrary.LibraryName)]
        static extern void AdManager_initialize(CDoneCallbackDelegate onInitialized, IntPtr param,
                                                string admobAppId);

        [DllImport(SdkLibrary.LibraryName)]
        static extern bool AdManager_isInitialized();

        [DllImport(SdkLibrary.LibraryName)]
        static extern bool AdManager_canPlayWithNoFill();

        [DllImport(SdkLibrary.LibraryName)]
        static extern int AdManager_showInterstitial(SdkLibrary.CParam[] parameters, int numParams,
                                                     CAdCallbackDelegate callback, IntPtr param);

        [DllImport(SdkLibrary.LibraryName)]
        static extern int AdManager_showRewardedVideo(SdkLibrary.CParam[] parameters, int numParams,
                                                      CAdCallbackDelegate callback, IntPtr param);

        /// <summary>
        /// The one-shot callbacks below are cleared before they run, so each fires once per
        /// request.
        /// </summary>
        [MonoPInvokeCallback(typeof(CDoneCallbackDelegate))]
        static void _internalConsentCallbackDelegate(IntPtr param)
        {
            // Copied and cleared before the call, so an Action that starts another request of the
            // same kind keeps the slot it just set instead of having it cleared afterwards.
            var callback = _externalConsentCallback;
            _externalConsentCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        [MonoPInvokeCallback(typeof(CDoneCallbackDelegate))]
        static void _internalInitializedCallbackDelegate(IntPtr param)
        {
            var callback = _externalInitializedCallback;
            _externalInitializedCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        [MonoPInvokeCallback(typeof(CAdCallbackDelegate))]
        static void _internalInterstitialCallbackDelegate(int adPresentationState, IntPtr param)
        {
            var callback = _externalInterstitialCallback;
            _externalInterstitialCallback = null;
            if (callback != null)
            {
                // The int is cast without a range check, so a value outside AdPresentationState
                // reaches the Action as it is.
                callback((AdPresentationState)adPresentationState);
            }
        }

        [MonoPInvokeCallback(typeof(CAdCallbackDelegate))]
        static void _internalRewardedVideoCallbackDelegate(int adPresentationState, IntPtr param)
        {
            var callback = _externalRewardedVideoCallback;
            _externalRewardedVideoCallback = null;
            if (callback != null)
            {
                callback((AdPresentationState)adPresentationState);
            }
        }

        public static bool getAdsEnabled()
        {
            return AdManager_getAdsEnabled();
        }

        /// <summary>
        /// Works before initialize; onFinished runs once the player has answered.
        /// </summary>
        public static void startConsentFlow(Action onFinished)
        {
            // The slot is filled before the native call, so it is in place even if native code
            // answers within that call.
            _externalConsentCallback = onFinished;
            AdManager_startConsentFlow(_consentCallbackDelegate, IntPtr.Zero);
        }

        /// <summary>
        /// The JSON goes to native code as given; nothing is parsed here.
        /// </summary>
        public static void setDefaultConfigFromJson(string json)
        {
            AdManager_setDefaultConfigFromJson(json);
        }

        public static void initialize(Action onInitialized, string admobAppId)
        {
            _externalInitializedCallback = onInitialized;
            AdManager_initialize(_initializedCallbackDelegate, IntPtr.Zero, admobAppId);
        }

        public static bool isInitialized()
        {
            return AdManager_isInitialized();
        }

        public static bool canPlayWithNoFill()
        {
            return AdManager_canPlayWithNoFill();
        }

        /// <summary>
        /// The callback runs only when the result is AdPresented, once the ad ends; never inside
        /// this call.
        /// </summary>
        public static AdResult showInterstitial(Dictionary<string, string> parameters,
                                                Action<AdPresentationState> callback)
        {
            _externalInterstitialCallback = callback;
            var parameters_ = SdkLibrary.ToParams(parameters);
            // ToParams turns the dictionary into the CParam array; its length goes along as the
            // count.
            var result = (AdResult)AdManager_showInterstitial(parameters_, parameters_.Length,
                _interstitialCallbackDelegate, IntPtr.Zero);
            // Any result other than AdPresented means no callback will follow, so the slot is
            // emptied and the caller acts on the returned result alone.
            if (result != AdResult.AdPresented)
            {
                _externalInterstitialCallback = null;
            }

            return result;
        }

        public static AdResult showRewardedVideo(Dictionary<string, string> parameters,
                                                 Action<AdPresentationState> callback)
        {
            // Rewarded videos use their own slot, so an interstitial request does not replace this
            // Action.
            _externalRewardedVideoCallback = callback;
            var parameters_ = SdkLibrary.ToParams(parameters);
            var result = (AdResult)AdManager_showRewardedVideo(parameters_, parameters_.Length,
                _rewardedVideoCallbackDelegate, IntPtr.Zero);
            if (result != AdResult.AdPresented)
            {
                _externalRewardedVideoCallback = null;
            }

            return result;
        }
    }
}
