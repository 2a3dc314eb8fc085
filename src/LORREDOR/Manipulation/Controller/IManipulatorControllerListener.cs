/*
 * Receives OnChange with both the Manipulator and the ManipulatorController involved.
 */
namespace LORREDOR.Manipulation.Controller
{
    public interface IManipulatorControllerListener
    {
        void OnChange(Manipulator manipulator, ManipulatorController controller);
    }
}
