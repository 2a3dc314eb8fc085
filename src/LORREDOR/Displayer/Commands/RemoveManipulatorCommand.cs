/*
 * Undoable command that detaches one manipulator from a modifier of a modeled point-of-sale item's
 * model. Do checks that the item and manipulator exist, that the model is a ModifiableItemModel
 * and that the modifier index is in range. On any failure it logs an error and returns false;
 * otherwise it removes the manipulator from the modifier at that index. Undo adds the same
 * manipulator instance back to that modifier, and the manipulator is unregistered once the command
 * drops out of the undo history.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveManipulatorCommand : Command.ICommand
    {
        private static string m_name = "RemoveManipulator";

        private ModeledPointOfSaleItem m_modeledPOSItem;
        /// <summary>
        /// Index into the model's Modifiers list, naming the modifier that owns the manipulator.
        /// </summary>
        private int m_modifierIndex;
        private Manipulation.Manipulator m_manipulator;

        public RemoveManipulatorCommand() { }

        public RemoveManipulatorCommand(ModeledPointOfSaleItem modeledPOSItem, int modifierIndex, Manipulation.Manipulator manipulator)
        {
            m_modeledPOSItem = modeledPOSItem;
            m_modifierIndex = modifierIndex;
            m_manipulator = manipulator;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_modeledPOSItem == null)
            {
                Logger.LogError("Modifiable item is undefined\n");
                return false;
            }
            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return false;
            }

            Items.Model.ModifiableItemModel modifiableItemModel = m_modeledPOSItem.Model as Items.Model.ModifiableItemModel;
            if (modifiableItemModel != null)
            {
                // Accepts indices from 0 to Count - 1; for example, with 3 modifiers index 3 is
                // logged and rejected.
                if (modifiableItemModel.Modifiers != null && m_modifierIndex < modifiableItemModel.Modifiers.Count && m_modifierIndex >= 0)
                {
                    modifiableItemModel.Modifiers[m_modifierIndex].RemoveManipulator(m_manipulator);
                }
                else
                {
                    Logger.LogError("Modifier index is out of range\n");
                    return false;
                }
            }
            else
            {
                Logger.LogError("Modifiable item model is undefined\n");
                return false;
            }

            return true;
        }

        public void Undo()
        {
            Items.Model.ModifiableItemModel modifiableItemModel = (m_modeledPOSItem.Model as Items.Model.ModifiableItemModel);
            // Re-adds the very manipulator object that Do removed rather than a new one.
            modifiableItemModel.Modifiers[m_modifierIndex].AddManipulator(m_manipulator);
        }

        public void OnDiscardFromUndoHistory()
        {
            // Once the removal can no longer be undone, Undo will never re-add the manipulator, so
            // it is unregistered here.
            m_manipulator.Unregister();
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}
