/*
 * Connects library, toolbar and mouse input to scene editing, and runs as a single live component
 * per scene. Awake registers the instance and caches the other managers, and Start selects the
 * scene edition UI mode and listens for input events in the "default", "itemCreation" and
 * "guidelineImport" modes. The library handlers store the chosen item or guideline and switch the
 * input mode. Update then polls for the matching click, picks under the mouse, orients a dummy or
 * temporary object on the picked surface, and hands the result to CommandManager as a command
 * before input returns to "default". SetCurrentMode wires the toolbar's camera, view and undo/redo
 * buttons to the handlers below, and the folder callbacks pass library lists to OnListReceived
 * under a string key.
 */
using LORREDOR.CustomInput;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// State shared across frames: the pending item or guideline, a reused dummy item, and one-shot
/// flags that swallow a single radio-button callback.
/// </summary>
[AddComponentMenu("Guideline3d/Managers/Guideline UI manager")]
public class GuidelineUIManager : UIModeManager
{
    /// <summary>
    /// Filled once in Awake from the other managers, so they are in place before Start and Update
    /// use them.
    /// </summary>
    private ManipulationsManager m_manipulationManager;
    private GraphicsManager m_graphicsManager;
    private GuidelineCameraController m_cameraController;
    private CommandManager m_commandManager;
    private bool m_overrideCursorOverUI;

    /// <summary>
    /// Unity creates the component itself, so setup is done in Awake, Start and the injected Init
    /// rather than here.
    /// </summary>
    public GuidelineUIManager()
    {

    }

    /// <summary>
    /// Returns the instance stored in Awake, or null before any GuidelineUIManager has woken.
    /// </summary>
    public static GuidelineUIManager GetInstance()
    {
        return m_instance;
    }

