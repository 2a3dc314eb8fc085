// Stand-in for UnityEngine.Object (Unity engine): identity, destruction, cloning and scene queries.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID;

        [NonSerialized] private string m_Name = string.Empty;
        [NonSerialized] private int m_InstanceID = Interlocked.Decrement(ref s_NextInstanceID);
        [NonSerialized] internal bool m_Destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value) => m_Name = value ?? string.Empty;

        public int GetInstanceID() => m_InstanceID;

        internal void NewInstanceID() => m_InstanceID = Interlocked.Decrement(ref s_NextInstanceID);

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object exists) => (object)exists != null && !exists.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull && ((object)x == null || (object)y == null || ReferenceEquals(x, y));
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static Object Instantiate(Object original) => ObjectCopier.Clone(original, null, false, null);

        public static Object Instantiate(Object original, Transform parent) => ObjectCopier.Clone(original, parent, false, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => ObjectCopier.Clone(original, parent, instantiateInWorldSpace, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => ObjectCopier.Clone(original, null, true, (position, rotation));

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => ObjectCopier.Clone(original, parent, true, (position, rotation));

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        /// <summary>Destroys the object at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null && !obj.m_Destroyed)
            {
                EngineLoop.ScheduleDestroy(obj, Time.time + t);
            }
        }

        /// <summary>
        /// allowDestroyingAssets is ignored here, so prefab assets are destroyed like scene
        /// objects, whereas Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else if (obj is Component component)
            {
                component.DestroyComponent();
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T), includeInactive), o => (T)o);

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        /// <summary>Objects of the type on game objects (active ones unless includeInactive) in the scene: components, or the game objects themselves.</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component component in go.m_Components)
                {
                    if (!component.m_Destroyed && type.IsInstanceOfType(component))
                    {
                        result.Add(component);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
