// The stand-in's own host API (Unity has no such class: this is the player loop's part) and the engine core
// behind the object model: scenes, lifecycle messages, the frame loop, Destroy, Instantiate and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Host
    {
        internal static SceneData s_ActiveScene;
        internal static SceneData s_DontDestroyScene;
        internal static SceneData s_AssetScene;   // prefabs: no messages, not found by Find*
        internal static SceneData s_BuildingScene; // a scene whose builder runs: its Awakes wait for the end
        private static bool s_NoSceneLoadedYet;   // objects made before the first load join the first scene
        internal static readonly HashSet<GameObject> s_AllGameObjects = new HashSet<GameObject>();
        private static readonly List<Component> s_StartQueue = new List<Component>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<(string name, AsyncOperation op)> s_SceneRequests = new List<(string, AsyncOperation)>();
        private static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Messages = new Dictionary<(Type, string, int), MethodInfo>();
        internal static bool s_InFrame;
        private static bool s_LoadingScene;
        private static bool s_QuitPending;

        public static bool QuitRequested { get; private set; }

        // A development build (Debug.isDebugBuild): only tests set it; Reset turns it off.
        public static bool DebugBuild { get; set; }

        public static readonly List<string> OpenedUrls = new List<string>();

        static Host() => NewWorld();

        private static void NewWorld()
        {
            s_ActiveScene = new SceneData("");
            s_DontDestroyScene = new SceneData("DontDestroyOnLoad");
            s_AssetScene = new SceneData("") { m_Loaded = false };
            s_BuildingScene = null;
            s_NoSceneLoadedYet = true;
        }

        // A clean world: every object gone (without messages), no scenes, registrations, coroutines, input,
        // time or quit request; settings re-read from the environment.
        public static void Reset(string persistentDataPath = null)
        {
            foreach (var go in s_AllGameObjects)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_AllGameObjects.Clear();
            NewWorld();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_SceneRequests.Clear();
            s_SceneBuilders.Clear();
            Coroutine.s_All.Clear();
            Resources.ClearCache();
            Input.Reset();
            Time.Reset();
            Screen.Reset();
            s_InFrame = false;
            s_LoadingScene = false;
            s_QuitPending = false;
            QuitRequested = false;
            DebugBuild = false;
            OpenedUrls.Clear();
            AppSettings.Load(persistentDataPath);
            SceneManager.ClearHandlers();
            Application.ClearLogHandlers();
        }

        // Runs the static methods of asm marked [RuntimeInitializeOnLoadMethod] with this load type.
        public static void RunInitializers(Assembly asm, RuntimeInitializeLoadType when)
        {
            // Nothing here runs these on its own. The caller picks the assembly and the load type
            // for each call, whereas Unity finds and invokes such methods by itself at startup and
            // around the first scene load.
            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = Array.FindAll(e.Types, t => t != null);
            }
            foreach (var type in types)
            {
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr == null || attr.loadType != when || m.GetParameters().Length != 0)
                    {
                        continue;
                    }
                    try
                    {
                        m.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
            }
        }

        public static void RegisterScene(string name, Action build) => s_SceneBuilders[name] = build;

        // Resources.Load(resourcePath) returns it. A GameObject (or a Component's GameObject) becomes a prefab:
        // out of its scene, no more messages, not found by Find*.
        public static void RegisterPrefab(string resourcePath, Object prefab)
        {
            Resources.s_Prefabs[Resources.Normalize(resourcePath)] = prefab;
            var go = prefab as GameObject ?? (prefab as Component)?.m_GameObject;
            if (go != null)
            {
                MoveRoot(go.m_Transform.root.m_GameObject, s_AssetScene);
            }
        }

        // A new GameObject that is a prefab from the start: what is added to it or parented under it gets no messages.
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            MoveRoot(go, s_AssetScene);
            return go;
        }

        // Input for the next frame only: the key is held in that frame (GetKeyDown, GetKey) and released
        // in the one after (GetKeyUp). The same for a mouse button and for touches.
        public static void PressKey(KeyCode key) => Input.s_PendingKeys.Add(key);

        public static void PressMouseButton(int button) => Input.s_PendingButtons.Add(button);

        public static void AddTouch(Vector2 position, TouchPhase phase)
            => Input.s_PendingTouches.Add(new Touch { fingerId = Input.s_PendingTouches.Count, position = position, phase = phase });

        // Runs frames until Application.Quit was called or maxFrames have run; returns the number run.
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !QuitRequested)
            {
                Frame();
                n++;
            }
            return n;
        }

        // One frame: Starts, FixedUpdate, Update, coroutines, LateUpdate, destroys, a pending scene load, time.
        public static void Frame()
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("Host.Frame called from inside a frame");
            }
            s_InFrame = true;
            try
            {
                Input.BeginFrame();
                RunStarts();
                // Each frame adds a fixed 1/60 s of scaled time rather than Unity's measured frame
                // time, so the count of FixedUpdates per frame is exact. At timeScale 1 there is
                // one per frame (frame 1: fixed 0 ≤ time 0; frame 2: fixed 1/60 ≤ time 1/60). At
                // timeScale 2 there are two per frame after the first. At 0 there are none after
                // the first frame.
                while (Time.s_FixedTime <= Time.s_Time + 1e-9)
                {
                    Time.s_InFixedUpdate = true;
                    try
                    {
                        Broadcast("FixedUpdate", false);
                    }
                    finally
                    {
                        Time.s_InFixedUpdate = false;
                    }
                    Time.s_FixedTime += Time.Step;
                }
                Broadcast("Update", true);
                Coroutine.ResumeAll();
                Broadcast("LateUpdate", false);
                FlushDestroys();
                ProcessSceneRequests(false);
                FlushDestroys();
                if (s_QuitPending)
                {
                    Quit();
                }
                Time.Advance();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Calls a message method (public or not) found on the most-derived type first, then its base classes.
        public static bool SendMessageTo(Component c, string method, params object[] args) => SendMessage(c, method, args);

        internal static bool SendMessage(Object target, string method, params object[] args) => Invoke(target, method, args, out _);

        private static bool Invoke(Object target, string method, object[] args, out object result)
        {
            result = null;
            args = args ?? new object[0];
            var type = target.GetType();
            var key = (type, method, args.Length);
            if (!s_Messages.TryGetValue(key, out var mi))
            {
                for (var t = type; mi == null && t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == method && !m.IsGenericMethodDefinition && m.GetParameters().Length == args.Length)
                        {
                            mi = m;
                            break;
                        }
                    }
                }
                s_Messages[key] = mi;
            }
            if (mi == null)
            {
                return false;
            }
            try
            {
                result = mi.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        private static void Hook(Action hook)
        {
            try
            {
                hook();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var c in batch)
                {
                    if (c.m_Started || !c.IsLive || IsPendingDestroy(c))
                    {
                        continue;
                    }
                    c.m_Started = true;
                    if (Invoke(c, "Start", null, out var result) && result is IEnumerator routine)
                    {
                        ((MonoBehaviour)c).StartCoroutine(routine);
                    }
                }
            }
        }

        private static bool IsPendingDestroy(Component c)
        {
            if (c.m_DestroyPending)
            {
                return true;
            }
            for (var t = c.m_GameObject.m_Transform; t != null; t = t.m_Parent)
            {
                if (t.m_GameObject.m_DestroyPending)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Broadcast(string message, bool engineUpdate)
        {
            foreach (var c in LiveComponents())
            {
                if (!c.IsLive)
                {
                    continue;
                }
                if (c is MonoBehaviour && c.m_Started)
                {
                    SendMessage(c, message);
                }
                if (engineUpdate && c.m_EnabledState && c.IsLive)
                {
                    Hook(c.OnEngineUpdate);
                }
            }
        }

        // ---- scenes and queries ----

        internal static SceneData TargetScene => s_BuildingScene ?? s_ActiveScene;

        internal static bool IsLiveScene(SceneData data)
            => data != null && data != s_BuildingScene && (data == s_ActiveScene || data == s_DontDestroyScene);

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            scene.m_Roots.Add(go);
            s_AllGameObjects.Add(go);
        }

        internal static List<GameObject> RootList(Transform t) => t.m_GameObject.m_Scene?.m_Roots;

        private static void MoveRoot(GameObject root, SceneData scene)
        {
            if (root.m_Scene == scene)
            {
                return;
            }
            bool wasLive = root.IsLive;
            root.m_Scene?.m_Roots.Remove(root);
            root.m_Scene = scene;
            scene.m_Roots.Add(root);
            UpdateLiveness(root, wasLive);
        }

        private static IEnumerable<SceneData> LiveScenes()
        {
            yield return s_DontDestroyScene;
            if (s_ActiveScene != s_BuildingScene)
            {
                yield return s_ActiveScene;
            }
        }

        internal static List<GameObject> LiveGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var scene in LiveScenes())
            {
                foreach (var root in scene.m_Roots)
                {
                    CollectActive(root, list);
                }
            }
            return list;
        }

        private static void CollectActive(GameObject go, List<GameObject> list)
        {
            if (!go.m_ActiveSelf)
            {
                return;
            }
            list.Add(go);
            foreach (var child in go.m_Transform.m_Children)
            {
                CollectActive(child.m_GameObject, list);
            }
        }

        internal static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (var go in LiveGameObjects())
            {
                list.AddRange(go.m_Components);
            }
            return list;
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            if (type == typeof(GameObject))
            {
                return LiveGameObjects();
            }
            return LiveComponents().FindAll(type.IsInstanceOfType);
        }

        // An active object by name, or by path "a/b" ("/a/b": a must be a root).
        internal static GameObject FindGameObject(string name)
        {
            if (!name.Contains("/"))
            {
                return LiveGameObjects().Find(go => go.name == name);
            }
            bool rootOnly = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in LiveGameObjects())
            {
                if (go.name != parts[0] || rootOnly && go.m_Transform.m_Parent != null)
                {
                    continue;
                }
                var t = go.m_Transform.Find(parts[1]);
                if (t != null && t.m_GameObject.activeInHierarchy)
                {
                    return t.m_GameObject;
                }
            }
            return null;
        }

        // ---- lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (go.m_Destroyed)
            {
                Debug.LogError("AddComponent on a destroyed GameObject");
                return null;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type.FullName);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type == typeof(RectTransform) && !(go.m_Transform is RectTransform) ? ToRectTransform(go) : go.m_Transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && go.GetComponent(needed) == null)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (go.IsLive)
            {
                ActivateComponent(c);
            }
            return c;
        }

        private static RectTransform ToRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform { m_GameObject = go, m_Parent = old.m_Parent, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            rt.SetLocalPosition(old.m_LocalPosition);
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            }
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        private static void ActivateComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour)
                {
                    SendMessage(c, "Awake");
                }
            }
            if (c.m_EnabledState || !c.IsLive)
            {
                return;
            }
            c.m_EnabledState = true;
            if (c is MonoBehaviour)
            {
                SendMessage(c, "OnEnable");
                if (!c.m_Started)
                {
                    s_StartQueue.Add(c);
                }
            }
            Hook(c.OnEngineEnable);
        }

        private static void DeactivateComponent(Component c)
        {
            if (!c.m_EnabledState)
            {
                return;
            }
            c.m_EnabledState = false;
            if (c is MonoBehaviour)
            {
                SendMessage(c, "OnDisable");
            }
            Hook(c.OnEngineDisable);
        }

        private static void ActivateTree(GameObject go)
        {
            if (!go.IsLive)
            {
                return;
            }
            foreach (var c in go.m_Components.ToArray())
            {
                if (go.IsLive)
                {
                    ActivateComponent(c);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                ActivateTree(child.m_GameObject);
            }
        }

        // The subtree of go stopped being live: OnDisable where OnEnable was sent, and its coroutines end.
        private static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                DeactivateComponent(c);
                if (c is MonoBehaviour)
                {
                    Coroutine.StopWhere(co => co.m_Owner == c);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    DeactivateTree(child.m_GameObject); // inactive children were not live before either
                }
            }
        }

        internal static void UpdateLiveness(GameObject go, bool wasLive)
        {
            bool live = go.IsLive;
            if (live && !wasLive)
            {
                ActivateTree(go);
            }
            else if (wasLive && !live)
            {
                DeactivateTree(go);
            }
        }

        internal static void UpdateEnabled(Behaviour b)
        {
            if (b.m_Destroyed || !b.m_GameObject.IsLive)
            {
                return;
            }
            if (b.m_Enabled)
            {
                ActivateComponent(b);
            }
            else
            {
                DeactivateComponent(b);
            }
        }

        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            if (parent == t.m_Parent)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(t))
            {
                Debug.LogError("SetParent: the new parent is a child of the object");
                return;
            }
            var go = t.m_GameObject;
            bool wasLive = go.IsLive;
            var position = t.position;
            var rotation = t.rotation;
            var scale = t.lossyScale;
            var scene = go.RootScene;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
            }
            else
            {
                scene?.m_Roots.Remove(go);
                go.m_Scene = null;
            }
            t.m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(t);
            }
            else if (scene != null)
            {
                go.m_Scene = scene;
                scene.m_Roots.Add(go);
            }
            if (worldPositionStays)
            {
                t.position = position;
                t.rotation = rotation;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                t.m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            UpdateLiveness(go, wasLive);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal static void MoveToDontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null || go.m_Destroyed)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != s_AssetScene)
            {
                MoveRoot(go, s_DontDestroyScene);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!obj || obj.m_DestroyPending)
            {
                return;
            }
            obj.m_DestroyPending = true;
            s_DestroyQueue.Add(obj);
        }

        private static void FlushDestroys()
        {
            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                DestroyNow(s_DestroyQueue[i]);
            }
            s_DestroyQueue.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_Dying)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                obj.m_DestroyPending = false;
                return;
            }
            obj.m_Dying = true;
            switch (obj)
            {
                case GameObject go:
                    bool live = go.IsLive;
                    MarkDying(go);
                    if (live)
                    {
                        DeactivateTree(go);
                    }
                    SendOnDestroy(go);
                    if (go.m_Transform.m_Parent != null)
                    {
                        go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                    }
                    else
                    {
                        go.m_Scene?.m_Roots.Remove(go);
                    }
                    MarkDestroyed(go);
                    break;
                case Component c:
                    DeactivateComponent(c);
                    if (c.m_Awoken && c is MonoBehaviour)
                    {
                        SendMessage(c, "OnDestroy");
                    }
                    Coroutine.StopWhere(co => co.m_Owner == c);
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void MarkDying(GameObject go)
        {
            go.m_Dying = true;
            foreach (var child in go.m_Transform.m_Children)
            {
                MarkDying(child.m_GameObject);
            }
        }

        private static void SendOnDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && c is MonoBehaviour)
                {
                    SendMessage(c, "OnDestroy");
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                SendOnDestroy(child.m_GameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            s_AllGameObjects.Remove(go);
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour)
                {
                    Coroutine.StopWhere(co => co.m_Owner == c);
                }
            }
            foreach (var child in go.m_Transform.m_Children)
            {
                MarkDestroyed(child.m_GameObject);
            }
        }

        // ---- scene loading ----

        internal static void RequestSceneLoad(string name, AsyncOperation op)
        {
            s_SceneRequests.Add((name, op));
            // Outside a frame, a load without an AsyncOperation runs at once, before this returns.
            // Unity's SceneManager.LoadScene never loads immediately and completes in the next
            // frame.
            if (!s_InFrame && !s_LoadingScene && op == null)
            {
                ProcessSceneRequests(true);
            }
        }

        private static void ProcessSceneRequests(bool syncOnly)
        {
            foreach (var request in s_SceneRequests.ToArray())
            {
                var op = request.op;
                if (op != null)
                {
                    if (syncOnly)
                    {
                        continue;
                    }
                    // Progress jumps straight to 0.9 the first time a frame handles the request.
                    // Unity reports gradual load progress before reaching 0.9.
                    op.m_Progress = Math.Max(op.m_Progress, 0.9f);
                    if (!op.allowSceneActivation)
                    {
                        continue;
                    }
                }
                s_SceneRequests.Remove(request);
                LoadNow(request.name);
                op?.Complete();
            }
        }

        private static void LoadNow(string name)
        {
            s_LoadingScene = true;
            try
            {
                var old = s_ActiveScene;
                var carried = new List<GameObject>();
                if (s_NoSceneLoadedYet)
                {
                    carried.AddRange(old.m_Roots); // made before any scene (e.g. BeforeSceneLoad initializers)
                    s_NoSceneLoadedYet = false;
                }
                else
                {
                    foreach (var root in old.m_Roots.ToArray())
                    {
                        DestroyNow(root);
                    }
                }
                old.m_Loaded = false;
                var scene = new SceneData(name);
                s_ActiveScene = scene;
                if (s_SceneBuilders.TryGetValue(name, out var build))
                {
                    s_BuildingScene = scene;
                    try
                    {
                        build();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    finally
                    {
                        s_BuildingScene = null;
                    }
                }
                foreach (var go in carried)
                {
                    go.m_Scene = scene;
                }
                scene.m_Roots.InsertRange(0, carried);
                foreach (var root in scene.m_Roots.ToArray())
                {
                    ActivateTree(root);
                }
                try
                {
                    SceneManager.RaiseSceneLoaded(new Scene(scene));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            finally
            {
                s_LoadingScene = false;
            }
        }

        // ---- quit ----

        internal static void RequestQuit()
        {
            if (s_InFrame)
            {
                s_QuitPending = true;
            }
            else
            {
                Quit();
            }
        }

        private static void Quit()
        {
            s_QuitPending = false;
            if (QuitRequested)
            {
                return;
            }
            foreach (var c in LiveComponents())
            {
                if (c is MonoBehaviour && c.IsLive)
                {
                    SendMessage(c, "OnApplicationQuit");
                }
            }
            // Objects stay live after OnApplicationQuit here. Unity goes on to disable and destroy
            // them on quit, sending OnDisable and OnDestroy.
            QuitRequested = true;
        }
    }
}