    protected void Awake()
    {
        // A second instance removes only this component, not its GameObject, and returns before
        // caching anything, so the first instance stays the registered one.
        if (m_instance != null)
        {
            Logger.LogError("Guideline UI manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        m_manipulationManager = ManipulationsManager.GetInstance();
        m_graphicsManager = GraphicsManager.GetInstance();
        // The explicit cast requires the main camera controller to be a GuidelineCameraController;
        // any other type throws here.
        m_cameraController = (GuidelineCameraController)CameraController.Main;
        m_commandManager = CommandManager.GetInstance();
    }

    protected override void Start()
    {
        base.Start();

        // Runs before the input setup below; T's type name must parse to an InterfaceMode value in
        // SetCurrentMode.
        SetCurrentMode<SceneEditionUIMode>();

        // Without a main InputController the listener stays null, and Update then returns at once,
        // so no creation or import clicks are handled.
        if (InputController.Main)
        {
            m_inputController = InputController.Main;

            // The listener is bound to "default" and also to the two modes added below, so events
            // defined in the item creation and guideline import modes reach Update.
            m_inputEventListener = new InputEventListener(m_inputController, "default");

            m_inputEventListener.AddInputModeToListen("itemCreation");
            m_inputEventListener.AddInputModeToListen("guidelineImport");
        }
    }

    private void Update()
    {
        if (m_inputEventListener == null)
        {
            return;
        }

        // Only acts when the mouse is over a pickable or a snap collider; otherwise the event is
        // ignored and the input mode stays "itemCreation" for another try.
        if (m_inputEventListener.GetInputEvent("createItem"))
        {
            PickInfo l_pickInfo = m_manipulationManager.GetMouseHoverPickInfo();

            if (l_pickInfo.pickable != null || l_pickInfo.snapCollider != null)
            {
                Logger.Log("Create item : " + m_itemToCreate.Id + " at : " + l_pickInfo.pickPoint + "\n");
                
                Node l_selectedNode = null;
                // A pickable takes precedence over a snap collider when choosing the parent node.
                if (l_pickInfo.pickable == null)
                {
                    l_selectedNode = l_pickInfo.snapCollider.Node;
                }
                else
                {
                    l_selectedNode = l_pickInfo.pickable.Node;
                }

                // Built once from the asset manager's cube and then reused: after each creation it
                // is detached and hidden, not destroyed. The cube must have a child for
                // AssetTransform.
                if (m_dummyItem == null)
                {
                    GameObject l_dummyGo = AssetManager.GetInstance().GetCube();
                    l_dummyGo.name = "item_creator_dummy";
                    m_dummyItem = l_dummyGo.GetComponent<Item>();
                    m_dummyItem.Model = new ItemModel();
                    m_dummyItem.AssetTransform = l_dummyGo.transform.GetChild(0);
                }

                m_dummyItem.IsVisible = true;

                m_dummyItem.Parent = l_selectedNode;
                m_dummyItem.Transform.position = l_pickInfo.pickPoint;
                m_dummyItem.Transform.rotation = Quaternion.identity;

                SnapCollider l_snapToSetOnDrop = null;

                // For a parent whose id is -1, the dummy is lifted 0.001 units along world up.
                if (l_selectedNode.m_id == -1)
                {
                    m_dummyItem.Transform.position += .001f * Vector3.up;
                }
                // Three cases: a snap collider under the cursor is kept for the drop as it is; a
                // pickable sharing its collider with a snap collider gives its own snap collider;
                // otherwise the dummy gets a default drop and is oriented on the surface, and its
                // rotation stays identity in the first two cases.
                if (l_pickInfo.snapCollider != null)
                {
                    l_snapToSetOnDrop = l_pickInfo.snapCollider;
                }
                else if (l_pickInfo.pickable != null && l_pickInfo.pickable.IsSharingColliderWithSnapCollider)
                {
                    l_snapToSetOnDrop = l_pickInfo.pickable.SnapCollider;
                }
                else
                {
                    m_dummyItem.OnDrop(DropSnapType.Default, l_selectedNode);

                    // Order matters: the up axis is set first, the rotation about that up axis
                    // toward the camera relies on it, and the world-up step can override that turn
                    // on steep surfaces.
                    AlignUpAxisOnPickSurface(m_dummyItem.transform, l_pickInfo.pickNormal);
                    AlignForwardAxisOnCamera(m_dummyItem.transform);
                    ApproximateWorldUpAxis(m_dummyItem.transform);
                }

                // The command receives the dummy's final world position and rotation and its
                // model's DropSnapType, so all placement is computed on the dummy before the real
                // item exists.
                m_commandManager.SetCommand<LORREDOR.Displayer.Commands.CreateItemCommand>(
                      m_itemToCreate.Id
                    , m_itemToCreate.Is2DFixture
                    , m_itemToCreate.SourceUrl
                    , m_dummyItem.Transform.position
                    , m_dummyItem.Transform.rotation
                    , l_selectedNode
                    , m_dummyItem.Model.DropSnapType
                    , true
                    , l_snapToSetOnDrop
                    );

                // Returning to "default" means one click creates one item; the dummy is then
                // detached and hidden, and the snap picking turned on by LibraryItemHandler is
                // turned off.
                m_inputController.SetActiveInputMode("default");

                m_dummyItem.Parent = null;
                m_dummyItem.IsVisible = false;

                m_manipulationManager.EnableSnapColliderPicking = false;
                GetInstance().SetManipMode(ManipMode.Move);
            }
        }

        // Undoes the input mode and snap picking changes made by LibraryItemHandler without
        // creating anything.
        if (m_inputEventListener.GetInputEvent("cancelItemCreation"))
        {
            m_inputController.SetActiveInputMode("default");
            m_manipulationManager.EnableSnapColliderPicking = false;
        }

        if (m_inputEventListener.GetInputEvent("importGuideline"))
        {
            PickInfo l_pickInfo = m_manipulationManager.GetMouseHoverPickInfo();

            // Import only accepts pickables, since snap collider picking is not enabled for
            // guidelines.
            if (l_pickInfo.pickable != null)
            {
                if (m_guidelineToImport.Type == _guidelineTypes.Guideline2D)
                {
                    // A temporary object under the picked node gets the same three alignment steps
                    // as an item. Only its resulting world rotation is kept, and DestroyImmediate
                    // removes it within this frame.
                    var tmpGo = new GameObject("dummy");
                    tmpGo.transform.SetParent(l_pickInfo.pickable.Node.transform, false);
                    tmpGo.transform.position = l_pickInfo.pickPoint;
                    tmpGo.transform.rotation = Quaternion.identity;

                    AlignUpAxisOnPickSurface(tmpGo.transform, l_pickInfo.pickNormal);
                    AlignForwardAxisOnCamera(tmpGo.transform);
                    ApproximateWorldUpAxis(tmpGo.transform);

                    var worldRotation = tmpGo.transform.rotation;

                    GameObject.DestroyImmediate(tmpGo);

                    m_commandManager.SetCommand<LORREDOR.Displayer.Commands.Import2dGuidelineCommand>(
                          m_guidelineToImport.Id
                        , l_pickInfo.pickPoint
                        , worldRotation
                        , l_pickInfo.pickable.Node
                        );
                }
                else if (m_guidelineToImport.Type == _guidelineTypes.Guideline3D)
                {
                    // 3D guidelines get only the point and parent node, with no computed rotation.
                    m_commandManager.SetCommand<LORREDOR.Displayer.Commands.Import3dGuidelineCommand>(
                          m_guidelineToImport.Id
                        , l_pickInfo.pickPoint
                        , l_pickInfo.pickable.Node
                        );
                }
                else
                {
                    Logger.LogError("Cannot import guideline " + m_guidelineToImport.Id + ", unknown type " + m_guidelineToImport.Type);
                }

                // Input returns to "default" only when something was picked, while the switch to
                // Move below runs on every import event.
                m_inputController.SetActiveInputMode("default");
            }

            GetInstance().SetManipMode(ManipMode.Move);

        }
    }

    /// <summary>
    /// Turns the transform in world space about up × normal by the angle between them, so local up
    /// lands on the normal. Example: up (0,1,0) and normal (1,0,0) give a 90° turn about (0,0,-1).
    /// When the two are nearly opposite the cross product is close to zero and useless, so the
    /// transform is flipped 180° about its own right axis instead.
    /// </summary>
    private void AlignUpAxisOnPickSurface(Transform itemTransform, Vector3 pickNormal)
    {
        Vector3 up = itemTransform.up;
        if (Vector3.Dot(up, pickNormal) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(up, pickNormal);
            Vector3 axis = Vector3.Cross(up, pickNormal);
            itemTransform.Rotate(axis, angle, Space.World);
        }
        else
        {
            itemTransform.Rotate(Vector3.right, 180f, Space.Self);
        }
    }

    /// <summary>
    /// Expresses the camera's right direction in item space and picks whichever of local x or z it
    /// follows more closely, then turns about local up by 180° or ±90° so local +x points along
    /// that axis. Example: (0.2, 0, 0.9) has z dominant and positive, so −90° brings local +x onto
    /// the former +z.
    /// </summary>
    private void AlignForwardAxisOnCamera(Transform itemTransform)
    {
        Vector3 cameraRightDirInItemSpace = itemTransform.InverseTransformDirection(CameraController.Main.transform.right);

        if (Mathf.Abs(cameraRightDirInItemSpace.x) > Mathf.Abs(cameraRightDirInItemSpace.z))
        {
            if (cameraRightDirInItemSpace.x < 0)
            {
                itemTransform.Rotate(Vector3.up, 180f, Space.Self);
            }
        }
        else
        {
            if (cameraRightDirInItemSpace.z > 0)
            {
                itemTransform.Rotate(Vector3.up, -90f, Space.Self);
            }
            else
            {
                itemTransform.Rotate(Vector3.up, 90f, Space.Self);
            }
        }
    }

    /// <summary>
    /// Turns the item about its own up axis so local forward points toward world up as seen in the
    /// item's XZ plane. The projection's length is the sine of the angle between world up and the
    /// item's up, so the 0.5 squared threshold skips items tilted less than 45°, such as those on a
    /// floor, which keep their camera-based turn.
    /// </summary>
    private void ApproximateWorldUpAxis(Transform itemTransform)
    {
        Vector3 worldUpInItemSpace = itemTransform.InverseTransformDirection(Vector3.up); //world up axis in local space
        Vector3 worldUpProjOnLocalPlane = worldUpInItemSpace - worldUpInItemSpace.y * Vector3.up; //projected on the horizontal plane of the item

        if (worldUpProjOnLocalPlane.sqrMagnitude > .5f) //if world up vector is not degenerated after projection
        {
            // Normalizing is required for the −1 dot test below to detect opposite directions.
            // Example: on a wall whose world up maps to (0,0,−1) in item space, the dot is −1 and
            // the else branch turns 180°.
            worldUpProjOnLocalPlane.Normalize();

            Vector3 forward = Vector3.forward;
            if (Vector3.Dot(forward, worldUpProjOnLocalPlane) > -1 + MathUtils.dotEpsilon)
            {
                float angle = Vector3.Angle(forward, worldUpProjOnLocalPlane);
                Vector3 axis = Vector3.Cross(forward, worldUpProjOnLocalPlane);
                itemTransform.Rotate(axis, angle, Space.Self);
            }
            else
            {
                itemTransform.Rotate(Vector3.up, 180f, Space.Self);
            }
        }
    }

    public override void SetCurrentMode<T>()
    {
        // typeof(T).ToString() gives the full type name, matched without regard to case;
        // Enum.Parse throws if no InterfaceMode value has that name.
        UIMainController.Instance.interfaceMode.Value = (InterfaceMode) Enum.Parse(typeof(InterfaceMode), typeof(T).ToString(), true);
        Logger.Log("SetCurrentMode : " + UIMainController.Instance.interfaceMode.Value.ToString() + "\n");

        // Runs on every mode change, passing the same handlers each time, before the base class
        // switches modes.
        UIMainController.Instance.SetEditModeListener(EditMode.Pan, SetPanCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Orbit, SetOrbitCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Walk, SetWalkCameraMode);
        UIMainController.Instance.SetEditModeListener(EditMode.Zoom, SetZoomMode);

        UIMainController.Instance.SetActionListener(ActionName.ViewPerspective, FocusOnScenePerspective);
        UIMainController.Instance.SetActionListener(ActionName.ViewFront, FocusOnSceneFront);
        UIMainController.Instance.SetActionListener(ActionName.ViewBack, FocusOnSceneBack);
        UIMainController.Instance.SetActionListener(ActionName.ViewLeft, FocusOnSceneLeft);
        UIMainController.Instance.SetActionListener(ActionName.ViewRight, FocusOnSceneRight);
        UIMainController.Instance.SetActionListener(ActionName.ViewTop, FocusOnSceneTop);

        UIMainController.Instance.SetActionListener(ActionName.Undo, Undo);
        UIMainController.Instance.SetActionListener(ActionName.Redo, Redo);

        // These functions report whether a button is enabled: undo and redo when their stacks are
        // non-empty, unhide-all when any scene node is hidden.
        UIMainController.Instance.SetActivationFunction(ActionName.Undo, ActivateUndoButton);
        UIMainController.Instance.SetActivationFunction(ActionName.Redo, ActivateRedoButton);
        UIMainController.Instance.SetActivationFunction(ActionName.UnhideAll, ActivateUnhideAllButton);

        base.SetCurrentMode<T>();
    }

    private string m_toggleEnabledState = "On";
    private string m_toggleDisabledState = "Off";

    /// <summary>
    /// Zenject fills these through Init; the lazy ones are resolved on first Value access, in
    /// GetItemInfoHandler. _guidelineTypes is compared in Update, so injection must happen before a
    /// guideline import.
    /// </summary>
    LazyInject<IItemSheetUrlProvider> _itemSheetUrlProvider;
    LazyInject<ISessionInfo> _sessionInfo;
    IGuidelineTypes _guidelineTypes;

    /// <summary>
    /// The first argument names the list: "storeComponents", "catalog" or "userguidelines".
    /// </summary>
    public event Action<string, List<IFolderItem>> OnListReceived;

    [Inject]
    [UsedImplicitly]
    void Init(
        LazyInject<IItemSheetUrlProvider> itemSheetUrlProvider,
        LazyInject<ISessionInfo> sessionInfo,
        IGuidelineTypes guidelineTypes
        )
    {
        _itemSheetUrlProvider = itemSheetUrlProvider;
        _sessionInfo = sessionInfo;
        _guidelineTypes = guidelineTypes;
    }

    public void OnStoreComponentFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Store component items folders loaded" + " - Time : " + Time.time + "\n", Logger.DebugMask.REQUEST);

        // Null lists are dropped, so subscribers only receive non-null lists.
        if (folderItems != null)
        {
            OnListReceived?.Invoke("storeComponents", folderItems);
        }
    }

    private void OnCatalogFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Library items folders loaded" + " - Time : " + Time.time + "\n", Logger.DebugMask.REQUEST);

        if (folderItems != null)
        {
            OnListReceived?.Invoke("catalog", folderItems);
        }
    }

