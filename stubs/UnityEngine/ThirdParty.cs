// Stand-ins for the outside Unity plugins that the code calls: AOT (Mono's reverse P/Invoke marker), Spine's
// SkeletonMecanim (a component holding its skeleton data; it is animated through the Animator beside it),
// AppsFlyer analytics and Google Mobile Ads initialization (both only log what they are given).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AOT
{
    // Marks a static method passed to native code as a callback; .NET needs nothing more.
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}

namespace Spine.Unity
{
    // The skeleton data asset (the skeleton's bones, skins and animations; none are read here).
    public class SkeletonDataAsset : ScriptableObject
    {
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
    }

    [RequireComponent(typeof(Animator))]
    public class SkeletonMecanim : SkeletonRenderer
    {
    }
}

namespace AppsFlyerSDK
{
    public class AppsFlyer : MonoBehaviour
    {
        public static void setIsDebug(bool shouldEnable)
        {
            Debug.Log("AppsFlyer.setIsDebug: " + shouldEnable);
        }

        public static void initSDK(string devKey, string appID)
        {
            Debug.Log("AppsFlyer.initSDK: devKey=" + devKey + " appID=" + appID);
        }

        public static void startSDK()
        {
            Debug.Log("AppsFlyer.startSDK");
        }

        public static void sendEvent(string eventName, Dictionary<string, string> eventValues)
        {
            string values = eventValues == null ? "" : string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value));
            Debug.Log("AppsFlyer.sendEvent: " + eventName + " {" + values + "}");
        }
    }
}

namespace GoogleMobileAds.Api
{
    // The adapters' state after initialization (the stand-in has no mediation adapters to report).
    public class InitializationStatus
    {
    }

    public class MobileAds
    {
        public static void Initialize(Action<InitializationStatus> initCompleteAction)
        {
            Debug.Log("MobileAds.Initialize");
            initCompleteAction?.Invoke(new InitializationStatus());
        }
    }
}
