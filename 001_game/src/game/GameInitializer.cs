/*
 * Creates the game's managers before the first scene loads, each on a new GameObject named after
 * its component type. The static setup calls run first and the managers are then added one after
 * another. Ad and GhController start-up runs from here only on the PELLANO build and only once the
 * privacy policy flag is "1".
 */
using UnityEngine;

namespace game
{
    public class GameInitializer
    {

        /// <summary>
        /// Initialize all managers for exetution
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void OnBeforeSceneLoadRuntimeMethod()
        {
            // Created first because StartObraRio below queues its work on this dispatcher.
            AddObject<drateNex.Dispatcher>().Initialize();

            Debug.Log("OnAfterSceneLoadRuntimeMethod");

            ProfileManager.InstansePlayerPrefs();
            GameController.Initialize();
            AddObject<ProfileManager>().Initialize();
            TextReplaceController.Instance();

            AddObject<SceneManager>();

            var res = Resources.Load<SoundManagerConfig>("SoundManagerConfig");
            AddObject<CSoundManager>().Initialize(res);

            AddObject<CScreenResolutionController>();
            AddObject<AwardController>();

            Debug.Log("OnAfterSceneLoadRuntimeMethodEnd");

            if (GameController.IsTypeActive(BUILDS_TYPE.PELLANO) &&
                ProfileManager.GetString("PrivacyPolicyAccepte", "") == "1")
            {
                StartObraRio();
            }
        }

        static T AddObject<T>() where T : MonoBehaviour
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        /// <summary>
        /// Returns at once on any other build type, so callers need not check it themselves.
        /// Otherwise it starts Google Mobile Ads with an empty completion callback and queues
        /// GameController.InitGhController to run on the main thread through the dispatcher.
        /// </summary>
        public static void StartObraRio()
        {
            if (!GameController.IsTypeActive(BUILDS_TYPE.PELLANO))
            {
                return;
            }

            GoogleMobileAds.Api.MobileAds.Initialize(initStatus =>
            {
                return;
            });

            drateNex.Dispatcher.RunOnMainThread(new drateNex.ActionContainer(() => { GameController.InitGhController(); }, "InitGhController"));
        }
    }
}
