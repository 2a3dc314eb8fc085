/*
 * Callback contract told through OnChanged which Controller changed.
 */
namespace LORREDOR.Displayer.Modifier.ModularObject
{
	public interface IControllerListener
	{
		void OnChanged(Controller controller);
    }
}
