// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: the object model on which the
// frame loop in Host.cs sends the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal SceneData m_Scene; // set on root objects only

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            Host.AddRoot(this, Host.TargetScene);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        // A bare object for clones, not yet placed in any scene.
        internal GameObject(string name, Type transformType)
        {
            m_Name = name;
            m_Transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(m_Transform);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public string tag
        {
            get => m_Tag;
            // Any string is accepted as a tag here, while Unity throws a UnityException when the
            // tag is not defined in the project's tag list.
            set => m_Tag = value;
        }

        /// <summary>
        /// An undefined tag simply gives false here, whereas Unity also logs an error that the tag
        /// is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        internal SceneData RootScene => m_Transform.root.m_GameObject.m_Scene;

        // Live = receives messages: active in the hierarchy of a loaded scene (not a prefab asset, not a scene being built).
        internal bool IsLive => !m_Destroyed && activeInHierarchy && Host.IsLiveScene(RootScene);

        public Scene scene
        {
            get
            {
                var data = RootScene;
                return data == null || data == Host.s_AssetScene ? default : new Scene(data);
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            Host.UpdateLiveness(this, wasLive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Host.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (var child in go.m_Transform.m_Children)
            {
                CollectInChildren(child.m_GameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            var all = GetComponentsInParent<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    foreach (var c in t.m_GameObject.m_Components)
                    {
                        if (c is T found)
                        {
                            list.Add(found);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public static GameObject Find(string name) => Host.FindGameObject(name);

        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Host.LiveGameObjects())
            {
                if (go.m_Tag == tag)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;       // Awake sent
        internal bool m_EnabledState; // OnEnable sent and OnDisable not yet
        internal bool m_Started;      // Start sent

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.m_Transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : m_Name;

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        // Hooks for the stand-in's own components (not messages): called when the component becomes
        // enabled on a live object, when it stops being so, and once a frame (Update phase) while it is.
        internal virtual void OnEngineEnable()
        {
        }

        internal virtual void OnEngineDisable()
        {
        }

        internal virtual void OnEngineUpdate()
        {
        }

        internal bool IsEnabledFlag => !(this is Behaviour b) || b.m_Enabled;

        internal bool IsLive => !m_Destroyed && IsEnabledFlag && m_GameObject.IsLive;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                Host.UpdateEnabled(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (m_Destroyed || !m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.m_Owner == this && c.m_Routine == routine);

        public void StopAllCoroutines() => Coroutine.StopWhere(c => c.m_Owner == this);
    }
}
