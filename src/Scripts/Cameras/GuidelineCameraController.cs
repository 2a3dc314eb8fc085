/// <summary>
/// Turns toolbar camera-mode flags, held keyboard shortcuts, mouse clicks and scroll input into
/// camera modes and direct camera moves, on top of the animated base controller. Each mode setter
/// clears every mode flag through DisableAllCameraModes before storing its own value (the anim
/// setter only when its value changes). Update then reads input through the listener built in
/// Start. Orbit, pan and zoom run only between a left press and release, while walk and anim start
/// right away from their setters. Held shortcuts override the chosen mode for a while, and on
/// release CheckCameraModes brings the UI back in step.
/// </summary>
[UnityEngine.AddComponentMenu("Guideline3d/Camera/Guideline camera controller")]
public class GuidelineCameraController : AnimatedCameraController
{
    /// <summary>
    /// Multiplies the scroll-wheel delta. The product is the fraction of the camera-to-hit distance
    /// moved per wheel event, before the cap from GetMaxZoomDeltaDistance.
    /// </summary>
    public float m_zoomSensitivity = 1.0f;
    /// <summary>
    /// With the orbit, pan or zoom flag set, Update starts that mode on a left press. The walk and
    /// anim flags start their mode inside the setter instead.
    /// </summary>
    private bool m_orbitCameraEnabled = false;
    private bool m_panCameraEnabled = false;
    private bool m_walkCameraEnabled = false;
    private bool m_zoomCameraEnabled = false;
    private bool m_animCameraEnabled = false;

    /// <summary>
    /// Gates wheel and zoomIncrement/zoomDecrement zooming in Update. The walk and anim setters
    /// turn it off, and DisableAllCameraModes turns it back on.
    /// </summary>
    private bool m_enableMouseScrollZoom = true;

    /// <summary>
    /// Set while the enablePanCamera or enableOrbitCamera input is held. This way the mode switch
    /// and radio-button selection happen only on the first frame of the hold, and the release is
    /// handled once.
    /// </summary>
    private bool m_orbitCameraEnabledOnShortcut = false;
    private bool m_panCameraEnabledOnShortcut = false;

    public bool AnyCameraModeEnabled
    {
        get
        {
            return m_orbitCameraEnabled
                    || m_panCameraEnabled
                    || m_walkCameraEnabled
                    || m_zoomCameraEnabled
                    || m_animCameraEnabled
                    || m_orbitCameraEnabledOnShortcut
                    || m_panCameraEnabledOnShortcut;
        }
    }

    public bool EnableMouseScrollZoom
    {
        get { return m_enableMouseScrollZoom; }
        set { m_enableMouseScrollZoom = value; }
    }