    public void OnUserGuidelineFoldersReceived(List<IFolderItem> folderItems)
    {
        Logger.Log("Library user folder folders loaded" + " - Time : " + Time.time + "\n", Logger.DebugMask.REQUEST);

        if (folderItems != null)
        {
            OnListReceived?.Invoke("userguidelines", folderItems);
        }
    }

    /// <summary>
    /// Sends three folder requests whose results come back through the handlers above, each
    /// forwarded to OnListReceived under its own key.
    /// </summary>
    public void InitLibrary()
    {
        Logger.Log("Init library" + " - Time : " + Time.time + "\n", Logger.DebugMask.REQUEST);

        ServicesManager.GetInstance().GetCatalogFolders(OnCatalogFoldersReceived);
        ServicesManager.GetInstance().GetUserGuidelineFolders(OnUserGuidelineFoldersReceived);
        ServicesManager.GetInstance().GetStoreComponentFolders(OnStoreComponentFoldersReceived);
    }

    private void Undo()
    {
        m_commandManager.Undo();
    }

    private void Redo()
    {
        m_commandManager.Redo();
    }

    private bool ActivateUndoButton()
    {
        return (m_commandManager.GetUndoStack().Count != 0);
    }

    private bool ActivateRedoButton()
    {
        return (m_commandManager.GetRedoStack().Count != 0);
    }

