/*
 * Persistent singleton that switches scenes, either directly or by first loading LoadingScene and
 * then loading the target asynchronously with activation held back. The steps must run in order:
 * MoveToScene stores next_scene, StartLoading begins the load, GetLoadProgress reports it and
 * ActivateScene lets it finish. Level scene names also set GameController.CurrentLevelNumber.
 */
namespace game
{
    using System.Collections;

    using UnityEngine;

    public class SceneManager : MonoBehaviour
    {

        public string next_scene = "";
        private AsyncOperation async;

        public void MoveToScene(string _name, bool _immediately)
        {
            bool isMapScene = _name == "MapScene";
            bool isMainMenuScene = _name == "MainMenuScene";
            // MapScene is served by MainMenuScene, opened on the current level's menu page, so
            // level 23 gives page 3; MainMenuScene itself sets page 0.
            if (isMapScene)
            {
                _name = "MainMenuScene";
                GameController.CurrentMenuNumber = GameController.CurrentLevelNumber / 10 + 1;
            }
            else if (isMainMenuScene)
            {
                GameController.CurrentMenuNumber = 0;
            }

            if (_immediately)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(_name);
                next_scene = "";
                return;
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
            next_scene = _name;
            // Level names lose their 11-character prefix, so Level_ccc3_7 gives 7.
            if (_name.Contains("evel"))
            {
                GameController.CurrentLevelNumber = int.Parse(_name.Remove(0, 11));
            }
        }

        public void StartLoading()
        {
            if (next_scene != "")
            {
                StartCoroutine(Load());
            }
        }

        private IEnumerator Load()
        {
            Debug.Log("LOAD " + next_scene);
            async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(next_scene);
            // Activation is held until ActivateScene, so Unity reports progress only up to 0.9 and
            // isDone stays false in the meantime.
            async.allowSceneActivation = false;

            yield return async;
        }

        public float GetLoadProgress()
        {
            // Returns -1 before any load has started.
            if (async == null)
            {
                return -1;
            }

            if (async.isDone)
            {
                return 1f;
            }
            return async.progress;
        }



        public void ActivateScene()
        {
            async.allowSceneActivation = true;
        }

        public static SceneManager Instance;

        void Awake()
        {


            // The first instance survives scene loads, and later copies destroy themselves.
            // Starting in a level scene takes the number from its third underscore-separated part,
            // so Level_ccc3_7 gives 7.
            if (Instance == null)
            {
                DontDestroyOnLoad(gameObject);
                Instance = this;
                var sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                if (sceneName.Contains("evel"))
                {
                    GameController.CurrentLevelNumber = int.Parse(sceneName.Split(new char[] { '_' })[2]);
                }
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }



        public string GetActiveSceneName()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }
    }
}
