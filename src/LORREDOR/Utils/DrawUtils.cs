using UnityEngine;

namespace LORREDOR.Utils
{
    /// <summary>
    /// Debug drawing of boxes, lines and axes; there is no debug renderer, so nothing is drawn.
    /// </summary>
    public static class DrawUtils
    {
        /// <summary>
        /// All three methods ignore their arguments and return at once, so calls can stay in place
        /// at no visible cost.
        /// </summary>
        public static void DrawBox(Vector3 extents, Vector3 center, Transform transform, Color color, bool depthTest = true)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, bool depthTest = true)
        {
        }

        public static void DrawAxis(Vector3 position, float scale, bool depthTest, float duration)
        {
        }
    }
}
