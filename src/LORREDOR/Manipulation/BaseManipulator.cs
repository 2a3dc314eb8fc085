/*
 * Gives each manipulator an internal id from a static counter and keeps a static id-to-instance
 * registry; Unregister removes the entry. MaxInternalId is saved by the manipulators writer, and
 * setting it moves where numbering resumes: a value of 10 gives the next manipulator id 11.
 */
using System.Collections.Generic;

namespace LORREDOR.Manipulation
{
    /// <summary>
    /// A manipulator with a document-wide internal id.
    /// </summary>
    public abstract class BaseManipulator
    {
        private static readonly Dictionary<int, BaseManipulator> m_manipulators = new Dictionary<int, BaseManipulator>();

        public static int MaxInternalId { get; set; }

        public int InternalId { get; private set; }

        protected BaseManipulator()
        {
            InternalId = ++MaxInternalId;
            m_manipulators[InternalId] = this;
        }

        public virtual void Unregister()
        {
            m_manipulators.Remove(InternalId);
        }
    }
}
