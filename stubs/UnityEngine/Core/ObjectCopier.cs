// Stand-in for Unity's Object.Instantiate cloning: copies objects and their serialized fields, remapping references inside the copied tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = CloneBlank(original);
                copy.name = original.name + "(Clone)";
                CopyFields(original, copy, map);
                return copy;
            }
            List<GameObject> tree = source.transform.Tree();
            foreach (GameObject go in tree)
            {
                var clone = new GameObject(go.name, false) { layer = go.layer, tag = go.tag };
                clone.m_ActiveSelf = go.m_ActiveSelf;
                map[go] = clone;
                map[go.transform] = clone.transform;
                foreach (Component component in go.m_Components)
                {
                    if (component is Transform transform)
                    {
                        if (transform.GetType() != typeof(Transform))
                        {
                            clone.AddComponent(transform.GetType());
                            map[transform] = clone.transform;
                        }
                        continue;
                    }
                    var copy = (Component)CloneBlank(component);
                    copy.m_GameObject = clone;
                    clone.m_Components.Add(copy);
                    map[component] = copy;
                }
            }
            foreach (GameObject go in tree)
            {
                var clone = (GameObject)map[go];
                foreach (Component component in go.m_Components)
                {
                    var copy = (Component)map[component];
                    if (copy is Behaviour behaviour)
                    {
                        behaviour.m_Enabled = ((Behaviour)component).m_Enabled;
                    }
                    CopyFields(component, copy, map);
                }
                Transform from = go.transform, to = clone.transform;
                to.m_LocalPosition = from.m_LocalPosition;
                to.m_LocalRotation = from.m_LocalRotation;
                to.m_LocalScale = from.m_LocalScale;
                if (go != source)
                {
                    to.SetParent((Transform)map[from.parent], false);
                }
            }
            var root = (GameObject)map[source];
            if (pose == null && (parent == null || worldSpace))
            {
                root.transform.m_LocalPosition = source.transform.position;
                root.transform.m_LocalRotation = source.transform.rotation;
            }
            root.transform.SetParent(parent, worldSpace);
            if (pose != null)
            {
                root.transform.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
            }
            root.name = source.name + "(Clone)";
            EngineLoop.AddToScene(root);
            return map[original];
        }

        private static Object CloneBlank(Object original)
        {
            Type type = original.GetType();
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            var blank = (Object)RuntimeHelpers.GetUninitializedObject(type);
            blank.NewInstanceID();
            return blank;
        }

        /// <summary>Fields declared by the engine stand-in are all copied (native state in Unity); script fields as Unity serializes them.</summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference));
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsInitOnly && !engine || !engine && !serialized)
                    {
                        continue;
                    }
                    bool byReference = engine || field.IsDefined(typeof(SerializeReference));
                    if (CopyValue(field.GetValue(source), field.FieldType, map, depth, engine, byReference, out object value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, bool engine, bool polymorphic, out object copy)
        {
            copy = value;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value != null && map.TryGetValue((Object)value, out Object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            // Every value type is copied whole, private fields and any references it holds
            // included, even a struct without [Serializable]. Unity copies only the serialized
            // fields of [Serializable] structs and clones the references among them, so here a
            // list inside a struct stays shared with the original.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
            {
                copy = value == null && type == typeof(string) && !engine ? string.Empty : value;
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || depth >= MaxDepth)
            {
                return false;
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Type element = type.GetElementType();
                if (element.IsValueType && value != null)
                {
                    // Arrays of value types are copied with Array.Clone, so references inside
                    // struct elements stay shared with the original, whereas Unity serializes each
                    // element.
                    copy = ((Array)value).Clone();
                    return true;
                }
                var source = (Array)value ?? Array.CreateInstance(element, 0);
                Array array = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    if (!CopyValue(source.GetValue(i), element, map, depth + 1, engine, polymorphic, out object item))
                    {
                        return false;
                    }
                    array.SetValue(item, i);
                }
                copy = value == null && engine ? null : array;
                return true;
            }
            Type runtimeType = value != null && (polymorphic || engine) ? value.GetType() : type;
            if (runtimeType.IsGenericType && runtimeType.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = runtimeType.GetGenericArguments()[0];
                if (value == null && engine)
                {
                    return true;
                }
                var list = (IList)Activator.CreateInstance(runtimeType);
                foreach (object item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    if (!CopyValue(item, element, map, depth + 1, engine, polymorphic, out object itemCopy))
                    {
                        return false;
                    }
                    list.Add(itemCopy);
                }
                copy = list;
                return true;
            }
            if (engine && value is IDictionary dictionary && runtimeType.GetConstructor(Type.EmptyTypes) != null)
            {
                Type[] args = runtimeType.IsGenericType ? runtimeType.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                var result = (IDictionary)Activator.CreateInstance(runtimeType);
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!CopyValue(entry.Value, args[1], map, depth + 1, engine, polymorphic, out object itemCopy))
                    {
                        return false;
                    }
                    result[entry.Key] = itemCopy;
                }
                copy = result;
                return true;
            }
            bool serializable = runtimeType.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(runtimeType);
            if ((serializable || engine && runtimeType.Assembly == typeof(Object).Assembly) && !runtimeType.IsAbstract && !runtimeType.IsInterface)
            {
                if (value == null && (engine || polymorphic))
                {
                    return true;
                }
                if (runtimeType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
                {
                    return engine;
                }
                copy = Activator.CreateInstance(runtimeType, true);
                if (value != null)
                {
                    CopyFields(value, copy, map, depth + 1);
                }
                return true;
            }
            return engine;
        }
    }
}
