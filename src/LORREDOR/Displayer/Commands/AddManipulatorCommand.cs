/*
 * Undoable command that attaches a manipulator to one modifier in the stack of a modeled
 * point-of-sale item's ModifiableItemModel. The item is held through its NodeReference and
 * resolved again on every Do and Undo. Do checks the reference, the manipulator, the model type
 * and the modifier index, logging and returning false on any failure. Undo removes the same
 * manipulator from the same modifier, and leaving the redo history unregisters the manipulator.
 */
using LORREDOR.Command;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands
{
	public class AddManipulatorCommand : ICommand
	{
		/// <summary>
		/// A reference rather than the node itself, so the item is looked up at execution time.
		/// </summary>
		private NodeReference m_modeledPOSItemRef;
		private int m_modifierIndex;
		private Manipulator m_manipulator;

		#region ICommand implementation

		public AddManipulatorCommand()
		{
		}

		public AddManipulatorCommand(ModeledPointOfSaleItem modeledPOSItem, int modifierIndex, Manipulator manipulator)
		{
			m_modeledPOSItemRef = modeledPOSItem.Reference;
			m_modifierIndex = modifierIndex;
			m_manipulator = manipulator;
		}

		public string GetName()
		{
			return m_name;
		}

		public bool Do()
		{
			if (m_modeledPOSItemRef == null)
			{
				Logger.LogError("Modifiable item is undefined\n");
				return false;
			}
			if (m_manipulator == null)
			{
				Logger.LogError("Manipulator is undefined\n");
				return false;
			}

			ModifiableItemModel modifiableItemModel = (m_modeledPOSItemRef.Node as Item).Model as ModifiableItemModel;

			if (modifiableItemModel != null)
			{
				// The index must lie in [0, Count): with 2 modifiers, index 1 is accepted and
				// index 2 is logged as out of range.
				if (modifiableItemModel.Modifiers != null && m_modifierIndex < modifiableItemModel.Modifiers.Count && m_modifierIndex >= 0)
				{
					modifiableItemModel.Modifiers[m_modifierIndex].AddManipulator(m_manipulator);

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
			((m_modeledPOSItemRef.Node as Item).Model as ModifiableItemModel).Modifiers[m_modifierIndex].RemoveManipulator(m_manipulator);
		}

		public void OnDiscardFromUndoHistory()
		{
		}

		public void OnDiscardFromRedoHistory()
		{
			// Once the command leaves the redo history, Do can no longer run, so the manipulator
			// is unregistered.
			if (m_manipulator != null)
				m_manipulator.Unregister();
		}
		#endregion

		private static string m_name = "AddManipulator";
	}
}
