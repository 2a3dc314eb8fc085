// Stand-in for UnityEngine.ComputeBuffer (Unity engine): a GPU buffer kept in memory.
using System;

namespace UnityEngine
{
    public class ComputeBuffer
    {
        private Array m_data;

        public ComputeBuffer(int count, int stride)
        {
        }

        public void SetData(Array data) => m_data = (Array)data.Clone();

        public void GetData(Array data)
        {
            if (m_data != null)
            {
                Array.Copy(m_data, data, Math.Min(m_data.Length, data.Length));
            }
        }

        public void Release() => m_data = null;
    }
}
