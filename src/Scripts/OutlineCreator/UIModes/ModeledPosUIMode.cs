/*
 * Handles input and toolbar actions while a modeled point-of-sale item is being edited. Awake
 * fetches the manipulation manager and camera controller, and sets up a listener on the modifyItem
 * and cameraNav input modes. Enable takes the manager's current item and wires edit-mode, action
 * and snap toggle listeners to it. Update turns key events into edit-mode and cursor changes.
 * Actions that need the item log an error instead when Enable found none or Disable has cleared
 * it.
 */
using System;
using LORREDOR.CustomInput;
using LORREDOR.Displayer.Modifier;
using LORREDOR.UI.Interface;
using Action = LORREDOR.UI.Interface.ActionName;

using UnityEngine;

public class ModeledPosUIMode : UIMode 
{
    private ModeledPointOfSaleItem _modeledPosItem;

    private InputEventListener _inputEventListener; 

    private ManipulationsManager _manipulationManager;
    private GuidelineCameraController _cameraController;

    protected override void Awake()
    {
        base.Awake();
        // The null checks keep references already set on this instance; otherwise the manager
        // singleton and the main camera controller are used, the latter cast to
        // GuidelineCameraController, so a controller of another type throws here.
        if (_manipulationManager == null)
        {
            _manipulationManager = ManipulationsManager.GetInstance();
        }
        if (_cameraController == null)
        {
            _cameraController = (GuidelineCameraController)CameraController.Main;
        }
        
        _inputEventListener = new InputEventListener(InputController.Main, "modifyItem");
        _inputEventListener.AddInputModeToListen("cameraNav");
    }

    protected override void Update()
    {
        // Each event is checked on its own, so several mode requests in one frame are all applied,
        // in this order.
        if (_inputEventListener.GetInputEvent(InputEventType.KeyDown, KeyCode.Delete))
        {
            DeleteSelection();
        }

        if (_inputEventListener.GetInputEvent("selectManipMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
        }

        if (_inputEventListener.GetInputEvent("panCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }

        if (_inputEventListener.GetInputEvent("orbitCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }

        if (_inputEventListener.GetInputEvent("walkCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
            UIMainController.Instance.Cursor.SetCursor("cameraWalk");
        }

        if (_inputEventListener.GetInputEvent("zoomCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
            UIMainController.Instance.Cursor.SetCursor("cameraZoom");
        }
    }

    public override void Enable() 
    {
        // Registering the listener first lets the forced SelectTool event reach
        // SetSelectManipMode.
        UIMainController.Instance.SetEditModeListener(EditMode.SelectTool, SetSelectManipMode);
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
        _modeledPosItem = _manipulationManager.CurrentModifiedItem;
        if (_modeledPosItem == null) 
        {
            Logger.LogError("Unable to find selected ModelablePointOfSaleItem\n");
        }

        UIMainController.Instance.SetEditModeListener(EditMode.DrawOutline, DrawOutline);
        UIMainController.Instance.SetActionListener(Action.AddOutlineTemplate0, AddOutlineTemplate0);
        UIMainController.Instance.SetActionListener(Action.Delete, DeleteSelection);
        // Two handlers split the snap toggle: one enables snapping when the toggle turns on, the
        // other disables it when it turns off.
        UIMainController.Instance.OnToggleChanged += (tName, state) => 
        {
            if (state && tName == ToggleName.Snap)
            {
                EnableSnap();
            }
        };
        UIMainController.Instance.OnToggleChanged += (tName, state) => 
        {
            if (!state && tName == ToggleName.Snap)
            {
                DisableSnap();
            }
        };
        // Triggering the toggle with the stored flag brings the UI in line with
        // ModeledPointOfSaleModifier.IsSnapEnabled when the mode opens.
        UIMainController.Instance.TriggerToggle(ToggleName.Snap, ModeledPointOfSaleModifier.IsSnapEnabled);

        base.Enable();
    }

    public override void Disable()
    {
        base.Disable();
        // Clearing the item makes later actions log errors rather than act on it.
        _modeledPosItem = null;
    }

    private void AddOutlineTemplate0()
    {
        if (_modeledPosItem != null)
        {
            _modeledPosItem.AddPosTemplate();
        }
        else
        {
            Logger.LogError("Unable to add outline template as modeled POS item is undefined\n");
        }
    }

    private void DrawOutline()
    {
        if (_modeledPosItem != null)
        {
            _cameraController.DisableAllCameraModes();
            _modeledPosItem.DrawOutline();
        }
        else
        {
            Logger.LogError("Unable to draw outline as modeled POS item is undefined\n");
        }
    }

    private void DeleteSelection()
    {
        if (_modeledPosItem != null)
        {
            _modeledPosItem.DeleteSelection();
        }
        else
        {
            Logger.LogError("Unable to delete selection as modeled POS item is undefined\n");
        }
    }

    private void EnableSnap()
    {
        ModeledPointOfSaleModifier.IsSnapEnabled = true;
    }

    private void DisableSnap()
    {
        ModeledPointOfSaleModifier.IsSnapEnabled = false;
    }

    /// <summary>
    /// Runs when the edit mode becomes SelectTool: it stops camera navigation, shows the select
    /// cursor and, if an item is set, lets the item react to the select tool.
    /// </summary>
    protected void SetSelectManipMode()
    {
        _cameraController.DisableAllCameraModes();
        UIMainController.Instance.Cursor.SetCursor("select");
        if (_modeledPosItem != null)
        {
            _modeledPosItem.OnSetSelectTool();
        }
    }

    public override void SetManipMode(ManipMode manipMode)
    {
        // ModifyItem leaves the manager's mode as it is and only returns to the select tool; any
        // other mode is passed to the manipulation manager, with the select cursor shown in both
        // cases.
        if (manipMode == ManipMode.ModifyItem)
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
            UIMainController.Instance.Cursor.SetCursor("select");
        }
        else
        {
            UIMainController.Instance.Cursor.SetCursor("select");
            _manipulationManager.ManipMode = manipMode;
        }
    }
}
