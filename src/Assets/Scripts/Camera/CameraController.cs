/*
 * Drives a Unity camera in several ways. It keeps a horizontal field of view clamped between 2 and
 * 135 degrees and derives the camera's vertical fieldOfView from it and the aspect ratio. It
 * animates camera moves between waypoints over several frames, and it frames a selection or the
 * visible scene children in orthographic or perspective projection. Controllers register
 * themselves by name in a static dictionary so other code can find them, and "main" is served
 * through the Main property. Camera modes are sibling CameraMode components collected and disabled
 * in Start; SetCurrentMode enables one at a time, switching input to "cameraNav" and remembering
 * the previous input mode for SetCurrentModeNull to restore.
 */
using UnityEngine;
using System.Collections.Generic;
using LORREDOR.CustomInput;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;
using LORREDOR.Collision;
using LORREDOR.UI.Interface;

/// <summary>
/// Base class for camera controllers
/// Modes are defined by inheriting from CameraMode
/// Modes are stored in a dictionary using their type as key
/// Modes are activated/disabled via SetCurrentMode/SetCurrentModeNull()
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Camera controller")]
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Key under which this controller is registered in the static controller dictionary;
    /// GetCameraController looks controllers up by this string, and Main asks for "main".
    /// </summary>
    public string m_name = "main";
    /// <summary>
    /// Margin used when framing in orthographic projection: it is added to the camera's back-off
    /// distance and to the far plane, and the near plane is set just below it.
    /// </summary>
    public float _minOrthoNearClipPlane = 0.01f;
    public ICameraBase SourceAuthoringCamera;
    protected Transform m_transform;
    protected Camera m_camera;
    /// <summary>
    /// Filled in Start with one entry per CameraMode component on this object, keyed by its
    /// concrete type, so SetCurrentMode&lt;T&gt; finds a mode by exact type; two modes of the same
    /// type would make Dictionary.Add throw.
    /// </summary>
    protected Dictionary<System.Type, CameraMode> m_cameraModes;
    protected CameraMode m_currentCameraMode;
    protected InputController m_inputController;
    /// <summary>
    /// Created in Start only when no ScreenshoterManager instance exists and InputController.Main
    /// is set; otherwise it stays null and CameraInput returns null.
    /// </summary>
    protected InputEventListener m_cameraInputEventListener;
    /// <summary>
    /// Input mode that was active before SetCurrentMode switched to "cameraNav"; SetCurrentModeNull
    /// restores it and then clears it, so it is restored only once.
    /// </summary>
    protected string m_lastInputModeName;
    protected GraphicsManager m_graphicsManager;
    public float m_defaultFarClipPlane = 1000.0f;
    /// <summary>
    /// Duration in seconds that FocusOnScene uses when a transition is requested.
    /// </summary>
    public float m_viewsTransitionDuration = 0.5f;
    /// <summary>
    /// Scales the horizontal half-angle tangent used when framing in perspective; values below 1
    /// shrink the usable width, so the computed camera distance grows.
    /// </summary>
    public float m_viewportWidthFocusShrinkFactor = 1.0f;
    /// <summary>
    /// True while UpdateTransition is interpolating between the two waypoints; FocusOnScene does
    /// nothing while it is set.
    /// </summary>
    protected bool m_isInTransition;
    bool m_initialized = false;
    /// <summary>
    /// Extent of the last orthographic focus along the camera's right, up and forward axes;
    /// SceneOrthoSize exposes only its x and y.
    /// </summary>
    private Vector3 m_sceneOrthoSize = Vector2.zero;
    /// <summary>
    /// When false, OnPostRender does not forward the call to GraphicsManager.
    /// </summary>
    public bool renderGraphicsManager = true;
    /// <summary>
    /// Target view for FocusOnScene; Current keeps the camera's present rotation.
    /// </summary>
    public enum ViewOrientation
    {
        Custom, // This is the perspective first scene view
        Oblique,
        Front,
        Back,
        Left,
        Right,
        Top,
        Bottom,
        Current
    }
    /// <summary>
    /// Orientation used by the last FocusOnScene call; the Custom case compares against it to
    /// decide whether to keep the current rotation.
    /// </summary>
    ViewOrientation m_currentViewOrientation = ViewOrientation.Custom;
 
    /// <summary>
    /// Start and end states of the running transition, set by Transition and read each frame by
    /// UpdateTransition.
    /// </summary>
    CameraWayPoint m_transitionBeginWaypoint;
    CameraWayPoint m_transitionEndWaypoint;
    /// <summary>
    /// Seconds the transition lasts and seconds elapsed so far; their ratio is the interpolation
    /// factor, and reaching 1 ends the transition.
    /// </summary>
    float m_transitionDuration;
    float m_transitionTime;

    //HOROZONTAL FOV
    float m_horizontalFov;
    /// <summary>
    /// Clamp range for the horizontal field of view in degrees; the minimum is what SetFlatView
    /// applies.
    /// </summary>
    const float _minHFov = 2.0f;
    const float _maxHFov = 135.0f;
    /// <summary>
    /// Field of view that SetStandardView and Awake apply.
    /// </summary>
    const float _standardHFov = 60.0f;

    /// <summary>
    /// Screen size seen last; Update compares it with Screen each frame to detect a resize.
    /// </summary>
    private int screenWidth;
    private int screenHeight;

    /// <summary>
    /// Horizontal field of view in degrees; the setter derives the camera's vertical fieldOfView
    /// from it.
    /// </summary>
    public float HorizontalFov
    {
        get
        {
            return m_horizontalFov;
        }
        set
        {
            GetMinNearClipPlaneForFOV(m_horizontalFov);

            // Clamps to 2..135 degrees; for example 150 becomes 135 and 1 becomes 2.
            if (value > _maxHFov)
                m_horizontalFov = _maxHFov;
            else if (value < _minHFov)
                m_horizontalFov = _minHFov;
            else
                m_horizontalFov = value;

            // Unity's fieldOfView is vertical, so the clamped horizontal angle is converted with
            // the current aspect; with aspect 16/9, a 60 degree horizontal fov gives about 36
            // degrees vertical.
            m_camera.fieldOfView = GetVerticalFov(m_horizontalFov, m_camera.aspect);

            // Notifies the UI after every assignment, including those made each frame by a running
            // transition.
            UIMainController.FireFovChanged();


        }
    }

    /// <summary>
    /// Horizontal fov mapped linearly onto 0..1 across the clamp range; for example 68.5 degrees
    /// reads as 0.5. The setter goes through Mathf.Lerp and HorizontalFov, so out-of-range input is
    /// clamped.
    /// </summary>
    public float HorizontalFovPercentage
    {
        get
        {
            return (m_horizontalFov - _minHFov) / (_maxHFov - _minHFov);
        }
        set
        {
            HorizontalFov = Mathf.Lerp(_minHFov, _maxHFov, value);
        }
    }

    /// <summary>
    /// Converts through the half-angle tangents, which scale with the aspect ratio: tan(h/2) =
    /// tan(v/2) * aspect. GetVerticalFov is its inverse.
    /// </summary>
    private float GetHorizontalFov(float verticalFov, float aspect)
    {
        return 2 * Mathf.Atan(Mathf.Tan(verticalFov * Mathf.Deg2Rad * 0.5f) * aspect) * Mathf.Rad2Deg;
    }

    private float GetVerticalFov(float horizontalFov, float aspect)
    {
        return 2 * Mathf.Atan(Mathf.Tan(horizontalFov * Mathf.Deg2Rad * 0.5f) / aspect) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Switches to the 2 degree minimum fov. With adjustDistance the camera is first moved so the
    /// object at the viewport centre keeps its apparent size; that call must come before the
    /// assignment because it reads the current fov.
    /// </summary>
    public void SetFlatView(bool adjustDistance)
    {
        if (adjustDistance)
            AdjustDistance(_minHFov);

        HorizontalFov = _minHFov;
    }

    /// <summary>
    /// Same as SetFlatView, but for the 60 degree standard fov.
    /// </summary>
    public void SetStandardView(bool adjustDistance)
    {
        if (adjustDistance)
            AdjustDistance(_standardHFov);

        HorizontalFov = _standardHFov;
    }

    /// <summary>
    /// Comparison with a small tolerance, true only when the fov sits at that preset value, whether
    /// set directly or reached by clamping.
    /// </summary>
    public bool IsInFlatView()
    {
        return Mathf.Abs(m_horizontalFov - _minHFov) < 0.00001f;
    }

    public bool IsInStandardView()
    {
        return Mathf.Abs(m_horizontalFov - _standardHFov) < 0.00001f;
    }

    /// <summary>
    /// Keeps the near plane from dropping below the minimum GetMinNearClipPlaneForFOV gives for the
    /// current fov; that minimum grows as the fov narrows.
    /// </summary>
    public void SetSafeNearClipPlane(float nearClipPlane)
    {
        float minNearClipDistance = GetMinNearClipPlaneForFOV(m_horizontalFov);
        m_camera.nearClipPlane = Mathf.Max(nearClipPlane, minNearClipDistance);
    }
    /// <summary>
    /// Moves the camera along its view direction so that the pickable object
    /// under the viewport centre keeps its apparent size when the FOV changes
    /// to the given value. The distance is limited by the far clip plane.
    /// </summary>
    /// <param name="newFov">the horizontal field of view about to be applied</param>
    public void AdjustDistance(float newFov)
    {
        // Without a collision manager there is nothing to ray cast against, so the camera is left
        // in place.
        if (CollisionManager.GetInstance() == null)
            return;

        // Only objects on the pickable layer count; the ray starts at the viewport centre, follows
        // the view direction and reaches as far as the far plane.
        LayerMask mask = (LayerMask)(1 << LayerDefines.pickable);
        Ray r = m_camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 1.0f));
        float hitPointDistance = 0.0f;
        CustomRaycastHit hit;
        if (CollisionManager.GetInstance().RayCast(r, out hit, m_camera.farClipPlane, (int)mask, false) == true)
        {
            hitPointDistance = hit.distance;
        }

        // if we do not hit any objects 
        if (hitPointDistance == 0.0f)
            return;

        // Keeps the hit object's apparent width constant: visible width at distance d is
        // proportional to d*tan(fov/2), so d' = d*tan(old/2)/tan(new/2). Example: a hit at 10
        // units going from 60 to 2 degrees gives 10*0.5774/0.01746, about 331 units.
        float distance = hitPointDistance * Mathf.Tan(Mathf.Deg2Rad * 0.5f * m_horizontalFov) / Mathf.Tan(Mathf.Deg2Rad * 0.5f * newFov);

        // Caps the new distance at 95% of the far plane so the centred object stays inside the
        // view range.
        if (distance > m_camera.farClipPlane * 0.95f)
            distance = m_camera.farClipPlane * 0.95f;

        // and we are ready to change the distance.
        m_camera.transform.Translate(m_camera.transform.forward * (hitPointDistance - distance), Space.World);
    }

    /// <summary>
    /// Size of the last orthographic framing on the camera's right and up axes; it is zero until
    /// FocusOnScene runs in orthographic mode, and again after ResetSceneOrthoSize.
    /// </summary>
    public Vector2 SceneOrthoSize
    {
        get
        {
            return m_sceneOrthoSize;
        }
    }

    public InputEventListener CameraInput
    {
        get
        {
            return m_cameraInputEventListener;
        }
    }

    /// <summary>
    /// Looks a controller up by name in the static registry; it logs an error and returns null when
    /// the name is not registered. The registry must already exist, which Exists reports.
    /// </summary>
    public static CameraController GetCameraController(string cameraControllerName)
    {
        CameraController cameraController = null;
        if (!m_cameraControllers.TryGetValue(cameraControllerName, out cameraController))
        {
            Logger.LogError("Unable to find camera controller : " + cameraControllerName + "\n");
        }
        return cameraController;
    }

    public Camera Camera
    {
        get
        {
            return m_camera;
        }
    }

    /// <summary>
    /// Caches the transform and camera, records the screen size for resize detection and publishes
    /// it to the UI, then applies the standard fov without moving the camera.
    /// </summary>
    protected virtual void Awake()
    {
        m_transform = transform;
        m_camera = GetComponent<Camera>();

        UIMainController.RealScreenWidth = screenWidth = Screen.width;
        UIMainController.RealScreenHeight = screenHeight = Screen.height;

        // Without a Camera component the controller neither sets the fov nor registers itself
        // here.
        if (m_camera == null)
        {
            Logger.LogError("Unable to find Camera component!\n");
            return;
        }

        // Reset field of view
        SetStandardView(false);

        // Awake creates the registry and registers this controller only when no registry exists
        // yet; later controllers register in Start.
        if (m_cameraControllers == null)
        {
            m_cameraControllers = new Dictionary<string, CameraController>();

            if (!m_cameraControllers.ContainsKey(m_name))
            {
                m_cameraControllers.Add(m_name, this);
            }
            else
            {
                Logger.LogError("Camera controller with name : " + m_name + " already exists in scene!\n", this);
            }
        }
    }

    protected virtual void Start()
    {
        // Every CameraMode component on this object is collected and disabled, so no mode runs
        // until SetCurrentMode enables one.
        m_cameraModes = new Dictionary<System.Type, CameraMode>();
        CameraMode[] modesArray = GetComponents<CameraMode>();
        if (modesArray != null && modesArray.Length > 0)
        {
            for (int i = 0; i < modesArray.Length; i++)
            {
                CameraMode mode = modesArray[i];
                m_cameraModes.Add(mode.GetType(), mode);
                mode.Disable();
            }
        }

        // check if the static camera controller is created
        if (!m_cameraControllers.ContainsKey(m_name))
        {
            m_cameraControllers.Add(m_name, this);
        }
        else
        {
            // A name that is already registered logs an error only for names other than "main";
            // the existing entry may be this same controller when its Awake created the registry.
            if (m_name != "main")
            {
                Logger.LogError("Camera controller with name : " + m_name + " already exists in scene!\n");
            }
        }

        // Input is wired only when no ScreenshoterManager instance exists; otherwise
        // m_inputController stays null and mode switching leaves input modes alone.
        if (ScreenshoterManager.GetInstance() == null)
        {
            m_inputController = InputController.Main;
            if (m_inputController != null)
                m_cameraInputEventListener = new InputEventListener(m_inputController, "default");
        }
    }

    /// <summary>
    /// Sets the initialized flag on the first Update; no other work is done here.
    /// </summary>
    void Init()
    {
        m_initialized = true;
    }

    /// <summary>
    /// Unregisters by name, then destroys this component; OnDestroy still runs its own checks
    /// afterwards.
    /// </summary>
    public void Destroy()
    {
        m_cameraControllers.Remove(m_name);
        Destroy(this);
    }

    /// <summary>
    /// Removes the registry entry only if it points at this controller, so another controller under
    /// the same name is kept. An emptied registry is dropped, which makes Exists return false, and
    /// the cached Main is cleared.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (m_cameraControllers != null && m_cameraControllers.TryGetValue(m_name, out CameraController registered) && registered == this)
            m_cameraControllers.Remove(m_name);
        if (m_cameraControllers != null && m_cameraControllers.Count == 0)
            m_cameraControllers = null;
        if (m_mainCameraController == this)
            m_mainCameraController = null;
    }

    private static Dictionary<string,CameraController> m_cameraControllers;

    static CameraController m_mainCameraController;
    /// <summary>
    /// Resolves the "main" controller lazily and caches it; OnDestroy clears the cache so a later
    /// call looks it up again.
    /// </summary>
    public static CameraController Main
    {
        get
        {
            if (m_mainCameraController == null)
            {
                m_mainCameraController = GetCameraController("main");
            }
            return m_mainCameraController;
        }
    }

    /// <summary>
    /// True while the registry exists; the first controller's Awake creates it, and it is discarded
    /// when the last registered controller is destroyed.
    /// </summary>
    public static bool Exists()
    {
        return m_cameraControllers != null;
    }

    public Transform Transform
    {
        get
        {
            return m_transform;
        }
    }

    /// <summary>
    /// Builds the view frustum from the near-plane half extents: half height = tan(vfov/2)*near and
    /// half width = aspect*half height. Example: vfov 60, near 0.01 and aspect 2 give about 0.00577
    /// by 0.01155.
    /// </summary>
    public MathUtils.Frustum3 Frustum
    {
        get
        {
            Vector2 halfNearSize = Vector2.zero;
            halfNearSize.y = Mathf.Tan(0.5f * m_camera.fieldOfView * Mathf.Deg2Rad) * m_camera.nearClipPlane;
            halfNearSize.x = m_camera.aspect * halfNearSize.y;
            return new MathUtils.Frustum3(m_transform.position, m_transform.forward, m_transform.right, m_transform.up, halfNearSize, m_camera.nearClipPlane, m_camera.farClipPlane);
        }
    }

    /// <summary>
    /// The transition advances before the resize check, so a resize in the same frame recomputes
    /// the fov from the value the transition just applied.
    /// </summary>
    protected virtual void Update()
    {
        if (!m_initialized)
            Init();

        UpdateTransition();

        // if the screen size has changed
        if (screenWidth != Screen.width || screenHeight != Screen.height)
        {
            // On a resize the aspect is updated, then the horizontal fov is recomputed from the
            // unchanged vertical fov, so the vertical angle is kept and the horizontal one follows
            // the new width, still clamped to 2..135.
            float aspect = (float)Screen.width / (float)Screen.height;
            m_camera.aspect = aspect;

            screenWidth = Screen.width;
            screenHeight = Screen.height;

            UIMainController.SetScreenSize(Screen.width, Screen.height);

            HorizontalFov = GetHorizontalFov(m_camera.fieldOfView, m_camera.aspect); 
        }

    }
       
    /// <summary>
    /// Clears the stored ortho framing size; nothing else changes.
    /// </summary>
    public void ResetSceneOrthoSize()
    {
        m_sceneOrthoSize = Vector2.zero;
    }

    /// <summary>
    /// Looks the mode up by exact type T; a subclass of a registered mode type is not matched.
    /// </summary>
    public void SetCurrentMode<T>()
    {
        CameraMode mode = null;

        if (m_cameraModes.TryGetValue(typeof(T), out mode))
        {
            if (m_inputController != null)
            {
                // The previous input mode is saved only when switching away from a different one,
                // so moving between camera modes keeps the mode that was active before the first
                // switch.
                if (!m_inputController.GetActiveInputModeName().Equals("cameraNav"))
                {
                    // switch input controls to cameraNav to enable
                    // debug camera movement 
                    m_lastInputModeName = m_inputController.GetActiveInputModeName();
                    m_inputController.SetActiveInputMode("cameraNav");
                }
            }

            // The old mode is disabled before the new one is enabled, keeping at most one mode
            // active; selecting the current mode again disables and re-enables it.
            if (m_currentCameraMode != null)
                m_currentCameraMode.Disable();

            m_currentCameraMode = mode;
            m_currentCameraMode.Enable();
        }
        else
        {
            Logger.LogError("Camera mode : " + typeof(T).Name + " does not exist!\n");
        }
    }

    /// <summary>
    /// Restores the saved input mode if there is one and disables the current mode; with neither
    /// present it changes nothing.
    /// </summary>
    public void SetCurrentModeNull()
    {
        if (m_inputController != null)
        {
            if (!string.IsNullOrEmpty(m_lastInputModeName))
            {
                m_inputController.SetActiveInputMode(m_lastInputModeName);
                m_lastInputModeName = null;
            }
        }

        if (m_currentCameraMode != null)
        {
            m_currentCameraMode.Disable();
            m_currentCameraMode = null;
        }
    }

    /// <summary>
    /// Compares the exact runtime type, so a derived mode does not count as T.
    /// </summary>
    public bool IsCurrentMode<T>()
    {
        if (m_currentCameraMode != null && m_currentCameraMode.GetType() == typeof(T))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unity calls OnPostRender after this camera renders; the GraphicsManager instance is fetched
    /// lazily and the call is forwarded to it.
    /// </summary>
    public virtual void OnPostRender()
    {
        if (!renderGraphicsManager)
            return;

        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }

        if (m_graphicsManager != null)
        {
            m_graphicsManager.OnPostRender();
        }
    }

    /// <summary>
    /// Advances the running transition by the frame time. Example: with a duration of 0.5 s and 0.1
    /// s elapsed, the factor is 0.2 for position, rotation, fov and near plane.
    /// </summary>
    void UpdateTransition()
    {
        if (m_isInTransition == false)
            return;

        m_transitionTime += Time.deltaTime;

        float transitionValue = m_transitionTime / m_transitionDuration;

        // Once the factor reaches 1, the end values are applied exactly rather than interpolated
        // with an overshooting factor.
        if (transitionValue >= 1.0f)
        {
            m_transform.position = m_transitionEndWaypoint.position;
            m_transform.rotation = m_transitionEndWaypoint.rotation;
            HorizontalFov = m_transitionEndWaypoint.fov;
            m_camera.nearClipPlane = m_transitionEndWaypoint.nearClipPlane;

            m_isInTransition = false;
        }
        else
        {
            m_transform.position = Vector3.Lerp(m_transitionBeginWaypoint.position, m_transitionEndWaypoint.position, transitionValue);
            m_transform.rotation = Quaternion.Lerp(m_transitionBeginWaypoint.rotation, m_transitionEndWaypoint.rotation, transitionValue);
            // The fov goes through the HorizontalFov setter, so each frame's value is clamped and
            // the vertical fov re-derived.
            HorizontalFov = Mathf.Lerp(m_transitionBeginWaypoint.fov, m_transitionEndWaypoint.fov, transitionValue);
            m_camera.nearClipPlane = Mathf.Lerp(m_transitionBeginWaypoint.nearClipPlane, m_transitionEndWaypoint.nearClipPlane, transitionValue);
        }
        // Called on every frame of a transition, including the final one.
        ApplicationFocusController.GetInstance().Refresh();
    }

    /// <summary>
    /// Starts a move from the current pose, fov and near plane to the given ones; fov is a
    /// horizontal angle in degrees, as used by HorizontalFov.
    /// </summary>
    public void TransitionTo(Vector3 position, Quaternion rotation, float fov, float nearClipPlane, float transitionDuration)
    {
        CameraWayPoint beginWaypoint = new CameraWayPoint(string.Empty, m_transform.position, m_transform.rotation, HorizontalFov, m_camera.nearClipPlane);
        CameraWayPoint endWaypoint = new CameraWayPoint(string.Empty, position, rotation, fov, nearClipPlane);

        Transition(beginWaypoint, endWaypoint, transitionDuration);
    }

    /// <summary>
    /// A duration not greater than Mathf.Epsilon applies the end state within this call; otherwise
    /// the waypoints are stored for Update to interpolate. A new call replaces any transition in
    /// progress.
    /// </summary>
    private void Transition(CameraWayPoint begin, CameraWayPoint end, float transitionDuration)
    {
        if (transitionDuration > Mathf.Epsilon)
        {
            m_transitionBeginWaypoint = begin;
            m_transitionEndWaypoint = end;
            m_transitionDuration = transitionDuration;
            m_transitionTime = 0.0f;
            m_isInTransition = true;
        }
        else
        {
            m_transform.position = end.position;
            m_transform.rotation = end.rotation;
            HorizontalFov = end.fov;
            m_camera.nearClipPlane = end.nearClipPlane;
        }


    }

    /// <summary>
    /// Maps the fov linearly from 2..60 degrees onto a near distance from 1 down to 0.01;
    /// InverseLerp clamps, so fovs above 60 give 0.01. Example: 31 degrees gives 0.505.
    /// </summary>
    public static float GetMinNearClipPlaneForFOV(float fov)
    {
        float a = Mathf.InverseLerp(_minHFov, _standardHFov, fov);
        return Mathf.Lerp(1.0f, 0.01f, a);
    }

    public bool IsInTransition()
    {
        return m_isInTransition;
    }

    // used when the camera is focusing on interesting parts to be viewed
    protected virtual void OnFocusOnScene()
    {
    }

    /// <summary>
    /// Frames with AutoFit and the default node choice.
    /// </summary>
    public void FocusOnScene(ViewOrientation viewOrientation, bool useTransition)
    {
        FocusOnScene(viewOrientation, useTransition, FocusFitScheme.AutoFit, null);        
    }

    /// <summary>
    /// Ways to size an orthographic focus. In perspective only AutoFitInsideUI changes the framing;
    /// in orthographic mode AutoFitInsideUI reaches the unsupported-scheme error.
    /// </summary>
    public enum FocusFitScheme
    {
        AutoFit, FitVertically, FitHorizontally, FitHorizontallyBottom, FitVerticallyBottom, AutoFitInsideUI
    }

    // Function called when camera to focus either on some part of scene or the entire scene
    public void FocusOnScene(ViewOrientation viewOrientation, bool useTransition, FocusFitScheme fitScheme, List<Node> selectedNodes = null)
    {
        // Ignored while a transition runs, so a second request cannot restart the motion midway.
        if (m_isInTransition)
            return;

        // When no nodes are passed, the current selection is used, unless a ScreenshoterManager
        // instance exists.
        if (ScreenshoterManager.GetInstance() == null)
        {
            if (selectedNodes == null || selectedNodes.Count == 0)
                selectedNodes = ManipulationsManager.GetInstance().SelectedNodesCopy;
        }

        if (selectedNodes == null)
            selectedNodes = new List<Node>();

        // With nothing selected, it falls back to the root's direct children that have a
        // non-negative id and are visible; if the root has no children, the call returns without
        // moving the camera.
        if (selectedNodes.Count == 0)
        {
            List<Node> sceneChildren = SceneManager.GetInstance().GetRootNode().Children;
            if (sceneChildren != null && sceneChildren.Count > 0)
            {
                for (int i = 0; i < sceneChildren.Count; i++)
                {
                    Node node = sceneChildren[i];
                    if (node.m_id >= 0 && node.IsVisible)
                    {
                        selectedNodes.Add(node);
                    }
                }
            }
            else
            {
                return;
            }
        }

        // The count may still be zero when no child passed the filter; then nothing happens.
        if (selectedNodes.Count > 0)
        {
            // Front is the identity rotation; Left and Right turn 90 degrees about the vertical
            // axis, and Top and Bottom pitch 90 degrees.
            Quaternion desiredRot = m_transform.rotation;
            switch (viewOrientation)
            {
                case ViewOrientation.Front:
                    desiredRot = Quaternion.identity;
                    break;

                case ViewOrientation.Back:
                    desiredRot = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
                    break;

                case ViewOrientation.Left:
                    desiredRot = Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f));
                    break;

                case ViewOrientation.Right:
                    desiredRot = Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f));
                    break;

                case ViewOrientation.Top:
                    desiredRot = Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                    break;

                case ViewOrientation.Bottom:
                    desiredRot = Quaternion.Euler(new Vector3(-90.0f, 0.0f, 0.0f));
                    break;

                case ViewOrientation.Custom:
                    {
                        // Custom keeps the present rotation only when the previous focus was also
                        // Custom; coming from another view, it falls back to the 45/45 degree
                        // oblique rotation.
                        if (m_currentViewOrientation != ViewOrientation.Custom)
                        {
                            // we spot that current viewOrientation is Custom but don't know how the camera is actually oriented
                            desiredRot = Quaternion.Euler(new Vector3(45.0f, 45.0f, 0.0f));
                        }
                        else
                        {
                            desiredRot = m_transform.rotation;
                        }
                        break;
                    }

                case ViewOrientation.Oblique:
                    desiredRot = Quaternion.Euler(new Vector3(45.0f, 45.0f, 0.0f));
                    break;

                case ViewOrientation.Current:
                    desiredRot = m_transform.rotation;
                    break;
            }

            m_currentViewOrientation = viewOrientation;
            // In this context the camera is turned to the target rotation first, and the box is
            // built from mesh vertices of active objects; otherwise it is built from world-space
            // hierarchy bounds.
            bool isTelrenoContext = ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().IsTelrenoContext;
            // compute the encapsulating bounding box of the selection
            AABB sceneAABB = new AABB();

            if (isTelrenoContext)
            {
                //computing all coordinates corners AABB in camera space
                m_transform.rotation = desiredRot;

                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    Node node = selectedNodes[i];
                    EncapsulateViewProjectedNode(node, sceneAABB);
                }
            }
            else
            {
                Transform rootTransform = SceneManager.GetInstance().GetRootNode().Transform;
                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    Node node = selectedNodes[i];
                    // Without a ScreenshoterManager each node's hierarchy bounds are used; with
                    // one, the bounds come from MiscUtils relative to the root transform.
                    if (ScreenshoterManager.GetInstance() == null)
                    {
                        sceneAABB.Encapsulate(node.HierarchyAABB);                       
                    }
                    else//screenshoter
                    {
                        Bounds bounds = MiscUtils.GetHierarchicalBounds(node.Transform, rootTransform, true);
                        sceneAABB.Encapsulate( new AABB (bounds) );
                    }
                    
                }
            }
            

            // An invalid box aborts the focus; the error is logged only when a ScreenshoterManager
            // exists.
            if (!sceneAABB.IsValid())
            {
                if (ScreenshoterManager.GetInstance() != null)
                    Debug.LogError("Error in FocusOnScene() : sceneAABB is invalid\n");
                return;
            }

            Vector3 center = sceneAABB.Center;
            Vector3 extents = sceneAABB.Extents;

            // The eight box corners relative to its centre; the framing below measures them along
            // the target view axes.
            Vector3[] coords = new Vector3[8]
            {
			    extents.x * Vector3.right + extents.y * Vector3.up + extents.z * Vector3.forward,
			    extents.x * Vector3.right + extents.y * Vector3.up - extents.z * Vector3.forward,
			    extents.x * Vector3.right - extents.y * Vector3.up + extents.z * Vector3.forward,
			    extents.x * Vector3.right - extents.y * Vector3.up - extents.z * Vector3.forward,
			    -extents.x * Vector3.right + extents.y * Vector3.up + extents.z * Vector3.forward,
			    -extents.x * Vector3.right + extents.y * Vector3.up - extents.z * Vector3.forward,
			    -extents.x * Vector3.right - extents.y * Vector3.up + extents.z * Vector3.forward,
			    -extents.x * Vector3.right - extents.y * Vector3.up - extents.z * Vector3.forward
            };

            // Orthographic: project the corners onto the target right, up and forward axes to get
            // the box size as seen from the view, then place the camera in front of it and size
            // the view.
            if (m_camera.orthographic)
            {
                Vector3 right = desiredRot * Vector3.right;
                Vector3 up = desiredRot * Vector3.up;
                Vector3 forward = desiredRot * Vector3.forward;

                m_sceneOrthoSize = Vector2.zero;
                Vector3 minBox = new Vector3(Mathf.Infinity, Mathf.Infinity, Mathf.Infinity);
                Vector3 maxBox = new Vector3(Mathf.NegativeInfinity, Mathf.NegativeInfinity, Mathf.NegativeInfinity);

                for (int i = 0; i < 8; i++)
                {
                    Vector3 coord = coords[i];
                    if (isTelrenoContext)
                    {
                        // In the camera-space case the corners go through the camera transform;
                        // adding the same offset to every corner leaves the max-min sizes
                        // unchanged.
                        coord = m_transform.TransformPoint(coord);
                    }

                    float p = Vector3.Dot(coord, right);
                    if (p > maxBox.x)
                        maxBox.x = p;

                    if (p < minBox.x)
                        minBox.x = p;

                    p = Vector3.Dot(coord, up);
                    if (p > maxBox.y)
                        maxBox.y = p;
                    if (p < minBox.y)
                        minBox.y = p;

                    p = Vector3.Dot(coord, forward);
                    if (p > maxBox.z)
                        maxBox.z = p;
                    if (p < minBox.z)
                        minBox.z = p;
                }


                // Example: a 4 x 2 x 3 box seen from the front gives a size of (4, 2, 3).
                m_sceneOrthoSize = maxBox - minBox;
                // set camera rotation
                m_transform.rotation = desiredRot;
                if (isTelrenoContext)
                {
                    center = m_transform.TransformPoint(center);
                }
                
                // The camera backs off by half the depth plus the margin plus the larger of width
                // and height, and the far plane ends at the box's back face. Example with size
                // (4,2,3) and margin 0.01: distance 1.5+0.01+4 = 5.51 and far plane 3+0.01+4 =
                // 7.01.
                float maxSize;
                if (m_sceneOrthoSize.x > m_sceneOrthoSize.y)
                    maxSize = m_sceneOrthoSize.x;
                else
                    maxSize = m_sceneOrthoSize.y;

                // set camera position
                m_transform.position = center - (m_sceneOrthoSize.z * 0.5f + _minOrthoNearClipPlane + maxSize) * forward;

                m_camera.nearClipPlane = _minOrthoNearClipPlane - 0.001f;
                m_camera.farClipPlane = m_sceneOrthoSize.z + _minOrthoNearClipPlane + maxSize;

                // set camera orthographic size
                if (fitScheme == FocusFitScheme.AutoFit)
                {
                    // if the aspect scene ratio is bigger than the aspect camera ratio focus will be on the width if it fits otherwise on the height
                    if (m_sceneOrthoSize.x / (m_sceneOrthoSize.y + Mathf.Epsilon)
                        > m_camera.aspect)
                        m_camera.orthographicSize = 0.5f * (m_sceneOrthoSize.x) / m_camera.aspect;
                    else
                        m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;
                }
                else if (fitScheme == FocusFitScheme.FitVertically)
                {
                    // orthographicSize is half the view height. AutoFit picks width when the box
                    // is relatively wider than the screen: size (4,2) at aspect 16/9 gives 2 >
                    // 1.78, so orthographicSize = 0.5*4/1.78 = 1.125.
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;
                }
                else if (fitScheme == FocusFitScheme.FitHorizontally)
                {
                    m_camera.orthographicSize = 0.5f * (m_sceneOrthoSize.x) / m_camera.aspect;
                }
                else if (fitScheme == FocusFitScheme.FitHorizontallyBottom)
                {
                    // Fits the width, then shifts the camera along up so the box's bottom edge
                    // meets the view's bottom edge. Example: size (4,1) at aspect 2 gives
                    // orthographicSize 1 and shift -0.5, so the camera moves up by 0.5.
                    m_camera.orthographicSize = 0.5f * (m_sceneOrthoSize.x) / m_camera.aspect;
                    float shift = 0.5f * m_sceneOrthoSize.y - m_camera.orthographicSize;
                    m_transform.position -= shift * up;
                }
                else if (fitScheme == FocusFitScheme.FitVerticallyBottom)
                {
                    m_camera.orthographicSize = 0.5f * m_sceneOrthoSize.y;
                    float shift = 0.5f * m_sceneOrthoSize.y - m_camera.orthographicSize;
                    m_transform.position -= shift * m_transform.up;
                }
                else
                {
                    Logger.LogError("Unsupported focus fit scheme : " + fitScheme.ToString() + "\n");
                }
            }
            else
            {
                // Perspective: reset the clip planes, then compute the camera distance at which
                // every corner fits both the vertical and the horizontal half-angle.
                m_camera.nearClipPlane = 0.01f;
                m_camera.farClipPlane = m_defaultFarClipPlane;
                // compute required distance

                float offsetAngle = 0.0f;
                // Frames 5% further back than the exact fit; AutoFitInsideUI sets this to 1.
                float vFactorIncrease = 1.05f;
                float vTan = Mathf.Tan(Mathf.Deg2Rad * m_camera.fieldOfView / 2);
                float visualHTan = m_viewportWidthFocusShrinkFactor * m_camera.aspect * vTan;
                float dist = 0.0f;


                // Fits into the screen area not covered by the library panel: the view turns by a
                // share of the horizontal half-angle equal to the panel's share of the screen
                // width, and the horizontal tangent is recomputed from the remaining area's
                // aspect.
                if (fitScheme == FocusFitScheme.AutoFitInsideUI)
                {
                    float libraryWidth = UIMainController.Instance.LibraryController.GetLibraryWidth();
                    float visualWidth = UIMainController.RealScreenWidth - libraryWidth;

                    float visualFov = 180.0f / Mathf.PI * Mathf.Atan(visualHTan);

                    offsetAngle = (libraryWidth / UIMainController.RealScreenWidth) * visualFov;

                    float visualAspect = visualWidth / UIMainController.RealScreenHeight;

                    visualHTan = m_viewportWidthFocusShrinkFactor * visualAspect * vTan;

                    vFactorIncrease = 1.0f;
                }

                // The three target axes are turned about the world up axis by the offset; with no
                // offset they are the plain target rotation axes.
                Vector3 visualRightDir = Quaternion.Euler(-Vector3.up * offsetAngle) * desiredRot * Vector3.right;
                Vector3 visualUpDir = Quaternion.Euler(-Vector3.up * offsetAngle) * desiredRot * Vector3.up;
                Vector3 visualForwardDir = Quaternion.Euler(-Vector3.up * offsetAngle) * desiredRot * Vector3.forward;

                // For each corner, the needed distance is its offset on an axis divided by that
                // axis's half-angle tangent, minus its depth along the view direction; the largest
                // wins. Example: corner (1,1,1), front view, vTan 0.577 and hTan 1.03 give 0.73
                // and -0.03, so 0.73.
                for (int i = 0; i < 8; i++)
                {
                    float tmp = Mathf.Abs(Vector3.Dot(coords[i], visualUpDir)) / vTan;

                    tmp -= Vector3.Dot(coords[i], visualForwardDir);
                    if (tmp > dist)
                    {
                        dist = tmp;
                    }

                    tmp = Mathf.Abs(Vector3.Dot(coords[i], visualRightDir)) / visualHTan;

                    tmp -= Vector3.Dot(coords[i], visualForwardDir);
                    if (tmp > dist)
                    {
                        dist = tmp;
                    }
                }

                if (isTelrenoContext)
                {
                    center = m_transform.TransformPoint(center);
                }

                CameraWayPoint beginWaypoint = new CameraWayPoint(string.Empty, m_transform.position, m_transform.rotation, HorizontalFov, m_camera.nearClipPlane);
                // When the camera already looks straight at the target centre, the start waypoint
                // also records that centre, as the end waypoint does.
                if (Mathf.Abs(Vector3.Dot((center - m_transform.position).normalized, m_transform.forward) - 1.0f) < 0.00001f)
                {
                    beginWaypoint = new CameraWayPoint(string.Empty, m_transform.position, m_transform.rotation, HorizontalFov, m_camera.nearClipPlane, center);
                }

                // End pose: the target rotation, backed off from the centre by the computed
                // distance along the turned forward axis; fov and near plane stay as they are.
                CameraWayPoint endWaypoint = new CameraWayPoint(string.Empty, center - vFactorIncrease * dist * visualForwardDir, desiredRot, HorizontalFov, m_camera.nearClipPlane, center);

                // Passing zero when useTransition is false applies the end pose at once.
                Transition(beginWaypoint, endWaypoint, useTransition ? m_viewsTransitionDuration : 0.0f);
            }

            // Subclass hook, called after every framing that passed the bounds check in either
            // projection, even when a perspective transition has only just started.
            OnFocusOnScene();
        }
    }

    /// <summary>
    /// Grows the box with every vertex of the active objects' shared meshes, taken from object
    /// space to world space and then into this camera's local space, and recurses into all child
    /// nodes. Objects without a MeshFilter add nothing, and the cost grows with the total vertex
    /// count.
    /// </summary>
    private void EncapsulateViewProjectedNode(Node node, AABB aabb)
    {
        List<NodeObject> nodeObjects = node.NodeObjects;

        for (int i = 0; i < nodeObjects.Count; i++)
        {
            NodeObject nodeObject = nodeObjects[i];

            if (nodeObject.IsActive)
            {
                MeshFilter meshFilter = nodeObject.GetComponent<MeshFilter>();

                if (meshFilter != null)
                {
                    Vector3[] meshVertices = meshFilter.sharedMesh.vertices;
                    Transform nodeTransform = nodeObject.transform;

                    for (int j = 0; j < meshVertices.Length; j++)
                    {
                        Vector3 p = m_transform.InverseTransformPoint(nodeTransform.TransformPoint(meshVertices[j]));
                        aabb.Encapsulate(p);
                    }
                }
            }
        }

        List<Node> children = node.Children;

        for (int i = 0; i < children.Count; i++)
        {
            EncapsulateViewProjectedNode(children[i], aabb);
        }
    }
}
