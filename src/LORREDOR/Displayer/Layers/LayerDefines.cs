using UnityEngine;

namespace LORREDOR.Displayer.Layers
{
    /// <summary>
    /// NameToLayer returns -1 for a name missing from the project's layers. C# masks the shift
    /// count, so 1 &lt;&lt; -1 sets bit 31 in the masks below.
    /// </summary>
    public class LayerDefines
    {
        /// <summary>
        ///     All layers for which raycast should "stop" here for the camera
        ///     should be named starting with Pickable
        /// </summary>
        public static int defaultLayer = LayerMask.NameToLayer("Default");

        public static int pickable = LayerMask.NameToLayer("Pickable");
        public static int pickableCamRaycastInvisible = LayerMask.NameToLayer("PickableCamRaycastInvisible");
        public static int pickableInvisible = LayerMask.NameToLayer("PickableInvisible");
        public static int camRaycastInvisible = LayerMask.NameToLayer("CamRaycastInvisible");
        public static int invisible = LayerMask.NameToLayer("Invisible");

        /// <summary>
        ///     These layer masks should always be a combination of 2 or more layers
        /// </summary>
        public static int allVisibleMask = ~((1 << invisible) | (1 << pickableInvisible));

        /// <summary>
        /// All three Pickable layers, including the invisible one.
        /// </summary>
        public static int allPickablesMask = (1 << pickable) | (1 << pickableCamRaycastInvisible) | (1 << pickableInvisible);

        public static int snapCollider = LayerMask.NameToLayer("SnapCollider");
        public static int manipGizmo = LayerMask.NameToLayer("ManipGizmo");
        public static int ruler = LayerMask.NameToLayer("Ruler");

        public static int alwaysVisible = LayerMask.NameToLayer("AlwaysVisible");

        public static int pickableCollider = LayerMask.NameToLayer("PickableCollider");
        public static int transparentFX = LayerMask.NameToLayer("TransparentFX");
    }
}
