// Stand-in for UnityEngine.ComputeShader (Unity engine): a GPU program; parameters are kept, Dispatch computes nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        private readonly List<string> m_kernels = new List<string>();
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public int FindKernel(string name)
        {
            int index = m_kernels.IndexOf(name);
            if (index < 0)
            {
                m_kernels.Add(name);
                index = m_kernels.Count - 1;
            }
            return index;
        }

        /// <summary>No shader source is compiled: each kernel runs one thread per group.</summary>
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            x = 1;
            y = 1;
            z = 1;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_parameters[kernelIndex + "/" + name] = buffer;

        public void SetTexture(int kernelIndex, string name, Texture texture) => m_parameters[kernelIndex + "/" + name] = texture;

        public void SetInt(string name, int val) => m_parameters[name] = val;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }
}