    private bool ActivateUnhideAllButton()
    {
        return (SceneManager.GetInstance().AnyHiddenNodes());
    }

    private void FocusOnScenePerspective()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, true);
    }

    private void FocusOnSceneFront()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Front, true);
    }

    private void FocusOnSceneBack()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Back, true);
    }

    private void FocusOnSceneLeft()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Left, true);
    }

    private void FocusOnSceneRight()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Right, true);
    }

    private void FocusOnSceneTop()
    {
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Top, true);
    }

    /// <summary>
    /// Forwards to the current UI mode, so it needs a mode set first, which Start does.
    /// </summary>
    public void SetManipMode(ManipMode manipMode)
    {
        m_currentUiMode.SetManipMode(manipMode);
    }

    /// <summary>
    /// Write-only: in scene edition mode the value goes through that mode; in any other mode it
    /// goes straight to the notes manager. The two properties below follow the same rule with the
    /// graphics manager.
    /// </summary>
    public bool ShowNotes
    {
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
            {
                (m_currentUiMode as SceneEditionUIMode).ShowNotes = value;
            }
            else
            {
                HUDNoteV2Manager.Instance.ShowNotes = value;
            }
        }
    }

    public bool ShowBackground
    {
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
            {
                (m_currentUiMode as SceneEditionUIMode).ShowBackground = value;
            }
            else
            {
                m_graphicsManager.ShowBackground = value;
            }
        }
    }

    public bool ShowGrid
    {
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
            {
                (m_currentUiMode as SceneEditionUIMode).ShowGrid = value;
            }
            else
            {
                m_graphicsManager.ShowGrid = value;
            }
        }
    }

    /// <summary>
    /// Reads false outside scene edition mode, and writes in other modes are ignored.
    /// </summary>
    public bool OverrideStarifyToggleState
    {
        get
        {
            return (m_currentUiMode is SceneEditionUIMode) && (m_currentUiMode as SceneEditionUIMode).OverrideStarifyToggleState;
        }
        set
        {
            if (m_currentUiMode is SceneEditionUIMode)
            {
                (m_currentUiMode as SceneEditionUIMode).OverrideStarifyToggleState = value;
            }
        }
    }

    public void SynchUIManipMode()
    {
        SetManipMode(m_manipulationManager.ManipMode);
    }

    public void SetPreviouslySelectedRadioButton()
    {
        UIMainController.Instance.editMode.RestorePreviousValue();
    }

    /// <summary>
    /// One-shot flags set by the Select methods below and cleared by the matching camera mode
    /// callback on its next run.
    /// </summary>
    bool m_disablePanCameraModeCallbackOnce;
    bool m_disableOrbitCameraModeCallbackOnce;

    /// <summary>
    /// Moves the radio button and cursor to pan; if the forced event reaches SetPanCameraMode, the
    /// flag makes it clear itself instead of turning pan on again. The orbit version works the same
    /// way.
    /// </summary>
    public void SelectPanCameraModeRadioButton()
    {
        m_disablePanCameraModeCallbackOnce = true;
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
        UIMainController.Instance.Cursor.SetCursor("cameraPan");
    }

    public void SelectOrbitCameraModeRadioButton()
    {
        m_disableOrbitCameraModeCallbackOnce = true;
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
        UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
    }

    /// <summary>
    /// The listener registered for the Pan button; it enables pan on the camera unless a Select
    /// call asked to skip this one run.
    /// </summary>
    public void SetPanCameraMode()
    {
        if (!m_disablePanCameraModeCallbackOnce)
        {
            m_cameraController.PanCameraEnabled = true;
            UIMainController.Instance.Cursor.SetCursor("cameraPan");
        }
        else
        {
            m_disablePanCameraModeCallbackOnce = false;
        }
    }

    public void SetOrbitCameraMode()
    {
        if (!m_disableOrbitCameraModeCallbackOnce)
        {
            m_cameraController.OrbitCameraEnabled = true;
            UIMainController.Instance.Cursor.SetCursor("cameraOrbit");
        }
        else
        {
            m_disableOrbitCameraModeCallbackOnce = false;
        }
    }

    public void SetWalkCameraMode()
    {
        m_cameraController.WalkCameraEnabled = true;
        UIMainController.Instance.Cursor.SetCursor("cameraWalk");
    }

    public void SetZoomMode()
    {
        m_cameraController.ZoomCameraEnabled = true;
        UIMainController.Instance.Cursor.SetCursor("cameraZoom");
    }

    /// <summary>
    /// Unlike the Select methods these set no flag, so the registered listener runs in full and
    /// also changes the camera mode.
    /// </summary>
    public void SynchPanCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Pan);
    }

    public void SynchOrbitCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Orbit);
    }

    public void SynchWalkCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Walk);
    }

    public void SynchZoomCameraMode()
    {
        UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.Zoom);
    }

    private static GuidelineUIManager m_instance;

    private InputController m_inputController;
    private InputEventListener m_inputEventListener;
    private ICatalogItem m_itemToCreate;
    private IElement m_guidelineToImport;
    private Item m_dummyItem;

    public Action<string> OnSelectStoreComponentToImportCallback;

    /// <summary>
    /// Accepts only catalog items. It switches input to "itemCreation" so createItem clicks reach
    /// Update, and enables snap collider picking so snap colliders can be hit there.
    /// </summary>
    public void LibraryItemHandler(IElement item)
    {
        m_itemToCreate = item as ICatalogItem;
        if (m_itemToCreate == null)
        {
            Logger.LogError("Element " + item?.Id + " is not a valid item and cannot be created!");
            return;
        }

        m_inputController.SetActiveInputMode("itemCreation");
        UIMainController.Instance.Cursor.SetCursor("createItem");

        m_manipulationManager.EnableSnapColliderPicking = true;
    }

    public void LibraryGuidelineHandler(IElement guideline)
    {
        // Assigned before the null check, so a null argument also clears the pending guideline.
        m_guidelineToImport = guideline;
        if (m_guidelineToImport == null)
        {
            Logger.LogError("Guideline to import is null!");
            return;
        }

        m_inputController.SetActiveInputMode("guidelineImport");
        UIMainController.Instance.Cursor.SetCursor("createItem");
    }

    public void LibraryStoreComponentHandler(IElement item)
    {
        // Passes only the element's id to the subscriber; nothing is created here.
        OnSelectStoreComponentToImportCallback?.Invoke(item.Id);
    }

    public void ReplaceItemHandler(IElement elementToReplaceBy)
    {
        // Does nothing without a selection. Items whose type name equals the composite 3D object
        // type are flagged as complex for the replace command.
        if (m_manipulationManager.SelectedNodes.Count > 0)
        {
            ICatalogItem l_item = elementToReplaceBy as ICatalogItem;
            if (l_item == null)
            {
                Logger.LogError("Element " + elementToReplaceBy?.Id + " is not a valid item and cannot be created!");
                return;
            }

            bool l_isComplex = false;
            if (l_item.Type == ItemTypes.GetInstance().CompositeObject3D.Name)
            {
                l_isComplex = true;
            }

            m_commandManager.SetCommand<LORREDOR.Command.ReplaceCommand>(
                  l_item.Id
                , l_isComplex
                , l_item.Is2DFixture
                , l_item.SourceUrl
                );

            // A replacement ends any pending item creation, returning input to "default",
            // resyncing the manipulation mode and turning snap picking off.
            if (m_inputController.IsInputModeActive("itemCreation"))
            {
                m_inputController.SetActiveInputMode("default");
                GetInstance().SynchUIManipMode();
            }
            if (m_manipulationManager.EnableSnapColliderPicking)
            {
                m_manipulationManager.EnableSnapColliderPicking = false;
            }
        }
    }

    public void GetItemInfoHandler(string itemExtId)
    {
        Logger.Log("navigate to item " + itemExtId);

        // Builds the item sheet address from the session's client base URL and the item's external
        // id, resolving both lazy services here.
        var url = _itemSheetUrlProvider.Value.GetUrl(_sessionInfo.Value.ClientBaseUrl, itemExtId);

        try
        {
            // A failure to open the browser is logged rather than passed on to the caller.
            Application.OpenURL(url);
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to open url with the browser : " + url + "\n" + e, null);
        }
    }
}
