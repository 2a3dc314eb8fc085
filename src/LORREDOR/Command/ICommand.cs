namespace LORREDOR.Command
{
    /// <summary>
    /// Represents a command. Commands are units by which changes in the scene are represented, and you can use the 
    /// methods declared in this interface to create commands.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Return the name of this command.
        /// </summary>
        string GetName();
        /// <summary>
        /// Performs this command, i.e. executes changes in the scene for this command.
        /// </summary>
        /// <returns>True if the command has been performed with success.</returns>
        bool Do();
        /// <summary>
        /// Undoes this command, i.e. Undoes the changes in the scene represented by this command.
        /// </summary>
        void Undo();
        /// <summary>
        /// This method is called when the command is removed from the undo history. Implement this method to free memory.
        /// </summary>
        void OnDiscardFromUndoHistory();
        /// <summary>
        /// This method is called when the command is removed from the redo history. Implement this method to free memory.
        /// </summary>
        void OnDiscardFromRedoHistory();
    }
}
