/*
 * Holds fixed links, analytics identifiers and ad settings, and picks the ad app id and ad unit
 * ids by the running platform. AdManagerConfig builds the ad manager's JSON by filling a shared
 * template with that platform's interstitial and rewarded unit ids.
 */
using UnityEngine;

namespace drateNex
{
    public static class GhConstants
    {
        public static string PrivacyPolicyLink
        {
            get;
        } = "https://www.stories.example/static/privacy-policy.html";
        public static string TermsOfServicesLink
        {
            get;
        } = "https://www.stories.example/static/terms-of-service.html";
        public static string AppsFlyerDevKey
        {
            get;
        } = "YOUR_APPSFLYER_DEV_KEY";
        public static string AppsFlyerAppId
        {
            get;
        } = "YOUR_APPSFLYER_APP_ID";

        private static readonly string AndroidAdmobAppId = "YOUR_ANDROID_ADMOB_APP_ID";
        private static readonly string IosAdmobAppId = "YOUR_IOS_ADMOB_APP_ID";
        public static string AdmobAppId
        {
            // Only Android and iOS players get an id. Other platforms, including the editor, get
            // an empty string.
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return AndroidAdmobAppId;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return IosAdmobAppId;
                }
                return "";
            }
        }

        /// <summary>
        /// Braces are doubled because the text is a string.Format template. After formatting they
        /// become single braces, and {0} and {1} become the interstitial and rewarded unit ids, so
        /// the raw field is not valid JSON by itself.
        /// </summary>
        private static readonly string JsonConfig = @"
        {{ 
          ""ads"": {{ 
            ""ads_enabled"": true, 
            ""interstitial_fallback_enabled"": true, 
            ""can_play_with_no_fill"": true, 
            ""max_rewarded_ads_per_session"": 5, 
            ""max_session_length_in_minutes"": 720, 
            ""cap_cooldown_time_in_minutes"" : 180, 
            ""load_retry_interval_seconds"" : 6, 
            ""max_not_loaded_yet_errors_in_a_row"": 2, 
            ""interstitial_ad_units"": [""{0}""], 
            ""rewardedvideo_ad_units"": [ ""{1}""], 
            ""test_devices_list"": [ ] 
          }} 
        }}";
        private static readonly string AndroidInterstitialAdId = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
        private static readonly string AndroidRewardedVideoAdId = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
        private static readonly string IosInterstitialAdId = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
        private static readonly string IosRewardedVideoAdId = "YOUR_IOS_REWARDED_AD_UNIT_ID"; 


        /// <summary>
        /// Returns an empty string on any platform other than Android or iOS, so callers there get
        /// no ad configuration.
        /// </summary>
        public static string AdManagerConfig
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return GetAdManagerConfig(AndroidInterstitialAdId, AndroidRewardedVideoAdId);
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return GetAdManagerConfig(IosInterstitialAdId, IosRewardedVideoAdId);
                }
                return "";
            }
        }

        /// <summary>
        /// Both platforms share every other setting in the template; only the two unit ids differ.
        /// </summary>
        private static string GetAdManagerConfig(string interstitialAdId, string rewardedVideoAdId)
        {
            return string.Format(JsonConfig, interstitialAdId, rewardedVideoAdId);
        }
    }

} // drateNex
