// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script lifecycle found by reflection, coroutines and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_OnEnableCalled;
        [NonSerialized] internal bool m_Started;

        /// <summary>Awake once, then OnEnable, when the object becomes live (added to or activated in the scene).</summary>
        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Call("Awake");
            }
            UpdateEnabled();
        }

        internal void UpdateEnabled()
        {
            bool live = m_Enabled && m_Awoken && !m_Destroyed && m_GameObject != null && m_GameObject.IsLive;
            if (live && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                Call("OnEnable");
            }
            else if (!live && m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                Call("OnDisable");
            }
        }

        /// <summary>The object leaves the live scene: OnDisable, and its coroutines stop.</summary>
        internal void Deactivate()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                Call("OnDisable");
            }
            EngineLoop.StopCoroutines(this, null);
        }

        internal void CallOnDestroy()
        {
            if (m_Awoken && !m_Destroyed)
            {
                Call("OnDestroy");
            }
            EngineLoop.StopCoroutines(this, null);
        }

        /// <summary>Calls a parameterless method of the script (any visibility), logging what it throws; IEnumerator results run as coroutines.</summary>
        internal void Call(string methodName)
        {
            MethodInfo method = FindMethod(GetType(), methodName);
            if (method != null)
            {
                InvokeScript(method, null);
            }
        }

        private void InvokeScript(MethodInfo method, object[] args)
        {
            try
            {
                // Any method whose result is an IEnumerator runs as a coroutine, Awake included,
                // while Unity reports an error for an Awake that is a coroutine and does not run
                // it.
                if (method.Invoke(this, args) is IEnumerator routine && m_GameObject.IsLive)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.ReportException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName)
        {
            if (!s_Methods.TryGetValue((type, methodName), out MethodInfo found))
            {
                for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    found = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_Methods[(type, methodName)] = found;
            }
            return found;
        }

        /// <summary>SendMessage: the first method of that name taking no argument or one the value fits; true if one was called.</summary>
        internal bool ReceiveMessage(string methodName, object value)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0)
                    {
                        InvokeScript(method, null);
                        return true;
                    }
                    if (parameters.Length == 1 && TryFit(value, parameters[0].ParameterType, out object arg))
                    {
                        InvokeScript(method, new[] { arg });
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool TryFit(object value, Type type, out object arg)
        {
            arg = value;
            if (value == null)
            {
                return !type.IsValueType;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                arg = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return type.IsPrimitive || type == typeof(string);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = FindMethod(GetType(), methodName);
            object[] args = null;
            if (method == null && value != null)
            {
                for (Type t = GetType(); method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { value.GetType() }, null);
                }
                args = new[] { value };
            }
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, args));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                routine.m_Done = true;
            }
        }
    }
}
