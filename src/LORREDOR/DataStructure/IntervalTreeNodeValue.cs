using System.Collections.Generic;
using LORREDOR.Utils.MER;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Discriminant of an interval tree node and the windows stored at that node.
    /// </summary>
    public class IntervalTreeNodeValue
    {
        public float Discriminant { get; private set; }
        /// <summary>
        /// The windows placed at this node; the tree fills, drains and clears this list.
        /// </summary>
        public List<Window> Windows { get; private set; }

        public IntervalTreeNodeValue(float discriminant)
        {
            Discriminant = discriminant;
            Windows = new List<Window>();
        }
    }
}
