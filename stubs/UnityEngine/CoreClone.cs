// Stand-in for Unity's Object.Instantiate: a deep copy of a GameObject tree with its components' serialized
// fields (public or [SerializeField], not [NonSerialized]; in the stand-in's own components every field), where
// references to objects inside the copied tree point to their copies. Non-serializable values (delegates,
// dictionaries, plain classes) are not copied: the copy keeps what its constructor gave it, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Host
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null)
            {
                return CloneAsset(original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcGo, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, pair.Value, map, 0);
                }
            }
            root.m_Name = srcGo.m_Name + "(Clone)";
            var srcT = srcGo.m_Transform;
            var t = root.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                root.m_Scene = null;
            }
            else
            {
                AddRoot(root, TargetScene);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = srcT.position;
                t.rotation = srcT.rotation;
            }
            if (root.IsLive)
            {
                ActivateTree(root);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.m_Transform.GetType()) { m_ActiveSelf = src.m_ActiveSelf, m_Tag = src.m_Tag };
            s_AllGameObjects.Add(go);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            CopyTransform(src.m_Transform, go.m_Transform);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var childCopy = CloneTree(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        private static void CopyTransform(Transform src, Transform dst)
        {
            dst.m_LocalPosition = src.m_LocalPosition;
            dst.m_LocalRotation = src.m_LocalRotation;
            dst.m_LocalScale = src.m_LocalScale;
            if (src is RectTransform s && dst is RectTransform d)
            {
                d.m_AnchorMin = s.m_AnchorMin;
                d.m_AnchorMax = s.m_AnchorMax;
                d.m_Pivot = s.m_Pivot;
                d.m_SizeDelta = s.m_SizeDelta;
                d.m_AnchoredPosition = s.m_AnchoredPosition;
            }
        }

        // ScriptableObjects get their serialized fields copied (then Awake/OnEnable); other assets a plain copy.
        private static Object CloneAsset(Object original)
        {
            if (original is ScriptableObject)
            {
                var so = ScriptableObject.CreateSilently(original.GetType());
                CopyFields(original, so, new Dictionary<Object, Object>(), 0);
                so.m_Name = original.m_Name + "(Clone)";
                ScriptableObject.Awaken(so);
                return so;
            }
            var copy = original.CloneMemberwise();
            copy.m_Name = original.m_Name + "(Clone)";
            return copy;
        }

        private static bool IsCoreType(Type t)
            => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
               || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ValueType);

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
            {
                return false;
            }
            return f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f) && TryCloneValue(f.GetValue(src), f.FieldType, map, depth, out var value))
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        // What Unity would serialize: objects, primitives, strings, enums, structs, arrays and lists of these,
        // and [Serializable] classes of the game or the engine.
        private static bool IsSerializableType(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            // An array or List of arrays or Lists passes here, because only the element type is
            // checked. Unity serializes neither nested containers nor multidimensional arrays, so
            // it leaves such fields out of the copy.
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            // Every struct counts as serializable here. Unity serializes only its own built-in
            // structs and structs marked [Serializable].
            if (t.IsValueType)
            {
                return true;
            }
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
                   && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        private static bool TryCloneValue(object value, Type declared, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (!IsSerializableType(declared) || depth > 10)
            {
                return false;
            }
            // A null value stays null here, even for a field or list entry of a [Serializable]
            // class type. Unity's serializer instead gives such a field a new default instance of
            // that class in the copy.
            if (value == null)
            {
                return true;
            }
            var type = value.GetType();
            if (value is Object o)
            {
                result = map.TryGetValue(o, out var copy) ? copy : o;
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return true;
            }
            if (value is Array array)
            {
                var element = type.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCloneValue(array.GetValue(i), element, map, depth + 1, out var item);
                    copy.SetValue(item, i);
                }
                result = copy;
                return true;
            }
            if (value is IList list)
            {
                var element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var entry in list)
                {
                    TryCloneValue(entry, element, map, depth + 1, out var item);
                    copy.Add(item);
                }
                result = copy;
                return true;
            }
            if (type.IsValueType)
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var fieldValue = f.GetValue(value);
                    f.SetValue(copy, TryCloneValue(fieldValue, f.FieldType, map, depth + 1, out var item) ? item : fieldValue);
                }
                result = copy;
                return true;
            }
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            var instance = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, instance, map, depth + 1);
            result = instance;
            return true;
        }
    }
}
