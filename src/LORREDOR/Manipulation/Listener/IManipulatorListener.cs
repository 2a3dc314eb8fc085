using LORREDOR.Manipulation.Controller;

namespace LORREDOR.Manipulation.Listener
{
    /// <summary>
    /// Represents a listener for a <see cref="Manipulator"/>.
    /// </summary>
    public interface IManipulatorListener
    {
        /// <summary>
        /// Called when a <see cref="ManipulatorController"/> is added to the <see cref="Manipulator"/>.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controller">The controller.</param>
        void OnAddManipulatorController(Manipulator manipulator, ManipulatorController controller);
        /// <summary>
        /// Called when a <see cref="ManipulatorController"/> is removed from the <see cref="Manipulator"/>.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controllerIndex">The index position at which the controller was removed at.</param>
        void OnRemoveManipulatorController(Manipulator manipulator, int controllerIndex);
        /// <summary>
        /// Called when a <see cref="ManipulatorController"/> is inserted into the <see cref="Manipulator"/>.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        /// <param name="controller">The controller.</param>
        void OnInsertManipulatorController(Manipulator manipulator, ManipulatorController controller);
        /// <summary>
        /// Called when controllers are cleared from the <see cref="Manipulator"/>.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        void OnClearManipulatorControllers(Manipulator manipulator);
    }
}
