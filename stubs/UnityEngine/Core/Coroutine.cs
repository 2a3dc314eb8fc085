// Stand-in for UnityEngine.Coroutine (Unity engine): a running IEnumerator with nested IEnumerators, stepped by the EngineLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private object m_Wait;
        private int m_WaitFrame;
        private float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal override bool KeepWaiting => !m_Done;

        /// <summary>Whether the coroutine resumes now, in the update phase or the end-of-frame phase.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (m_Done || m_Owner.m_Destroyed)
            {
                return false;
            }
            if (m_Wait is WaitForEndOfFrame || endOfFrame)
            {
                return m_Wait is WaitForEndOfFrame && endOfFrame;
            }
            if (Time.frameCount <= m_WaitFrame)
            {
                return false;
            }
            return m_Wait is WaitForSeconds ? Time.time >= m_ResumeTime : !(m_Wait is YieldInstruction y && y.KeepWaiting);
        }

        /// <summary>Runs up to the next yield; a yielded IEnumerator runs nested at once.</summary>
        internal void Advance()
        {
            while (m_Stack.Count > 0 && !m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    m_Done = true;
                    EngineLoop.ReportException(e);
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = current;
                m_WaitFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    m_ResumeTime = Time.time + wait.m_Seconds;
                }
                return;
            }
            m_Done = true;
        }
    }
}
