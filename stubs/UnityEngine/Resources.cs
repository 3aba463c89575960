// Stand-in for UnityEngine.Resources over the game's data folder (GAME_DATA_PATH): a prefab registered with
// Host.RegisterPrefab first; a TextAsset from the file path.* (any extension); a ScriptableObject from path.json
// (its serialized fields by name); other assets (Sprite, Texture, AudioClip...) as blank placeholders named after
// the path, when a file path.* exists. Paths are matched without regard to case. Loaded assets are cached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<(string, Type), Object> s_Placeholders = new Dictionary<(string, Type), Object>();

        internal static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        internal static void ClearCache()
        {
            s_Prefabs.Clear();
            s_Cache.Clear();
            s_Placeholders.Clear();
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            var norm = Normalize(path);
            if (s_Prefabs.TryGetValue(norm, out var prefab))
            {
                var match = Match(prefab, systemTypeInstance);
                if (match != null)
                {
                    return match;
                }
            }
            var key = (norm.ToLowerInvariant(), systemTypeInstance);
            if (s_Cache.TryGetValue(key, out var cached) && cached)
            {
                return cached;
            }
            var files = FindFiles(norm);
            if (files.Count == 0)
            {
                return null;
            }
            var name = LastSegment(norm);
            Object asset;
            // Any requested type that a TextAsset can be assigned to lands here, so Load(path,
            // typeof(Object)) gives the file's bytes as a TextAsset whatever the file is. Unity
            // instead returns the asset stored at the path, for example a Texture2D for an image.
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(files[0])) { m_Name = name };
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                var json = files.Find(f => string.Equals(Path.GetExtension(f), ".json", StringComparison.OrdinalIgnoreCase));
                // The object is built as exactly the requested type, so an abstract base type
                // gives null here. Unity returns the stored asset whatever its concrete subclass.
                return json == null || systemTypeInstance.IsAbstract ? null : LoadJson(systemTypeInstance, json, name, key);
            }
            else if (typeof(GameObject).IsAssignableFrom(systemTypeInstance) || typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return null; // prefabs are engine assets: only registered ones exist
            }
            else
            {
                asset = Placeholder(systemTypeInstance, name, files[0]);
            }
            if (asset != null)
            {
                s_Cache[key] = asset;
            }
            return asset;
        }

        /// <summary>
        /// The path is only treated as a folder: its direct files and registered prefabs directly
        /// under it are loaded one per name, and a path naming a single file gives an empty array
        /// (unless a folder of that name exists). Unity returns that asset in this case.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Normalize(path);
            var names = new SortedSet<string>(StringComparer.Ordinal);
            var dir = ResolveDirectory(folder);
            if (dir != null)
            {
                foreach (var file in Directory.GetFiles(dir))
                {
                    if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    {
                        names.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            foreach (var registered in s_Prefabs.Keys)
            {
                int slash = registered.LastIndexOf('/');
                if (string.Equals(slash < 0 ? "" : registered.Substring(0, slash), folder, StringComparison.OrdinalIgnoreCase))
                {
                    names.Add(registered.Substring(slash + 1));
                }
            }
            var list = new List<T>();
            foreach (var name in names)
            {
                if (Load(folder.Length == 0 ? name : folder + "/" + name, typeof(T)) is T asset)
                {
                    list.Add(asset);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Here the asset is only dropped from the cache, so the next Load of its path builds a new
        /// object while the given one stays as it was. Unity frees the asset's memory instead.
        /// Registered prefabs and reference placeholders are left untouched.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(s_Cache))
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    s_Cache.Remove(pair.Key);
                }
            }
        }

        private static Object Match(Object obj, Type type)
        {
            if (type.IsInstanceOfType(obj))
            {
                return obj;
            }
            if (obj is GameObject go)
            {
                return go.GetComponent(type);
            }
            return obj is Component c && type == typeof(GameObject) ? c.gameObject : null;
        }

        private static string LastSegment(string path) => path.Substring(path.LastIndexOf('/') + 1);

        private static string ResolveDirectory(string folder)
        {
            var dir = AppSettings.s_DataPath;
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (var part in folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                {
                    return null;
                }
                dir = next;
            }
            return dir;
        }

        // The files path.* (any extension), sorted.
        private static List<string> FindFiles(string path)
        {
            int slash = path.LastIndexOf('/');
            var dir = ResolveDirectory(slash < 0 ? "" : path.Substring(0, slash));
            var name = path.Substring(slash + 1);
            var files = new List<string>();
            if (dir != null)
            {
                foreach (var file in Directory.GetFiles(dir))
                {
                    if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    {
                        files.Add(file);
                    }
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        // A blank asset of the type (a Texture2D for Texture); images get their size from the file header.
        private static Object Placeholder(Type type, string name, string file)
        {
            if (type == typeof(Texture) || type == typeof(Object))
            {
                type = typeof(Texture2D);
            }
            if (type.IsAbstract)
            {
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.m_Name = name;
            if (asset is Texture2D texture && file != null)
            {
                texture.LoadImage(File.ReadAllBytes(file));
            }
            if (asset is Sprite sprite)
            {
                var tex = (Texture2D)Placeholder(typeof(Texture2D), name, file);
                sprite.m_Texture = tex;
                sprite.m_Rect = new Rect(0, 0, tex.width, tex.height);
                sprite.m_Pivot = new Vector2(0.5f, 0.5f);
            }
            return asset;
        }

        // ---- ScriptableObjects from JSON ----

        private static ScriptableObject LoadJson(Type type, string file, string name, (string, Type) key)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                Debug.LogError("Resources: " + file + ": invalid JSON: " + e.Message);
                return null;
            }
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                Debug.LogError("Resources: " + file + ": a JSON object is expected");
                return null;
            }
            var so = ScriptableObject.CreateSilently(type);
            so.m_Name = name;
            s_Cache[key] = so; // before the fields, so that references back to it find it
            Fill(so, doc.RootElement, file);
            ScriptableObject.Awaken(so);
            return so;
        }

        private static void Fill(object target, JsonElement json, string file)
        {
            var fields = new Dictionary<string, FieldInfo>();
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!fields.ContainsKey(f.Name) && (Host.IsSerialized(f) || t.IsValueType && f.IsPublic && !f.IsInitOnly))
                    {
                        fields[f.Name] = f;
                    }
                }
            }
            foreach (var property in json.EnumerateObject())
            {
                if (!fields.TryGetValue(property.Name, out var field))
                {
                    Debug.LogError("Resources: " + file + ": " + target.GetType().Name + " has no serialized field '" + property.Name + "'");
                    continue;
                }
                field.SetValue(target, Read(property.Value, field.FieldType, file));
            }
        }

        private static object Read(JsonElement e, Type type, string file)
        {
            try
            {
                if (e.ValueKind == JsonValueKind.Null)
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return Reference(e.GetString(), type, file);
                }
                if (type == typeof(string))
                {
                    return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                }
                if (type == typeof(bool))
                {
                    return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
                }
                if (type.IsEnum)
                {
                    return e.ValueKind == JsonValueKind.Number
                        ? Enum.ToObject(type, e.GetInt64())
                        : Enum.Parse(type, e.GetString().Replace('|', ','), true);
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    var text = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                    return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                }
                if (type.IsArray)
                {
                    var element = type.GetElementType();
                    var array = Array.CreateInstance(element, e.GetArrayLength());
                    int i = 0;
                    foreach (var item in e.EnumerateArray())
                    {
                        array.SetValue(Read(item, element, file), i++);
                    }
                    return array;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var element = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in e.EnumerateArray())
                    {
                        list.Add(Read(item, element, file));
                    }
                    return list;
                }
                if (e.ValueKind == JsonValueKind.Object && (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false)))
                {
                    var value = Activator.CreateInstance(type, true);
                    Fill(value, e, file);
                    return value;
                }
                Debug.LogError("Resources: " + file + ": cannot read " + e.ValueKind + " as " + type.Name);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                Debug.LogError("Resources: " + file + ": cannot read " + e.GetRawText() + " as " + type.Name + ": " + ex.Message);
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        // A reference to another asset, given by its path: a ScriptableObject is loaded from there; a GameObject or
        // Component is the registered prefab (else an empty prefab with that component); anything else is that
        // asset, or a placeholder named after the path when there is no such file.
        private static Object Reference(string path, Type type, string file)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var norm = Normalize(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = Load(norm, type);
                if (so == null)
                {
                    Debug.LogError("Resources: " + file + ": no " + type.Name + " at '" + path + "'");
                }
                return so;
            }
            var loaded = Load(norm, type);
            if (loaded != null)
            {
                return loaded;
            }
            var key = (norm.ToLowerInvariant(), type);
            if (s_Placeholders.TryGetValue(key, out var placeholder) && placeholder)
            {
                return placeholder;
            }
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                var go = Host.NewPrefab(LastSegment(norm));
                placeholder = type == typeof(GameObject) ? go : type.IsAbstract ? null : go.AddComponent(type);
            }
            else
            {
                placeholder = Placeholder(type, LastSegment(norm), null);
            }
            s_Placeholders[key] = placeholder;
            return placeholder;
        }
    }
}
