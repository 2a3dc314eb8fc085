/*
 * Base for resources released by reference counting. The count starts at 1 for the creator, and
 * the subclass's Destroy runs once, when RemoveReference brings the count to zero.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Resources
{
    /// <summary>
    /// General class for reference counting
    /// </summary>
    public abstract class ReferencedResource
    {
        private int m_referencesCount;

        public ReferencedResource()
        {
            m_referencesCount = 1;
        }

        public void AddReference()
        {
            ++m_referencesCount;
        }

        public void RemoveReference()
        {
            if (m_referencesCount > 0)
            {
                --m_referencesCount;

                if (m_referencesCount == 0)
                {
                    Destroy();
                }
            }
            else
            {
                // Removing past zero changes nothing and is only logged, so Destroy cannot run
                // twice through this path.
                Logger.LogError("Trying to remove reference to an already destroyed resource!\n");
            }
        }

        public int GetReferencesCount()
        {
            return m_referencesCount;
        }

        protected abstract void Destroy();
    }
}
