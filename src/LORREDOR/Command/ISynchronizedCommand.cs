/*
 * Extends ICommand with IsDone, a boolean query on the command's state.
 */
namespace LORREDOR.Command
{
    public interface ISynchronizedCommand : ICommand
    {
        bool IsDone();
    }
}
