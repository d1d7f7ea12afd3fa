// Stand-in for UnityEngine's Instantiate (engine not present): a deep clone of a hierarchy that re-points references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones as the engine's serializer would: each component is made by its constructor, then its serialized
    /// fields are copied (public non-readonly fields without [NonSerialized], and [SerializeField] ones).
    /// References to objects inside the cloned hierarchy are re-pointed to their copies; [Serializable] plain
    /// objects, arrays and List&lt;T&gt; are copied deeply; other engine objects (assets) are shared.
    /// </summary>
    internal static class Cloner
    {
        /// <summary>
        /// Clones in two passes. CloneObject walks the GameObject hierarchy, creating each
        /// GameObject, Transform and component and recording original-to-copy entries in one
        /// identity-keyed map. Clone then copies each component's serialized fields, so a reference
        /// to anything inside the hierarchy resolves through the map to its copy. An original with
        /// no GameObject is copied by its fields alone. SerializedFields and HoldsReferences cache
        /// their per-type reflection results in static dictionaries.
        /// </summary>
        const int MaxDepth = 10;

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            if ((object)sourceObject == null && original is Component component)
            {
                sourceObject = component.gameObject;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if ((object)sourceObject == null)
            {
                // A plain asset (ScriptableObject, Material ...): constructor, then serialized fields.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineHost.SendAssetMessage(copy, "Awake");
                    EngineHost.SendAssetMessage(copy, "OnEnable");
                }
                return copy;
            }

            bool asAsset = EngineHost.InPrefabScope || (parent != null && parent.gameObject.m_isAsset);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObject(sourceObject, null, asAsset, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                if (p.Key is Behaviour b)
                {
                    ((Behaviour)p.Value).m_enabled = b.m_enabled;
                }
                CopyFields(p.Key, p.Value, map, 0);
            }

            Transform src = sourceObject.transform;
            Transform rootTransform = root.transform;
            root.name = sourceObject.name + "(Clone)";
            if (parent != null)
            {
                rootTransform.m_parent = parent;
                parent.m_children.Add(rootTransform);
            }
            else if (!hasPose)
            {
                rootTransform.localPosition = src.position;
                rootTransform.localRotation = src.rotation;
            }
            if (hasPose)
            {
                rootTransform.position = position;
                rootTransform.rotation = rotation;
            }
            if (!asAsset)
            {
                EngineHost.RefreshTree(root);
            }
            return (Object)map[original];
        }

        static GameObject CloneObject(GameObject source, Transform parent, bool asAsset, Dictionary<object, object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            Transform t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            t.CopyPoseFrom(source.transform);
            GameObject go = new GameObject(source.name, t, asAsset);
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            go.m_activeSelf = source.m_activeSelf;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            map[source] = go;
            map[source.transform] = t;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.m_children)
            {
                CloneObject(child.gameObject, t, asAsset, map, pairs);
            }
            return go;
        }

        /// <summary>Serialized instance fields of a type and its bases, down to (not into) the stand-in's base classes.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result))
            {
                return result;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && !IsStopType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (IsSerializableType(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            s_fields[type] = result;
            return result;
        }

        static bool IsStopType(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            // Any struct that is not generic counts as serializable in this stub, whereas Unity
            // serializes only its own structs and those marked [Serializable].
            if (t.IsValueType)
            {
                return !t.IsGenericType;
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly;
        }

        static bool IsSerializableElement(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
        }

        static readonly Dictionary<Type, bool> s_holdsReferences = new Dictionary<Type, bool>();

        /// <summary>True for a struct with a reference-type field somewhere inside (Vector3, Color ... hold none).</summary>
        static bool HoldsReferences(Type t)
        {
            bool result;
            if (s_holdsReferences.TryGetValue(t, out result))
            {
                return result;
            }
            s_holdsReferences[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && HoldsReferences(ft)))
                {
                    result = true;
                    break;
                }
            }
            s_holdsReferences[t] = result;
            return result;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
            }
        }

        static object CopyValue(object value, Type declared, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the copy in this stub, whereas Unity's serializer fills a
            // null field of a [Serializable] plain class with a new instance.
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (value is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            if (value is Array array)
            {
                Type element = t.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, element, map, depth + 1));
                }
                return list;
            }
            if (t.IsValueType && !HoldsReferences(t))
            {
                return value;
            }
            if (t.IsValueType)
            {
                // A struct: copied by value, its reference fields re-pointed (the box is modified in place).
                object box = value;
                CopyFields(value, box, map, depth + 1);
                return box;
            }
            if (!IsSerializableType(t))
            {
                return null;
            }
            // The copy takes the value's runtime type, so a field declared as a base class keeps a
            // derived instance in this stub; Unity's serializer, without [SerializeReference],
            // stores such a field as its declared type.
            object instance = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }
}
