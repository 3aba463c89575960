// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode). Scenes are named; their
// content is whatever the builder registered with Host.RegisterScene makes (an empty scene otherwise).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // A scene's contents: its root objects in order.
    internal sealed class SceneData
    {
        private static int s_NextHandle;

        internal readonly string m_Name;
        internal readonly int m_Handle = ++s_NextHandle;
        internal readonly List<GameObject> m_Roots = new List<GameObject>();
        internal bool m_Loaded = true;

        internal SceneData(string name)
        {
            m_Name = name;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name => m_Data?.m_Name;

        public int handle => m_Data?.m_Handle ?? 0;

        public bool isLoaded => m_Data != null && m_Data.m_Loaded;

        public bool IsValid() => m_Data != null;

        public GameObject[] GetRootGameObjects() => m_Data == null || !m_Data.m_Loaded ? new GameObject[0] : m_Data.m_Roots.ToArray();

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Data == rhs.m_Data;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Data != rhs.m_Data;

        public override bool Equals(object other) => other is Scene s && s.m_Data == m_Data;

        public override int GetHashCode() => handle;
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void ClearHandlers() => sceneLoaded = null;

        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        public static Scene GetActiveScene() => new Scene(Host.s_ActiveScene);

        // Takes effect at the end of the current frame (at once when called outside a frame).
        public static void LoadScene(string sceneName) => Host.RequestSceneLoad(sceneName, null);

        // Progress reaches 0.9 at the end of the frame; the scene is loaded at the end of the first frame in
        // which allowSceneActivation is true, then isDone.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { m_SceneName = sceneName };
            Host.RequestSceneLoad(sceneName, op);
            return op;
        }
    }
}
