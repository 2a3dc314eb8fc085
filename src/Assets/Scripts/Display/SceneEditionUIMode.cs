/*
 * Editor-mode controller for a scene: it turns keyboard input events and UI action, edit-mode and
 * toggle callbacks into manipulation modes, cursor changes, camera views and commands sent to the
 * command manager. Awake fetches the singleton managers and the input listener. Enable registers
 * the UI listeners and pushes the current snap, grid, background, ruler and note states to the
 * toggles. Update polls input each frame. Exports and opening the guideline document may first ask
 * for a save, and quitting with unsaved changes is held back by a three-way popup until the user
 * decides.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using LORREDOR.CustomInput;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using CommonEnums;
using JetBrains.Annotations;
using Zenject;

public class SceneEditionUIMode : UIMode
{
    private InputEventListener m_inputEventListener;

    private GuidelineUIManager m_guidelineUIManager;
    private ManipulationsManager m_manipulationManager;
    private CommandManager _commandManager;
    private SnapManager m_snapManager;
    private GraphicsManager m_graphicsManager;
    private GuidelineCameraController m_cameraController;

    /// <summary>
    /// Set by the Left, Right, Top and Back view shortcuts; while set, the next FrontView event
    /// only clears it instead of moving the camera, so one FrontView press after any of those views
    /// is skipped.
    /// </summary>
    private bool m_overrideFrontViewShortcutEvent = false;
    /// <summary>
    /// One-shot flag: while true, the next Starify press or release event runs no command, and both
    /// handlers clear it whatever its value was.
    /// </summary>
    private bool m_overrideStarifyToggleState = false;
    /// <summary>
    /// Set only when the user picks quit-without-saving, so that the Application.Quit call that
    /// follows is not blocked again by WantsToQuit.
    /// </summary>
    private bool m_allowQuitting = false;

    private ExportHandlerFactory _exportHandlerFactory;
    private ExportModelFactory<IPNGExportModel> _pngExportModelFactory;
    private LazyInject<ISessionInfo> _sessionInfo;
    /// <summary>
    /// Latest selection reported by the multi-variant validator; it stays null until the first
    /// SelectionValidityChanged event, and the nextVariant shortcut checks for null and empty
    /// before using it.
    /// </summary>
    private List<Node> _selectedMultiVariantItems;

    /// <summary>
    /// Zenject calls this method through reflection to inject the export factories and the lazily
    /// resolved session info, whose Value is read only when an export or the document URL is
    /// needed.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(
        ExportHandlerFactory exportHandlerFactory,
        ExportModelFactory<IPNGExportModel> pngExportModelFactory,
        LazyInject<ISessionInfo> sessionInfo)
    {
        _exportHandlerFactory = exportHandlerFactory;
        _pngExportModelFactory = pngExportModelFactory;
        _sessionInfo = sessionInfo;
    }

    protected override void Awake()
    {
        base.Awake();

        // Unity calls WantsToQuit on every quit request, and a false return cancels that quit,
        // which is how unsaved changes hold the application open.
        Application.wantsToQuit += WantsToQuit;

        // Each manager is looked up only while its field is still null, so a reference that is
        // already set is kept.
        if (m_guidelineUIManager == null)
        {
            m_guidelineUIManager = GuidelineUIManager.GetInstance();
        }
        if (m_manipulationManager == null)
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }
        if (_commandManager == null)
        {
            _commandManager = CommandManager.GetInstance();
        }

        if (m_cameraController == null)
        {
            // The cast throws InvalidCastException if the main camera controller is not a
            // GuidelineCameraController.
            m_cameraController = (GuidelineCameraController)CameraController.Main;
        }
        if (m_snapManager == null)
        {
            m_snapManager = SnapManager.GetInstance();
        }
        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }

        // The listener starts on the "default" input mode, and the two calls below also make it
        // hear the camera-navigation and item-rescale modes, so shortcuts keep firing while those
        // modes are active.
        m_inputEventListener = new InputEventListener(InputController.Main, "default");

        m_inputEventListener.AddInputModeToListen("cameraNav");
        m_inputEventListener.AddInputModeToListen("rescaleItem");
    }

    /// <summary>
    /// Maps a toggle change onto the matching show or hide method or snap setting; toggle names not
    /// listed here, such as Focal or ShowCamera, fall through both branches and do nothing.
    /// </summary>
    private void EvaluateToggle(ToggleName name, bool state)
    {
        if (state)
        {
            // The Internal show and hide methods only write the manager value and do not call
            // TriggerToggle again, so handling a toggle change here cannot start another toggle
            // change.
            if (name == ToggleName.Snap)
                EnableSnap();
            else if (name == ToggleName.ShowGrid)
                ShowGridInternal();
            else if (name == ToggleName.ShowBackground)
                ShowBackgroundInternal();
            else if (name == ToggleName.ShowRulers)
                ShowRulers();
            else if (name == ToggleName.ShowAnnotations)
                ShowNotesInternal();
            else if (name == ToggleName.Starify)
                StarifyPressed();
        }
        else
        {
            if (name == ToggleName.Snap)
                DisableSnap();
            else if (name == ToggleName.ShowGrid)
                HideGridInternal();
            else if (name == ToggleName.ShowBackground)
                HideBackgroundInternal();
            else if (name == ToggleName.ShowRulers)
                HideRulers();
            else if (name == ToggleName.ShowAnnotations)
                HideNotes();
            else if (name == ToggleName.Starify)
                StarifyUnpressed();
        }
    }

    private void Start()
    {
        // Keeps _selectedMultiVariantItems updated from the validator's events, which the
        // nextVariant shortcut uses later.
        MultiVariantItemSelectionValidator multiVariantItemSelectionValidator = MultiVariantItemSelectionValidator.GetInstance();

        multiVariantItemSelectionValidator.SelectionValidityChanged += OnSelectionValidityChanged;
    }

    void OnSelectionValidityChanged(List<Node> selectedMultiVariantItems)
    {
        _selectedMultiVariantItems = selectedMultiVariantItems;
    }

    public override void Enable()
    {
        // Each UI action button is bound to a lambda that forwards to a private handler, so
        // clicking a button and pressing its shortcut in Update run the same code.
        UIMainController.Instance.SetActionListener(ActionName.Delete, () => DeleteSelectedItems());
        UIMainController.Instance.SetActionListener(ActionName.DeleteOnlyParent, () => DeleteSelectedItemsParentOnly());
        UIMainController.Instance.SetActionListener(ActionName.Group, () => GroupSelection());
        UIMainController.Instance.SetActionListener(ActionName.UnGroup, () => UnGroupSelection());
        UIMainController.Instance.SetActionListener(ActionName.HideSelected, () => HideSelection());
        UIMainController.Instance.SetActionListener(ActionName.HideUnselected, () => HideOthers());
        UIMainController.Instance.SetActionListener(ActionName.UnhideAll, () => UnhideAll());
        UIMainController.Instance.SetActionListener(ActionName.Freeze, () => LockSelection());
        UIMainController.Instance.SetActionListener(ActionName.UnfreezeAll, () => UnlockAll());
        UIMainController.Instance.SetActionListener(ActionName.CompositeSave, () => BuildComposite());
        UIMainController.Instance.SetActionListener(ActionName.CompositeBreak, () => BreakComposite());
        UIMainController.Instance.SetActionListener(ActionName.RotateAxis, () => RotateAxis());
        UIMainController.Instance.SetActionListener(ActionName.SnapShot, () => TakeSnapShot());
        UIMainController.Instance.SetActionListener(ActionName.CreateFloorPlan, () => CreateModelablePointOfSale());
        UIMainController.Instance.SetActionListener(ActionName.ImportItems, () => ShowImportItemsPanel());
        // Save goes straight to the scene manager, with no popup and no after-save callback.
        UIMainController.Instance.SetActionListener(ActionName.Save, () => SceneManager.GetInstance().Save());
        UIMainController.Instance.SetActionListener(ActionName.OpenGuidelineDoc, () => GuidelineDocPopup());
        UIMainController.Instance.SetActionListener(ActionName.ExportXLSX, () => ExcelExport());
        UIMainController.Instance.SetActionListener(ActionName.ExportPNG, () => PNGExportPopup());
        UIMainController.Instance.SetActionListener(ActionName.Help, () => HelpPopup());
        UIMainController.Instance.SetActionListener(ActionName.Settings, () => SettingsPopup());
        UIMainController.Instance.SetActionListener(ActionName.Warnings, () => WarningsPopup());

        // This is to synch the ManipMode acording to the active manipulator
        UIMainController.Instance.SetEditModeListener(EditMode.SelectTool, () => SetSelectManipMode());
        // Each listener sets the manipulation manager's mode and the cursor, so any code that
        // changes editMode, including SetManipMode below, ends up changing the manipulation mode.
        UIMainController.Instance.SetEditModeListener(EditMode.Move, () => SetMoveManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.Rotate, () => SetRotateManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.Scale, () => SetScaleManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.PutToScale, () => SetPutToScaleManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.AddRuler, () => SetRulerManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.AddAnnotation, () => SetNoteManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.Align, () => SetAlignManipMode());
        UIMainController.Instance.SetEditModeListener(EditMode.Space, () => SetSpacingManipMode());

        // Subscribed before the initial toggle states are pushed below, and removed again in
        // Disable.
        UIMainController.Instance.OnToggleChanged += EvaluateToggle;

        // Set initial button status to the current values
        UIMainController.Instance.TriggerToggle(ToggleName.Snap, m_snapManager.IsSnapEnabled);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, m_graphicsManager.ShowGrid);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, m_graphicsManager.ShowBackground);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, HUDRuler.ShowRulers);
        UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, HUDNoteV2Manager.Instance.ShowNotes);
        // Starify always starts unpressed when the mode is enabled, whatever it was before.
        UIMainController.Instance.TriggerToggle(ToggleName.Starify, false);

        m_guidelineUIManager.SynchUIManipMode();

        base.Enable();
    }

    public override void Disable()
    {
        // Only the toggle handler is removed here; the action and edit-mode listeners stay as they
        // were set in Enable.
        UIMainController.Instance.OnToggleChanged -= EvaluateToggle;

        base.Disable();
    }

    /// <summary>
    /// Every shortcut block is a separate if, so several shortcuts can act in the same frame; the
    /// exception is the view shortcuts, which form one else-if chain where only the first matching
    /// event in the order below is handled.
    /// </summary>
    protected override void Update()
    {
        // inputs
        if (m_inputEventListener.GetInputEvent("selectManipMode"))
        {
            SetManipMode(ManipMode.Select);
        }
        if (m_inputEventListener.GetInputEvent("moveManipMode"))
        {
            SetManipMode(ManipMode.Move);
        }
        if (m_inputEventListener.GetInputEvent("rotateManipMode"))
        {
            SetManipMode(ManipMode.Rotate);
        }
        if (m_inputEventListener.GetInputEvent("scaleManipMode"))
        {
            SetManipMode(ManipMode.PushPull);
        }
        if (m_inputEventListener.GetInputEvent("alignManipMode"))
        {
            SetManipMode(ManipMode.Align);
        }
        if (m_inputEventListener.GetInputEvent("spacingManipMode"))
        {
            SetManipMode(ManipMode.Spacing);
        }
        if (m_inputEventListener.GetInputEvent("panCameraMode"))
        {
            // The camera modes change only the UI edit mode and the cursor; the manipulation
            // manager is not called here.
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }
        if (m_inputEventListener.GetInputEvent("orbitCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }
        if (m_inputEventListener.GetInputEvent("walkCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
            UIMainController.Instance.Cursor.SetCursor("cameraWalk");
        }
        if (m_inputEventListener.GetInputEvent("zoomCameraMode"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
            UIMainController.Instance.Cursor.SetCursor("cameraZoom");
        }

        if (m_inputEventListener.GetInputEvent("toggleFieldOfView"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.Focal);
        }

        // View-oriented shortcuts
        if (m_inputEventListener.GetInputEvent("PerspectiveView"))
        {
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, true);
        }
        else if (m_inputEventListener.GetInputEvent("FrontView"))
        {
            // Example: pressing TopView sets the flag, then the next FrontView press only clears
            // it and leaves the camera where it is, and the FrontView press after that focuses the
            // front view.
            if (!m_overrideFrontViewShortcutEvent)
                m_cameraController.FocusOnScene(CameraController.ViewOrientation.Front, true);
            else
                m_overrideFrontViewShortcutEvent = false;
        }
        else if (m_inputEventListener.GetInputEvent("LeftView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Left, true);
        }
        else if (m_inputEventListener.GetInputEvent("RightView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Right, true);
        }
        else if (m_inputEventListener.GetInputEvent("TopView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Top, true);
        }
        else if (m_inputEventListener.GetInputEvent("BackView"))
        {
            m_overrideFrontViewShortcutEvent = true;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Back, true);
        }

        //annotation and rules
        if (m_inputEventListener.GetInputEvent("toggleRulers"))
        {
            // The new state is the inverse of the value read right now, so a press always flips
            // the current state instead of setting a fixed one.
            UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, !HUDRuler.ShowRulers);
        }
        if (m_inputEventListener.GetInputEvent("addRuler"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddRuler);
        }
        if (m_inputEventListener.GetInputEvent("toggleNotes"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, !HUDNoteV2Manager.Instance.ShowNotes);
        }
        if (m_inputEventListener.GetInputEvent("addNote"))
        {
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddAnnotation);
        }

        //options
        if (m_inputEventListener.GetInputEvent("toggleGrid"))
        {
            // Reads the grid state from the GraphicsManager singleton rather than from the cached
            // m_graphicsManager field used elsewhere.
            UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, !GraphicsManager.GetInstance().ShowGrid);
        }
        if (m_inputEventListener.GetInputEvent("toggleSnap"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.Snap, !m_snapManager.IsSnapEnabled);
        }
        if (m_inputEventListener.GetInputEvent("toggleBackground"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, !m_graphicsManager.ShowBackground);
        }
        if (m_inputEventListener.GetInputEvent("toggleStarify"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.Starify);
        }

        // edit
        if (m_inputEventListener.GetInputEvent("buildComposite"))
        {
            // BuildComposite saves through the scene manager directly and does not go through a
            // command, unlike the other edit shortcuts.
            BuildComposite();
        }
        if (m_inputEventListener.GetInputEvent("breakComposite"))
        {
            BreakComposite();
        }
        if (m_inputEventListener.GetInputEvent("takeSnapShot"))
        {
            TakeSnapShot();
        }
        if (m_inputEventListener.GetInputEvent("rotateAxis"))
        {
            RotateAxis();
        }
        if (m_inputEventListener.GetInputEvent("groupSelection"))
        {
            GroupSelection();
        }
        if (m_inputEventListener.GetInputEvent("ungroupSelection"))
        {
            UnGroupSelection();
        }
        if (m_inputEventListener.GetInputEvent("hideSelected"))
        {
            HideSelection();
        }
        if (m_inputEventListener.GetInputEvent("hideOthers"))
        {
            HideOthers();
        }
        if (m_inputEventListener.GetInputEvent("unhideAll"))
        {
            UnhideAll();
        }
        if (m_inputEventListener.GetInputEvent("lockSelected"))
        {
            LockSelection();
        }
        if (m_inputEventListener.GetInputEvent("unlockAll"))
        {
            UnlockAll();
        }

        //cameras
        if (m_inputEventListener.GetInputEvent("showCameraPanel"))
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowCamera);
        }

        if (m_inputEventListener.GetInputEvent("nextVariant"))
        {
            // A variant change runs only while the validator has reported at least one selected
            // multi-variant item.
            if (_selectedMultiVariantItems != null && _selectedMultiVariantItems.Count > 0)
                SetNextVariant();
        }
    }

    /// <summary>
    /// For the listed modes the manipulation mode is not written here: forcing the edit-mode value
    /// fires the edit-mode listeners registered in Enable, which set the manipulation mode. Only
    /// the default branch writes the manipulation manager directly.
    /// </summary>
    public override void SetManipMode(ManipMode manipMode)
    {
        switch (manipMode)
        {
            case ManipMode.Select:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.SelectTool);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;

            case ManipMode.Move:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Move);
                UIMainController.Instance.Cursor.SetCursor("move");
                break;

            case ManipMode.Rotate:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Rotate);
                UIMainController.Instance.Cursor.SetCursor("rotate");
                break;

            // PushPull is shown to the UI as the Scale edit mode, and the Scale listener maps it
            // back to PushPull.
            case ManipMode.PushPull:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Scale);
                UIMainController.Instance.Cursor.SetCursor("scale");
                break;

            // Ruler and note modes are reached this way too, so entering them also turns on rulers
            // or notes through their edit-mode listeners.
            case ManipMode.Ruler:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddRuler);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;

            case ManipMode.Note:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.AddAnnotation);
                UIMainController.Instance.Cursor.SetCursor("note");
                break;

            case ManipMode.Align:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Align);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;

            case ManipMode.Spacing:
                UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Space);
                UIMainController.Instance.Cursor.SetCursor("select");
                break;


            // Any mode without its own case, such as PutToScale, gets the select cursor and is
            // written straight into the manipulation manager without touching the UI edit mode.
            default:
                {
                    UIMainController.Instance.Cursor.SetCursor("select");
                    m_manipulationManager.ManipMode = manipMode;
                }
                break;
        }
    }

    private void RotateAxis()
    {
        _commandManager.SetCommand<RotateAxisCommand>();
    }

    private void SetSelectManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Select;
        UIMainController.Instance.Cursor.SetCursor("select");
    }

    private void SetMoveManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Move;
        UIMainController.Instance.Cursor.SetCursor("move");
    }

    private void SetRotateManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Rotate;
        UIMainController.Instance.Cursor.SetCursor("rotate");
    }

    private void SetScaleManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.PushPull;
        UIMainController.Instance.Cursor.SetCursor("scale");
    }

    /// <summary>
    /// Unlike the other listeners, this one leaves the cursor unchanged.
    /// </summary>
    private void SetPutToScaleManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.PutToScale;
    }

    /// <summary>
    /// Rulers are switched on if they are hidden, so a ruler added in this mode is visible; the
    /// toggle is triggered instead of writing HUDRuler directly, so the button state follows.
    /// </summary>
    private void SetRulerManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Ruler;
        UIMainController.Instance.Cursor.SetCursor("select");

        if (!HUDRuler.ShowRulers)
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowRulers, true);
        }
    }

    /// <summary>
    /// Notes are switched on if hidden, through the toggle, for the same reason as rulers in
    /// SetRulerManipMode.
    /// </summary>
    private void SetNoteManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Note;
        UIMainController.Instance.Cursor.SetCursor("note");

        if (!HUDNoteV2Manager.Instance.ShowNotes)
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, true);
        }
    }

    /// <summary>
    /// Sends the starify command with true unless OverrideStarifyToggleState just moved the toggle;
    /// clearing the flag afterwards means one override skips exactly one command.
    /// </summary>
    private void StarifyPressed()
    {
        if (!(m_overrideStarifyToggleState))
        {
            _commandManager.SetCommand<StarifySelectionCommand>(true);
        }
        m_overrideStarifyToggleState = false;
    }

    /// <summary>
    /// Same as StarifyPressed but sends false; the flag is cleared either way.
    /// </summary>
    private void StarifyUnpressed()
    {
        if (!(m_overrideStarifyToggleState))
        {
            _commandManager.SetCommand<StarifySelectionCommand>(false);
        }

        m_overrideStarifyToggleState = false;
    }

    private void SetAlignManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Align;
        UIMainController.Instance.Cursor.SetCursor("select");
    }

    private void SetSpacingManipMode()
    {
        m_manipulationManager.ManipMode = ManipMode.Spacing;
        UIMainController.Instance.Cursor.SetCursor("select");
    }

    /// <summary>
    /// The true argument is the only difference from DeleteSelectedItemsParentOnly, which passes
    /// false.
    /// </summary>
    private void DeleteSelectedItems()
    {
        m_manipulationManager.DeleteSelectedItems(true);
    }

    private void DeleteSelectedItemsParentOnly()
    {
        m_manipulationManager.DeleteSelectedItems(false);
    }

    private void GroupSelection()
    {
        _commandManager.SetCommand<GroupCommand>();
    }

    private void UnGroupSelection()
    {
        _commandManager.SetCommand<UngroupCommand>();
    }

    private void HideSelection()
    {
        _commandManager.SetCommand<HideSelectionCommand>();
    }

    private void HideOthers()
    {
        _commandManager.SetCommand<HideOthersCommand>();
    }

    private void UnhideAll()
    {
        _commandManager.SetCommand<UnhideAllCommand>();
    }

    private void LockSelection()
    {
        _commandManager.SetCommand<LockCommand>();
    }

    private void UnlockAll()
    {
        _commandManager.SetCommand<UnlockAllCommand>();
    }

    /// <summary>
    /// Passes the validator's current list as the command argument; it is only reached from Update
    /// after the non-empty check.
    /// </summary>
    private void SetNextVariant()
    {
        _commandManager.SetCommand<SetNextVariantCommand>(_selectedMultiVariantItems);
    }

    private void BuildComposite()
    {
        SceneManager.GetInstance().SaveSelectionAsComposite();
    }

    private void BreakComposite()
    {
        _commandManager.SetCommand<BreakCompositeCommand>();
    }

    private void EnableSnap()
    {
        m_snapManager.IsSnapEnabled = true;
    }

    private void DisableSnap()
    {
        m_snapManager.IsSnapEnabled = false;
    }

    /// <summary>
    /// Public setter writes the manager and also pushes the value to the toggle, so the button
    /// shows the new state; the Internal methods below only write the manager.
    /// </summary>
    public bool ShowGrid
    {
        get { return m_graphicsManager.ShowGrid; }
        set
        {
            m_graphicsManager.ShowGrid = value;

            UIMainController.Instance.TriggerToggle(ToggleName.ShowGrid, value);
        }
    }

    private void ShowGridInternal()
    {
        m_graphicsManager.ShowGrid = true;
    }

    private void HideGridInternal()
    {
        m_graphicsManager.ShowGrid = false;
    }

    public bool ShowBackground
    {
        get { return m_graphicsManager.ShowBackground; }
        set
        {
            m_graphicsManager.ShowBackground = value;

            UIMainController.Instance.TriggerToggle(ToggleName.ShowBackground, value);
        }
    }

    private void ShowBackgroundInternal()
    {
        m_graphicsManager.ShowBackground = true;
    }

    private void HideBackgroundInternal()
    {
        m_graphicsManager.ShowBackground = false;
    }

    private void ShowRulers()
    {
        HUDRuler.ShowRulers = true;
    }

    private void HideRulers()
    {
        HUDRuler.ShowRulers = false;
    }

    /// <summary>
    /// Unlike ShowGrid and ShowBackground, this setter does not write the note manager itself: it
    /// only triggers the toggle, so the value reaches HUDNoteV2Manager only through the
    /// toggle-change handling.
    /// </summary>
    public bool ShowNotes
    {
        get { return HUDNoteV2Manager.Instance.ShowNotes; }
        set
        {
            UIMainController.Instance.TriggerToggle(ToggleName.ShowAnnotations, value);
        }
    }

    private void ShowNotesInternal()
    {
        HUDNoteV2Manager.Instance.ShowNotes = true;
    }

    private void HideNotes()
    {
        HUDNoteV2Manager.Instance.ShowNotes = false;

    }

    private void TakeSnapShot()
    {
        DUISnapShot.Instance.TakeSnapShot();
    }

    /// <summary>
    /// Builds an OK-only popup whose title and text come from the action enum's name.
    /// </summary>
    private void NotImplementedYetPopup(ActionName action)
    {
        var popup = new PopupContext()
        {
            title = action.ToString(),
            text = "The action '" + action.ToString() + "' is not implemented yet",
            mode = PopupContext.Mode.Ok
        };

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Default);
    }

    /// <summary>
    /// Shows a Yes/No save prompt. Yes saves and runs afterSaveAction only if the save reports
    /// success; No only shows a warning notification, so the action does not run.
    /// </summary>
    private void MandatorySaveActionPopup(Action afterSaveAction)
    {
        var popup = new PopupContext()
        {
            title = UIMainController.Instance.Localize("popup.save.title"),
            text = UIMainController.Instance.Localize("guideline.popup.savemodification.export.message"),
            mode = PopupContext.Mode.YesNo
        };

        popup.okCallback = () =>
        {
            // Declared null first so the lambda can refer to itself and unregister after the first
            // save result, which stops later saves from running the action again.
            Action<bool> afterSaveCallback = null;

            afterSaveCallback = (bool success) =>
            {
                // unregister from the callback
                SceneManager.GetInstance().RemoveOnGuidelineSavedCallback(afterSaveCallback);

                if (success)
                    afterSaveAction.Invoke();
            };

            var sceneManager = SceneManager.GetInstance();
            // The callback is registered before Save is called, so a save result reported during
            // the Save call is still received.
            sceneManager.AddOnGuidelineSavedCallback(afterSaveCallback);
            sceneManager.Save();
        };

        popup.cancelCallback = () =>
        {
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(NotificationLevel.Warning,
                "guideline.popup.export.cancel", 3), NotificationSkin.Basic, true);
        };

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Save);
    }

    /// <summary>
    /// The three callbacks map to the popup buttons: OK saves and quits, Cancel keeps the
    /// application open, Alt quits without saving.
    /// </summary>
    private void OnQuitSaveActionPopup(Action saveAndQuitCallback, Action cancelCallback, Action dontSaveAndQuitCallback)
    {
        var popup = new PopupContext()
        {
            title = "Warning",
            text = UIMainController.Instance.Localize("guideline.popup.savemodification.message"),
            mode = PopupContext.Mode.OkCancelAlt
        };

        popup.okCallback = saveAndQuitCallback;
        popup.cancelCallback = cancelCallback;
        popup.altCallback = dontSaveAndQuitCallback;

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Save);
    }

    /// <summary>
    /// A read-only user is never asked to save: both unsaved changes and READ_AND_WRITE access are
    /// needed before an export or the document link waits on a save.
    /// </summary>
    private bool SceneNeedsSaving()
    {
        return GuidelineManager.GetInstance().HasChanged() && UIMainController.Instance.applicationRights.Value.accessMode == AccessMode.READ_AND_WRITE;
    }

    /// <summary>
    /// With no pending save, or read-only access, the export starts at once; otherwise it runs only
    /// after a successful save from the prompt.
    /// </summary>
    private void ExcelExport()
    {
        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(ExcelExportRequest);
        }
        else
        {
            ExcelExportRequest();
        }
    }

    private void GuidelineDocPopup()
    {
        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(OpenGuidelineDoc);
        }
        else
        {
            OpenGuidelineDoc();
        }
    }

    /// <summary>
    /// The link is built from the session's client base URL and element id; a failure to open it is
    /// logged and not rethrown.
    /// </summary>
    private void OpenGuidelineDoc()
    {
        var url = _sessionInfo.Value.ClientBaseUrl + "/guidelines/" + _sessionInfo.Value.ElementId + "/document";
        try
        {
            Application.OpenURL(url);
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to open url with the browser : " + url + "\n" + e);
        }
    }

    /// <summary>
    /// The Excel export sends no model, unlike the PNG export, which builds one.
    /// </summary>
    private void ExcelExportRequest()
    {
        ExportRequest("guideline.3d.notification.generatingExcel", ExportType.EXCEL, null);
    }

    private void PNGExportRequest()
    {
        // The PNG model uses the main authoring camera together with the export camera and UI
        // settings that the guideline manager holds when the request starts.
        var model = _pngExportModelFactory.Create();
        model.SetUseMainAuthoringCamera(true);
        model.SetExportCamera(GuidelineManager.GetInstance().GetExportCamera());
        model.SetUISettings(GuidelineManager.GetInstance().GetExportUISettings());

        ExportRequest("guideline.3d.notification.generatingPNG", ExportType.PNG, model);
    }

    /// <summary>
    /// Shows a loading notification, creates an export handler for the session element, and wires
    /// the two together: destroying the notification cancels the export, and the export's
    /// completion is sent to the notification.
    /// </summary>
    private void ExportRequest(string notificationText, ExportType exportType, IExportModel model)
    {
        var notificationData = new NotificationDataLoading(notificationText);
        var notification = NotificationFactory.NotificationController.DisplayNotification(notificationData,
            NotificationSkin.Loading, true);

        var exportHandler = _exportHandlerFactory.Create(_sessionInfo.Value.ElementId, exportType);
        notification.OnDestroyEvent += exportHandler.CancelExport;
        // The cast requires the notification returned for the Loading skin to be a
        // NotificationManagerLoading; any other type makes it throw InvalidCastException.
        exportHandler.CreateExport(model, ((NotificationManagerLoading)notification).OnExportEnd);
    }

    /// <summary>
    /// The popup is built before the save check, so the same OK/Cancel context is shown either at
    /// once or after a successful save, and OK starts the PNG export.
    /// </summary>
    private void PNGExportPopup()
    {
        var popup = new PopupContext()
        {
            mode = PopupContext.Mode.OkCancel,
            okCallback = PNGExportRequest
        };

        if (SceneNeedsSaving())
        {
            MandatorySaveActionPopup(() =>
            {
                UIMainController.Instance.DisplayPopup(popup, PopupSkin.PNGExport);
            });
        }
        else
        {
            UIMainController.Instance.DisplayPopup(popup, PopupSkin.PNGExport);
        }
    }

    private void HelpPopup()
    {
        PopupContext popup = new PopupContext("Help", null, PopupContext.Mode.Cancel);

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Help);
    }

    private void SettingsPopup()
    {
        PopupContext popup = new PopupContext("Settings", null, PopupContext.Mode.Cancel);

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Settings);
    }

    private void WarningsPopup()
    {
        PopupContext popup = new PopupContext("Warning", null, PopupContext.Mode.Cancel);

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.Warnings);
    }

    /// <summary>
    /// Setting a value that differs from the current toggle state arms the one-shot flag and moves
    /// the toggle. Example: toggle on, set false, then the flag becomes true and the toggle goes
    /// off, and StarifyUnpressed clears the flag without sending a command. Setting the same value
    /// does nothing.
    /// </summary>
    public bool OverrideStarifyToggleState
    {
        get { return m_overrideStarifyToggleState; }
        set
        {
            if (UIMainController.Instance.GetToggleState(ToggleName.Starify) != value)
            {
                m_overrideStarifyToggleState = true;
                UIMainController.Instance.TriggerToggle(ToggleName.Starify, value);
            }
        }
    }

    /// <summary>
    /// The OK callback reads requestedItems and importOption from the popup context when OK is
    /// pressed, so it uses whatever the popup holds at that point.
    /// </summary>
    private void ShowImportItemsPanel()
    {
        ImportItemsPopupContext popup = new ImportItemsPopupContext();
        popup.mode = PopupContext.Mode.OkCancel;
        popup.okCallback = () => _commandManager.SetCommand<ImportItemsCommand>(popup.requestedItems, popup.importOption);

        UIMainController.Instance.DisplayPopup(popup, PopupSkin.ImportItems);
    }

    private void CreateModelablePointOfSale()
    {
        // The selection is cleared first, so the new item is created with nothing selected.
        CommandManager.GetInstance().SetCommand<SelectCommand>(Node.Nothing);
        GameObject moduleObj = new GameObject("modelablePOS");
        ModeledPointOfSaleItem item = moduleObj.AddComponent<ModeledPointOfSaleItem>();
        // The new object is parented under the scene's root node before Init runs.
        item.transform.parent = SceneManager.GetInstance().GetRootNode().Transform;

        var model = new ModeledPointOfSaleItemModel();
        model.AddModifier(new ModeledPointOfSaleModifier());

        // Modify mode is not entered here but in the coroutine, after the item has had time to
        // finish being created.
        item.Init(-1, model);
        StartCoroutine(StartModifyModelablePointOfSale(item));
    }

    private IEnumerator StartModifyModelablePointOfSale(ModeledPointOfSaleItem createdModeledPosItem)
    {
        // Double wait on end of frame because element creation is asynchronous (including the model process)
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Unity's null check is also true for a destroyed object, so an item removed during the
        // two waits is skipped.
        if (createdModeledPosItem != null)
        {
            createdModeledPosItem.EnterModifyMode();
        }
    }

    /// <summary>
    /// An expired session always lets the quit through. Otherwise unsaved changes cancel the quit
    /// and show the save prompt, unless quit-without-saving was already chosen.
    /// </summary>
    public bool WantsToQuit()
    {
        if (!(GuidelineManager.GetInstance().IsSessionExpired))
        {
            if (GuidelineManager.GetInstance().HasChanged() && !m_allowQuitting)
            {
                Action saveAndQuit = () =>
                {
                    // Save-and-quit does not set m_allowQuitting, so the Quit that WaitForSaved
                    // calls passes only if HasChanged reports false once saving ends.
                    SceneManager.GetInstance().Save();
                    // The coroutine is started by name, so renaming WaitForSaved without changing
                    // this string stops the quit after saving.
                    StartCoroutine("WaitForSaved");
                };

                Action cancelAction = () => { };
                Action quitWithoutSaving = () =>
                {
                    m_allowQuitting = true;
                    Application.Quit();
                };
                OnQuitSaveActionPopup(saveAndQuit, cancelAction, quitWithoutSaving);

                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks every half second until the scene manager stops saving, then quits; as a do-while it
    /// always waits at least one half second, even if saving had already ended.
    /// </summary>
    private IEnumerator WaitForSaved()
    {
        do
        {
            yield return new WaitForSeconds(.5f);
        }
        while (SceneManager.GetInstance().IsSaving);
        Application.Quit();
    }
}
