// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, layer, tag, lookup and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_InScene;
        [NonSerialized] private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_Components.Add(new Transform { m_GameObject = this });
            m_InScene = inScene;
            if (inScene)
            {
                EngineLoop.Register(this);
            }
        }

        public Transform transform => (Transform)m_Components[0];

        /// <summary>
        /// Any int is stored here; Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is taken as a tag here, and null becomes Untagged, whereas Unity throws
            // for a tag not defined in the project's tag list.
            set => m_Tag = value ?? "Untagged";
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Whether behaviours of this object live (scene object, active in the hierarchy).</summary>
        internal bool IsLive => m_InScene && !m_Destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            EngineLoop.LiveChanged(this, wasLive);
        }

        /// <summary>Takes this tree out of the scene: a prefab asset, whose behaviours do not run.</summary>
        internal void MarkAsAsset()
        {
            foreach (GameObject go in transform.Tree())
            {
                go.m_InScene = false;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType);
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added.");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            if (component is Transform replacement)
            {
                Transform old = transform;
                replacement.CopyFrom(old);
                m_Components[0] = replacement;
                old.m_Destroyed = true;
                return replacement;
            }
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour && m_InScene)
            {
                EngineLoop.Register(behaviour);
                if (IsLive)
                {
                    behaviour.Activate();
                }
            }
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component) && !component.m_Destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() => ToArray<T>(GetComponents(typeof(T)));

        public Component[] GetComponents(Type type) => Collect(type, false, false).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = Collect(type, true, includeInactive);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => ToArray<T>(Collect(typeof(T), true, includeInactive).ToArray());

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Collect(type, true, includeInactive).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            Component[] found = GetComponentsInParent(type, includeInactive);
            return found.Length > 0 ? found[0] : null;
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.Collect(type, false, true));
                }
            }
            return result.ToArray();
        }

        private List<Component> Collect(Type type, bool children, bool includeInactive)
        {
            var result = new List<Component>();
            IEnumerable<GameObject> objects = children ? transform.Tree() : new[] { this };
            foreach (GameObject go in objects)
            {
                if (children && !includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go.m_Components)
                {
                    if (type.IsInstanceOfType(component) && !component.m_Destroyed)
                    {
                        result.Add(component);
                    }
                }
            }
            return result;
        }

        private static T[] ToArray<T>(Component[] components) => Array.ConvertAll(components, c => (T)(object)c);

        /// <summary>The active game object of that name, or of that path ("parent/child", "/root/child").</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.activeInHierarchy && go.MatchesPath(name))
                {
                    return go;
                }
            }
            return null;
        }

        private bool MatchesPath(string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            Transform t = transform;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != parts[i])
                {
                    return false;
                }
            }
            return !rooted || t == null;
        }

        /// <summary>Calls the method of that name on every MonoBehaviour of this active object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component component in m_Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour.m_Destroyed)
                    {
                        received |= behaviour.ReceiveMessage(methodName, value);
                    }
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal void DestroyTree()
        {
            List<GameObject> tree = transform.Tree();
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    (component as MonoBehaviour)?.Deactivate();
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.m_Components.ToArray())
                {
                    (component as MonoBehaviour)?.CallOnDestroy();
                    component.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
            transform.DetachFromParent();
        }
    }
}
