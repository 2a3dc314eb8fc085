/*
 * Base for a note window that follows a point in the world. Each LateUpdate projects the
 * subclass's world position through the main camera and adds the subclass's screen offset, unless
 * refresh is disabled or the window is hidden. ReadyForShooting reports whether that position is
 * settled; InvalidatePosition marks it stale until the next projection.
 */
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.UI
{
    /// <summary>
    /// Screen window of a note, placed each frame over its world anchor.
    /// </summary>
    public abstract class NoteWindow : MonoBehaviour
    {
        /// <summary>
        /// The initializer sets Value before anyone can subscribe, so no listener sees this first
        /// change to true.
        /// </summary>
        public ObservableValue<bool> pIsVisible = new ObservableValue<bool> { Value = true };
        public ObservableValue<bool> pIsOccluded = new ObservableValue<bool>();

        private bool m_isPositionRefreshed;
        private Vector2 m_screenPosition;

        public bool DisablePositionRefresh { get; set; }

        public bool ReadyForShooting
        {
            // A hidden window or one with refresh disabled counts as ready at once, since
            // LateUpdate would never refresh it.
            get { return DisablePositionRefresh || !pIsVisible.Value || m_isPositionRefreshed; }
        }

        public abstract Vector3 WorldPosition { get; }

        protected abstract Vector2 ScreenPositionOffset { get; }

        protected void InvalidatePosition()
        {
            m_isPositionRefreshed = false;
        }

        protected virtual void LateUpdate()
        {
            if (DisablePositionRefresh || !pIsVisible.Value)
            {
                return;
            }

            // Falls back to Unity's main camera when no CameraController is set; with neither, the
            // position stays stale.
            Camera camera = CameraController.Main != null ? CameraController.Main.Camera : Camera.main;
            if (camera == null)
            {
                return;
            }

            // Gives pixel coordinates with the origin at the bottom-left of the screen; the
            // subclass offset is added in the same pixels.
            Vector3 screenPoint = camera.WorldToScreenPoint(WorldPosition);
            m_screenPosition = new Vector2(screenPoint.x, screenPoint.y) + ScreenPositionOffset;
            m_isPositionRefreshed = true;
        }
    }
}
