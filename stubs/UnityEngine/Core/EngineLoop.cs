// Stand-in for Unity's player loop: the scene's objects, one frame per Step, destruction at the end of the frame.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly FrameSynchronizationContext s_Context = new FrameSynchronizationContext();
        private static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();

        /// <summary>Exceptions thrown by scripts' callbacks and coroutines (logged, as Unity does, and kept here).</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        internal static bool InFrame { get; private set; }

        /// <summary>One frame: Start of new behaviours, Update, coroutines, posted continuations, LateUpdate, end-of-frame coroutines, pending Destroy.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            InFrame = true;
            try
            {
                Time.BeginFrame();
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.m_OnEnableCalled && !behaviour.m_Started && !behaviour.m_Destroyed)
                    {
                        behaviour.m_Started = true;
                        behaviour.Call("Start");
                    }
                }
                // This stub runs no FixedUpdate pass; Unity calls FixedUpdate on a fixed time step
                // ahead of Update.
                CallAll("Update");
                RunCoroutines(false);
                s_Context.RunPending();
                CallAll("LateUpdate");
                RunCoroutines(true);
                foreach ((Object obj, float time) in s_PendingDestroy.ToArray())
                {
                    if (time <= Time.time)
                    {
                        s_PendingDestroy.Remove((obj, time));
                        Object.DestroyImmediate(obj);
                    }
                }
                Input.EndFrame();
                s_Objects.RemoveAll(o => o.m_Destroyed || !o.m_InScene);
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_Coroutines.RemoveAll(c => c.m_Done || c.m_Owner.m_Destroyed);
            }
            finally
            {
                InFrame = false;
            }
            Application.ProcessQuit();
        }

        /// <summary>Runs frames until done() holds (true), the application quits or maxFrames have run (done() then).</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !Application.HasQuit; i++)
            {
                if (done != null && done())
                {
                    return true;
                }
                Step();
                if (Application.targetFrameRate <= 0)
                {
                    Thread.Sleep(1);
                }
            }
            return done != null && done();
        }

        /// <summary>A new empty scene: destroys every scene object and resets time, input, quit state and loaded resources.</summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_InScene && go.transform.parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Context.Clear();
            Exceptions.Clear();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.Reset();
        }

        /// <summary>Unity's script execution order (a project setting, set by the host): lower orders run first, the default is 0.</summary>
        public static void SetExecutionOrder(Type type, int order) => s_ExecutionOrder[type] = order;

        private static int ExecutionOrder(MonoBehaviour behaviour) => s_ExecutionOrder.TryGetValue(behaviour.GetType(), out int order) ? order : 0;

        /// <summary>Keeps the behaviours in execution order, each after those registered before it with the same order.</summary>
        private static void AddBehaviour(MonoBehaviour behaviour)
        {
            int order = ExecutionOrder(behaviour);
            // Behaviours with an equal order keep their registration order here; Unity sets no
            // order among them.
            s_Behaviours.Insert(s_Behaviours.FindLastIndex(b => ExecutionOrder(b) <= order) + 1, behaviour);
        }

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void Register(MonoBehaviour behaviour) => AddBehaviour(behaviour);

        internal static GameObject[] SceneObjects() => s_Objects.FindAll(o => o.m_InScene && !o.m_Destroyed).ToArray();

        internal static void AddCoroutine(Coroutine coroutine) => s_Coroutines.Add(coroutine);

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine coroutine in s_Coroutines)
            {
                if (coroutine.m_Owner == owner && (match == null || match(coroutine)))
                {
                    coroutine.m_Done = true;
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            if (!s_PendingDestroy.Exists(p => ReferenceEquals(p.obj, obj)))
            {
                s_PendingDestroy.Add((obj, time));
            }
        }

        /// <summary>After an activation change of go: Awake/OnEnable or OnDisable for its subtree's behaviours.</summary>
        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            if (go.IsLive == wasLive)
            {
                return;
            }
            foreach (GameObject g in go.transform.Tree())
            {
                foreach (Component component in g.m_Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour.m_Destroyed)
                    {
                        if (g.IsLive)
                        {
                            behaviour.Activate();
                        }
                        else
                        {
                            behaviour.Deactivate();
                        }
                    }
                }
            }
        }

        /// <summary>Puts a tree built outside the scene (a clone) into it and activates it.</summary>
        internal static void AddToScene(GameObject root)
        {
            foreach (GameObject go in root.transform.Tree())
            {
                go.m_InScene = true;
                s_Objects.Add(go);
                foreach (Component component in go.m_Components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        AddBehaviour(behaviour);
                    }
                }
            }
            LiveChanged(root, false);
        }

        internal static void CallAll(string methodName)
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
            {
                bool running = behaviour.m_OnEnableCalled && !behaviour.m_Destroyed;
                if (running && (behaviour.m_Started || methodName == "OnApplicationQuit"))
                {
                    behaviour.Call(methodName);
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.Ready(endOfFrame))
                {
                    coroutine.Advance();
                }
            }
        }
    }
}
