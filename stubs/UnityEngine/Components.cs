// Stand-in for Unity's built-in components and assets other than the core object model: Animator (parameters and
// current state kept as data, no state graph), AnimationClip, AudioSource (no sound device), Camera, Canvas,
// Collider2D, Renderer/SpriteRenderer, Material, Shader, Graphics, GUI, ParticleSystem, Font, Social.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    // Stable 32-bit FNV-1a hash of a name, used for Animator.StringToHash and Shader.PropertyToID.
    internal static class NameHash
    {
        internal static int Of(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "")
            {
                h = (h ^ c) * 16777619;
            }
            return (int)h;
        }
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        // There are no curves here: the length is whatever the data or a test gives.
        [field: SerializeField]
        public float length { get; set; }

        // Sampling would pose the object's properties from curves; there are none, so nothing changes.
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly int nameHash;
        private readonly float time;

        internal AnimatorStateInfo(int nameHash, float time, float length)
        {
            this.nameHash = nameHash;
            this.time = time;
            this.length = length;
        }

        public int shortNameHash => nameHash;
        public float length { get; }
        public float normalizedTime => length > 0f ? time / length : 0f;

        public bool IsName(string name) => Animator.StringToHash(name) == nameHash;
    }

    // Keeps the parameters and, per layer, the state set by Play and the time spent in it. Without a state graph
    // triggers do not move it to other states; they stay set until ResetTrigger.
    public class Animator : Behaviour
    {
        // The length reported for every state (there are no clips to measure).
        private const float StateLength = 1f;

        private class LayerState
        {
            public int nameHash;
            public float time;
        }

        [NonSerialized]
        private Dictionary<int, float> parameters;
        [NonSerialized]
        private Dictionary<int, LayerState> layers;

        [field: SerializeField]
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        [field: SerializeField]
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name) => NameHash.Of(name);

        private Dictionary<int, float> Parameters => parameters ??= new Dictionary<int, float>();

        private LayerState Layer(int layerIndex)
        {
            layers ??= new Dictionary<int, LayerState>();
            if (!layers.TryGetValue(layerIndex, out LayerState state))
            {
                state = new LayerState();
                layers[layerIndex] = state;
            }
            return state;
        }

        /// <summary>
        /// An unset or unknown parameter reads as 0 with no message, whereas Unity logs a warning
        /// that the parameter does not exist.
        /// </summary>
        private float Get(int id) => Parameters.TryGetValue(id, out float v) ? v : 0f;

        public void SetFloat(string name, float value) => Parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => Parameters[id] = value;
        public float GetFloat(string name) => Get(StringToHash(name));
        public float GetFloat(int id) => Get(id);
        public void SetBool(string name, bool value) => Parameters[StringToHash(name)] = value ? 1f : 0f;
        public void SetBool(int id, bool value) => Parameters[id] = value ? 1f : 0f;
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public bool GetBool(int id) => Get(id) != 0f;
        /// <summary>
        /// All parameter kinds share one float dictionary, so an integer above 2^24 loses precision
        /// (16777217 reads back as 16777216), and a value set as a bool can be read back as an
        /// integer (1). Unity keeps integers as integers.
        /// </summary>
        public void SetInteger(string name, int value) => Parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => Parameters[id] = value;
        public int GetInteger(string name) => (int)Get(StringToHash(name));
        public int GetInteger(int id) => (int)Get(id);
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName) => Play(stateName, -1);

        /// <summary>
        /// A layer of -1 always means layer 0 here; in Unity, -1 plays the first state with that
        /// name on any layer.
        /// </summary>
        public void Play(string stateName, int layer)
        {
            LayerState state = Layer(layer < 0 ? 0 : layer);
            state.nameHash = StringToHash(stateName);
            state.time = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState state = Layer(layerIndex);
            return new AnimatorStateInfo(state.nameHash, state.time, StateLength);
        }

        internal override void OnEngineUpdate() => Update(Time.deltaTime);

        // Advances the time of every layer's state by deltaTime * speed.
        public void Update(float deltaTime)
        {
            if (layers == null)
            {
                return;
            }
            foreach (LayerState state in layers.Values)
            {
                state.time += deltaTime * speed;
            }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [field: SerializeField]
        public AudioClip clip { get; set; }

        [field: SerializeField]
        public bool loop { get; set; }

        [field: SerializeField]
        public bool playOnAwake { get; set; } = true;

        [SerializeField]
        private float m_Volume = 1f;

        [NonSerialized]
        private bool paused;

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        // There is no sound device: a started clip plays until Stop or Pause.
        [field: NonSerialized]
        public bool isPlaying { get; private set; }

        internal override void OnEngineEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        public void Play()
        {
            isPlaying = clip != null;
            paused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
        }

        public void Pause()
        {
            // Pausing a paused source keeps it paused, so UnPause still resumes it.
            paused = paused || isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            if (paused)
            {
                isPlaying = true;
                paused = false;
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        [field: SerializeField]
        public float orthographicSize { get; set; } = 5f;

        [field: SerializeField]
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Nothing is drawn.
        public void Render()
        {
        }
    }

    public sealed class Canvas : Behaviour
    {
        [field: SerializeField]
        public int sortingOrder { get; set; }

        [field: SerializeField]
        public Camera worldCamera { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class PolygonCollider2D : Collider2D
    {
    }

    public class Renderer : Component
    {
        [field: SerializeField]
        public bool enabled { get; set; } = true;

        [field: SerializeField]
        public string sortingLayerName { get; set; } = "Default";

        [field: SerializeField]
        public int sortingOrder { get; set; }

        [NonSerialized]
        private MaterialPropertyBlock propertyBlock;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock ??= new MaterialPropertyBlock();
            propertyBlock.CopyFrom(properties);
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public sealed class SpriteRenderer : Renderer
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }

        [field: SerializeField]
        public Color color { get; set; } = Color.white;

        [field: SerializeField]
        public SpriteDrawMode drawMode { get; set; }

        [field: SerializeField]
        public Vector2 size { get; set; }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// The id is a stable hash of the name. In Unity the id of a property name can differ each
        /// time the game runs, so stored ids are not portable.
        /// </summary>
        public static int PropertyToID(string name) => NameHash.Of(name);
    }

    public class Material : Object
    {
        [NonSerialized]
        private Dictionary<string, float> floats;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => (floats ??= new Dictionary<string, float>())[name] = value;
        public float GetFloat(string name) => floats != null && floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
        public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null)
            {
                foreach (KeyValuePair<int, object> pair in other.values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }
    }

    // Nothing is drawn: blits and GUI calls change nothing.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static string TextArea(Rect position, string text) => text;
    }

    public sealed class ParticleSystem : Component
    {
        [field: NonSerialized]
        public bool isPlaying { get; private set; }

        /// <summary>
        /// A started system stays playing until Stop. In Unity, a system that does not loop stops
        /// by itself once its duration is over and its particles have died.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10
    }

    public class Font : Object
    {
    }

    // The local user of the platform's social service; nobody is signed in here, so its id is "0".
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public string id => "0";
        }

        public static ILocalUser localUser { get; } = new LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
    }
}
