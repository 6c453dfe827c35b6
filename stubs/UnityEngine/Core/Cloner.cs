// Stand-in for Unity's Instantiate: copies a game object with its children and components the way Unity's
// serializer does (serialized fields copied, references inside the copied hierarchy pointed at the copies),
// then runs Awake and OnEnable on the copy when it is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Clone first walks the hierarchy, building the copies and a map from each original game
    /// object and component to its copy. Only after that map is complete does it copy the fields of
    /// non-Transform components, so that a reference to anything inside the hierarchy can be
    /// swapped for its copy. Transforms carry only their local pose, plus the layout values for
    /// RectTransforms. The copy is parented and placed afterwards, and Awake runs only when the
    /// result is active.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneObject(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null)
            {
                Vector3 localPos = t.m_LocalPosition;
                Quaternion localRot = t.m_LocalRotation;
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldSpace)
                {
                    t.position = localPos;
                    t.rotation = localRot;
                }
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (clone.activeInHierarchy) Awaken(clone);
            return original is Component ? map[original] : clone;
        }

        private static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray()) EngineLoop.Awaken(c);
            foreach (Transform child in go.transform.m_Children.ToArray()) Awaken(child.gameObject);
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, false);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Transform st)
                {
                    Transform ct = (Transform)copy;
                    ct.m_LocalPosition = st.m_LocalPosition;
                    ct.m_LocalRotation = st.m_LocalRotation;
                    ct.m_LocalScale = st.m_LocalScale;
                    if (st is RectTransform sr)
                    {
                        RectTransform cr = (RectTransform)copy;
                        cr.m_AnchorMin = sr.m_AnchorMin;
                        cr.m_AnchorMax = sr.m_AnchorMax;
                        cr.m_Pivot = sr.m_Pivot;
                        cr.m_SizeDelta = sr.m_SizeDelta;
                    }
                }
                else
                {
                    EngineLoop.Register(copy);
                }
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>
        /// As Unity's serializer leaves a new script: a serialized string, array, List or [Serializable]
        /// class field that its initializer left null is empty, not null.
        /// </summary>
        internal static void InitSerializedFields(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(target) != null) continue;
                    Type type = f.FieldType;
                    object value = null;
                    if (type == typeof(string)) value = string.Empty;
                    else if (type.IsArray && type.GetArrayRank() == 1) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                    else if (depth < 7 && type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                        && type.Assembly != typeof(object).Assembly && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(type);
                        InitSerializedFields(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        /// <summary>Copies the fields Unity would serialize: the engine's own, and a script's public or [SerializeField] ones.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value;
                    if (TryCopyValue(f.GetValue(from), f.FieldType, map, 0, out value)) f.SetValue(to, value);
                }
            }
        }

        private static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null string, array, list or [Serializable] class is copied as null here, where
            // Unity's serializer would give an empty one.
            if (value == null || type.IsPrimitive || type.IsEnum || value is string) return true;
            if (value is Object o)
            {
                Object mapped;
                if (map.TryGetValue(o, out mapped)) copy = mapped;
                return true;
            }
            if (depth > 8 || typeof(Delegate).IsAssignableFrom(type)) return false;
            if (value is Array array)
            {
                Type element = array.GetType().GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (TryCopyValue(array.GetValue(i), element, map, depth + 1, out item)) result.SetValue(item, i);
                }
                copy = result;
                return true;
            }
            // The copy takes the value's runtime type, so a subclass is kept, whereas Unity's
            // serializer builds the field's declared type.
            Type valueType = value.GetType();
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = valueType.GetGenericArguments()[0];
                IList result = (IList)Activator.CreateInstance(valueType);
                foreach (object item in (IList)value)
                {
                    object itemCopy;
                    if (TryCopyValue(item, element, map, depth + 1, out itemCopy)) result.Add(itemCopy);
                }
                copy = result;
                return true;
            }
            if (valueType.Assembly == typeof(object).Assembly) return valueType.IsValueType;
            // Any struct is copied here, [Serializable] or not, while Unity's serializer skips a
            // script's own struct without that attribute.
            if (valueType.IsValueType || valueType.IsDefined(typeof(SerializableAttribute), false))
            {
                if (!valueType.IsValueType && valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return false;
                object result = Activator.CreateInstance(valueType, true);
                for (Type t = valueType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Unlike Unity, this also copies the private fields without
                        // [SerializeField] and the readonly fields of a nested class or struct.
                        if (f.IsNotSerialized) continue;
                        object fieldCopy;
                        if (TryCopyValue(f.GetValue(value), f.FieldType, map, depth + 1, out fieldCopy)) f.SetValue(result, fieldCopy);
                    }
                }
                copy = result;
                return true;
            }
            return false;
        }
    }
}
