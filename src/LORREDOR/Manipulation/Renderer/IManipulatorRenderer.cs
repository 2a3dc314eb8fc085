namespace LORREDOR.Manipulation.Renderer
{
    /// <summary>
    /// Represents a renderer for a <see cref="Manipulator"/>.
    /// </summary>
    public interface IManipulatorRenderer
    {
        /// <summary>
        /// Called when the <see cref="Manipulator"/> is enabled.
        /// </summary>
        void OnEnable();
        /// <summary>
        /// Called when the <see cref="Manipulator"/> is disabled.
        /// </summary>
        void OnDisable();
    }
}