    /// <summary>
    /// Builds the input listener on the main input controller's default mode and adds the editing
    /// input modes to it. Update reads every shortcut, click and zoom event through this listener.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        m_cameraInputEventListener = new LORREDOR.CustomInput.InputEventListener(InputController.Main, "default");
        m_cameraInputEventListener.AddInputModeToListen("cameraNav");
        m_cameraInputEventListener.AddInputModeToListen("itemCreation");
        m_cameraInputEventListener.AddInputModeToListen("guidelineImport");
        m_cameraInputEventListener.AddInputModeToListen("noteCreation");
        m_cameraInputEventListener.AddInputModeToListen("modifyItem");
        m_cameraInputEventListener.AddInputModeToListen("rescaleItem");
    }

    /// <summary>
    /// Checks the flags in the order orbit, pan, zoom, walk and syncs the UI to the first one set.
    /// With none set, including when only anim is on, it restores the previously selected radio
    /// button.
    /// </summary>
    private void CheckCameraModes()
    {
        // We have to check all camera modes because this function is also called when shortcuts are released
        // (which means flags m_panCameraEnabledOnShortcut and/or m_orbitCameraEnabledOnShortcut just became false)
        if (m_orbitCameraEnabled)
        {
            GuidelineUIManager.GetInstance().SynchOrbitCameraMode();
        }
        else if (m_panCameraEnabled)
        {
            GuidelineUIManager.GetInstance().SynchPanCameraMode();
        }
        else if (m_zoomCameraEnabled)
        {
            GuidelineUIManager.GetInstance().SynchZoomCameraMode();
        }
        else if(m_walkCameraEnabled)
        {
            GuidelineUIManager.GetInstance().SynchWalkCameraMode();
        }
        else
        {
            GuidelineUIManager.GetInstance().SetPreviouslySelectedRadioButton();
        }
    }

    protected override void Update()
    {
        base.Update();

        //shortcut on pan camera
        if (m_cameraInputEventListener.GetInputEvent("enablePanCamera"))
        {
            // Only the press edge switches mode. On later frames of the hold the flag is already
            // set, so nothing happens.
            if (!m_panCameraEnabledOnShortcut)
            {
                m_panCameraEnabledOnShortcut = true;
                SetCurrentMode<PanCameraMode>();
                GuidelineUIManager.GetInstance().SelectPanCameraModeRadioButton();
            }
        }
        else // if shortcut is released
        {
            if(m_panCameraEnabledOnShortcut)
            {
                m_panCameraEnabledOnShortcut = false;
                CheckCameraModes();
            }
        }

        //shortcut on orbit camera. If pan camera is activated ignore shortcut
        if (m_cameraInputEventListener.GetInputEvent("enableOrbitCamera") && !m_panCameraEnabledOnShortcut)
        {
            if (!m_orbitCameraEnabledOnShortcut)
            {
                m_orbitCameraEnabledOnShortcut = true;
                SetCurrentMode<OrbitCameraMode>();
                GuidelineUIManager.GetInstance().SelectOrbitCameraModeRadioButton();
            }
        }
        else // if shortcut is released
        {
            // Also reached when the pan shortcut is pressed while the orbit shortcut is held. The
            // orbit flag is cleared, but CheckCameraModes is skipped because pan now owns the
            // camera and its own release will re-sync the UI.
            if(m_orbitCameraEnabledOnShortcut)
            {
                m_orbitCameraEnabledOnShortcut = false;
                if (!m_panCameraEnabledOnShortcut)
                    CheckCameraModes();
            }
        }

        // A left press starts the mode unless item creation or guideline import input is active. A
        // left release while cameraNav is active drops the current mode, so the camera only moves
        // while the button is held. The pan and zoom blocks below follow the same rule.
        if (m_orbitCameraEnabled)
        {
            bool itemCreation = m_inputController.IsInputModeActive("itemCreation");
            bool guidelineImport = m_inputController.IsInputModeActive("guidelineImport");

            if (!itemCreation && !guidelineImport
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonDown, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentMode<OrbitCameraMode>();
            }

            if (m_inputController.IsInputModeActive("cameraNav")
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonUp, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentModeNull();
            }
        }

        if (m_panCameraEnabled)
        {
            bool itemCreation = m_inputController.IsInputModeActive("itemCreation");
            bool guidelineImport = m_inputController.IsInputModeActive("guidelineImport");

            if (!itemCreation && !guidelineImport
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonDown, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentMode<PanCameraMode>();
            }

            if (m_inputController.IsInputModeActive("cameraNav")
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonUp, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentModeNull();
            }
        }

        if (m_zoomCameraEnabled)
        {
            bool itemCreation = m_inputController.IsInputModeActive("itemCreation");
            bool guidelineImport = m_inputController.IsInputModeActive("guidelineImport");

            if (!itemCreation && !guidelineImport
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonDown, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentMode<ZoomCameraMode>();
            }

            if (m_inputController.IsInputModeActive("cameraNav")
                && m_cameraInputEventListener.GetInputEvent(LORREDOR.CustomInput.InputEventType.MouseButtonUp, LORREDOR.CustomInput.MouseButton.Left))
            {
                SetCurrentModeNull();
            }
        }

        // All zooming is skipped during a base-controller transition or when scroll zoom is off.
        // Wheel zoom also needs the cursor on screen and not over UI, while key zoom below has no
        // such check.
        if (m_enableMouseScrollZoom && !m_isInTransition)
        {
            //zoom with mouse scroll
            if (LORREDOR.UI.Interface.UIMainController.Instance.IsMouseOverScreen()
                && !LORREDOR.UI.Interface.UIMainController.Instance.DidAnyPointerHitUI)
            {
                float scrollWheelDelta = UnityEngine.Input.GetAxis("Mouse ScrollWheel");

                if (UnityEngine.Mathf.Abs(scrollWheelDelta) > UnityEngine.Mathf.Epsilon)
                {
                    PickInfo pickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

                    // With no surface under the cursor there is no target, so the wheel does
                    // nothing.
                    if (pickInfo.collider != null)
                    {
                        UnityEngine.Vector3 cameraWorldPos = m_transform.position;

                        UnityEngine.Vector3 towardsHitVector = pickInfo.pickPoint - cameraWorldPos;
                        // Moves a fraction of the way toward the hit point. Example: wheel 0.1,
                        // sensitivity 1 and a hit 30 units away give a 3-unit step. With a
                        // horizontal FOV of 60 the cap is 2, so the step shrinks to 2 units in the
                        // same direction.
                        UnityEngine.Vector3 zoomVector = scrollWheelDelta * m_zoomSensitivity * towardsHitVector;

                        zoomVector = UnityEngine.Mathf.Min(zoomVector.magnitude, GetMaxZoomDeltaDistance()) * zoomVector.normalized;

                        UnityEngine.Vector3 cameraForward = m_transform.forward;

                        // Zooming in is allowed only if, after the move, the hit point would still
                        // lie ahead of the near clip plane along the view direction. Zooming out
                        // (negative wheel) is always allowed.
                        if (UnityEngine.Vector3.Dot(towardsHitVector - zoomVector - (m_camera.nearClipPlane * cameraForward), cameraForward) > 0.0f || scrollWheelDelta < 0)
                        {
                            m_transform.Translate(zoomVector, UnityEngine.Space.World);

                            // The axis gizmo is sized by the hit point's depth in front of the
                            // moved camera, times 0.001 over the near plane distance, so it grows
                            // with distance.
                            float cameraAxisScale = UnityEngine.Vector3.Dot(pickInfo.pickPoint - m_transform.position, m_transform.forward) * (0.001f / m_camera.nearClipPlane);
                            LORREDOR.Utils.DrawUtils.DrawAxis(pickInfo.pickPoint, cameraAxisScale, true, 0.05f);
                        }
                    }
                }
            }

            // Key zoom has no target point, so it steps half the maximum delta straight along the
            // view direction.
            if (m_cameraInputEventListener.GetInputEvent("zoomIncrement"))
                m_transform.Translate(ComputeZoomDistanceWithoutTarget()*m_transform.forward, UnityEngine.Space.World);
            else if (m_cameraInputEventListener.GetInputEvent("zoomDecrement"))
                m_transform.Translate(-ComputeZoomDistanceWithoutTarget() * m_transform.forward, UnityEngine.Space.World);
        }

        //focus camera on guideline items (selected items, all items or nothing)
        if (m_cameraInputEventListener.GetInputEvent("focusOnSelection") && ManipulationsManager.GetInstance().SelectedNodes.Count > 0)
        {
            // Runs only with at least one node selected, and is not gated by the zoom or
            // transition checks above.
            FocusOnScene(ViewOrientation.Custom, true);
        }
    }

    private float ComputeZoomDistanceWithoutTarget()
    {
        return GetMaxZoomDeltaDistance() * 0.5f;
    }

    /// <summary>
    /// Linear in horizontal FOV: 30 at 2 degrees and 2 at 60 degrees, held at 0.5 from about 63
    /// degrees upward. Wider views therefore get smaller zoom steps.
    /// </summary>
    public float GetMaxZoomDeltaDistance() //from 30 to 60 depending on the field of view
    {
        return UnityEngine.Mathf.Max(-0.4827586f * this.HorizontalFov + 30.965517f, 0.5f);
    }

    /// <summary>
    /// Every mode setter clears all mode flags, re-enables scroll zoom and drops the current mode
    /// before storing its value. Setting false therefore also turns off whatever mode was on.
    /// </summary>
    public bool OrbitCameraEnabled
    {
        get { return m_orbitCameraEnabled; }
        set
        {
            DisableAllCameraModes();
            m_orbitCameraEnabled = value;
        }
    }

    public bool PanCameraEnabled
    {
        get { return m_panCameraEnabled; }
        set
        {
            DisableAllCameraModes();
            m_panCameraEnabled = value;
        }
    }

    /// <summary>
    /// Walk mode starts at once, without a click. Scroll zoom is switched off after
    /// DisableAllCameraModes turned it on, so this order matters.
    /// </summary>
    public bool WalkCameraEnabled
    {
        get { return m_walkCameraEnabled; }
        set
        {
            DisableAllCameraModes();
            m_walkCameraEnabled = value;

            if (m_walkCameraEnabled)
            {
                SetCurrentMode<WalkCameraMode>();
                m_enableMouseScrollZoom = false;
            }
        }
    }

    public bool ZoomCameraEnabled
    {
        get { return m_zoomCameraEnabled; }
        set
        {
            DisableAllCameraModes();
            m_zoomCameraEnabled = value;
        }
    }

    /// <summary>
    /// Acts only when the value changes. Turning it on starts the anim mode at once and switches
    /// off scroll zoom.
    /// </summary>
    public bool AnimCameraEnabled
    {
        get
        {
            return m_animCameraEnabled;
        }
        set
        {
            if (m_animCameraEnabled != value)
            {
                DisableAllCameraModes();

                m_animCameraEnabled = value;

                if (m_animCameraEnabled)
                {
                    SetCurrentMode<AnimCameraMode>();
                    m_enableMouseScrollZoom = false;
                }
            }
        }
    }

    /// <summary>
    /// Resets the four mode flags and anim (not the shortcut flags), re-enables scroll zoom and
    /// clears the active mode. Anim is also switched off on the main controller through its setter.
    /// When this is that controller, its flag is already false here, so the setter's change check
    /// makes the call do nothing.
    /// </summary>
    public void DisableAllCameraModes()
    {
        m_orbitCameraEnabled = false;
        m_panCameraEnabled = false;
        m_walkCameraEnabled = false;
        m_zoomCameraEnabled = false;

        if (m_animCameraEnabled)
        {
            m_animCameraEnabled = false;
            ((GuidelineCameraController)CameraController.Main).AnimCameraEnabled = false;
        }

        m_enableMouseScrollZoom = true;

        SetCurrentModeNull();
    }
}
