/*
 * Keeps the inspector in step with the multi-variant selection: on each SelectionValidityChanged
 * event, the previous inspectable is cleared and, for a non-empty list, a new one wrapping the
 * selected nodes is handed to the library controller. Setting that inspectable's NextVariant to
 * true issues SetNextVariantCommand on those nodes.
 */
using LORREDOR.Displayer.Commands;
using LORREDOR.UI.Interface;
using System.Collections.Generic;

public class NextVariantInspectorPanelDisplayer
{
    public NextVariantInspectorPanelDisplayer(IMultiVariantItemSelectionValidator nextVariantSelectionValidator, ILibraryController libraryController, CommandManager commandManager)
    {
        _libraryController = libraryController;
        _commandManager = commandManager;
        nextVariantSelectionValidator.SelectionValidityChanged += OnSelectionValidityChanged;
    }

    private void OnSelectionValidityChanged(List<Node> selectedMultiRepresentationItems)
    {
        // The stored reference is dropped only when ClearInspector reports success; otherwise it
        // stays until a non-empty list replaces it below.
        if (_inspectableObject != null && _libraryController.ClearInspector(_inspectableObject))
        {
            _inspectableObject = null;
        }

        if (selectedMultiRepresentationItems == null || selectedMultiRepresentationItems.Count == 0)
        {
            return;
        }

        _inspectableObject = new InspectableObject(new MultiVariantItemsInspectable(selectedMultiRepresentationItems, _commandManager));
        _libraryController.SynchronizeInspector(_inspectableObject);
    }

    public class MultiVariantItemsInspectable
    {
        private readonly List<Node> _multiVariantItems;
        private readonly CommandManager _commandManager;
        private bool _confirm = false;

        public MultiVariantItemsInspectable(List<Node> multiVariantItems, CommandManager commandManager)
        {
            _multiVariantItems = multiVariantItems;
            _commandManager = commandManager;
        }

        /// <summary>
        /// Works as a one-shot trigger: _confirm is reset at the end of the setter, so the getter
        /// reads false after any set, and only setting true issues the command.
        /// </summary>
        public bool NextVariant
        {
            get { return _confirm; }
            set
            {
                _confirm = value;
                if (_confirm)
                    _commandManager.SetCommand<SetNextVariantCommand>(_multiVariantItems);
                _confirm = false;
            }
        }
    }
    private InspectableObject _inspectableObject;
    private readonly LORREDOR.UI.Interface.ILibraryController _libraryController;
    private readonly CommandManager _commandManager;
}
