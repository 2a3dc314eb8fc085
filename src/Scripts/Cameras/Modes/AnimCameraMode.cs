/// <summary>
/// Plays the camera along the waypoints of the animated camera controller. Enable records the
/// camera's own state as the start and takes the selected waypoint, or waypoint 0, as target;
/// InitInterpolationMode then picks the property that differs most. Each Update calls
/// GoToNextFrame, which steps that property toward the target at a limited speed and sets position,
/// rotation, FOV and near plane from the fraction covered. Once a step would reach the target,
/// GoToNextWaypoint snaps to it and moves on. When GetNextCamera returns null, the callbacks get
/// true, selection resets to waypoint 0 and playback stops.
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Camera/Modes/Anim camera mode")]
public class AnimCameraMode : CameraMode
{
    /// <summary>
    /// Linear speed away from both ends of a segment. Within m_slowDownStartDistance of either end,
    /// it eases down toward the segment length times m_minCameraLinearSpeed.
    /// </summary>
    public float m_maxCameraLinearSpeed = 3.0f;
    public float m_minCameraLinearSpeed = 0.01f;
    public float m_slowDownStartDistance = 3.0f;

    /// <summary>
    /// Degrees per second for InterpolateRotation, easing toward m_minCameraAngularSpeed near the
    /// ends of each turn. m_slowDownAngularDelta is the yaw window for that easing.
    /// </summary>
    public float m_maxCameraAngularSpeed = 20.0f;
    public float m_minCameraAngularSpeed = 0.5f;
    public float m_slowDownAngularDelta = 10.0f;

    /// <summary>
    /// Per-second steps for the FOV interpolator (degrees) and the near-plane interpolator.
    /// </summary>
    public float m_cameraFovInterpolationSpeed = 5.0f;
    public float m_cameraNearInterpolationSpeed = 0.2f;

    /// <summary>
    /// When set, every step uses the fixed time step from m_customFrameRate instead of
    /// Time.smoothDeltaTime. Playback then advances by the same amount per frame whatever the real
    /// frame rate.
    /// </summary>
    public bool m_useCustomFrameRate = false;
    public float m_customFrameRate = 30.0f;

    private AnimatedCameraController m_animatedCameraController;

    /// <summary>
    /// Target of the segment being played. It is null once the sequence has finished, or when no
    /// waypoint existed at Enable, and then GoToNextFrame does nothing.
    /// </summary>
    private CameraWayPoint m_currentWayPoint;
    /// <summary>
    /// Start of the segment: the camera's own state on Enable, then each reached waypoint. Every
    /// interpolator measures progress against it.
    /// </summary>
    private CameraWayPoint m_lastWayPoint;

    /// <summary>
    /// The order must match the score array in InitInterpolationMode, whose index is cast to this
    /// enum.
    /// </summary>
    private enum InterpolationMode
    {
        POSITION,
        ROTATION,
        FOV,
        NEAR_CLIP_PLANE
    }

    private InterpolationMode m_interpolationMode;
    private float m_customTimeStep;

    /// <summary>
    /// Called with false after every Update, and with true when the last waypoint is reached.
    /// </summary>
    private System.Action<bool> m_onFrameCompletedCallback;

    /// <summary>
    /// Callbacks accumulate in one multicast delegate, so adding the same one twice makes it run
    /// twice.
    /// </summary>
    public void AddOnFrameCompletedCallback(System.Action<bool> callback)
    {
        if (m_onFrameCompletedCallback == null)
        {
            m_onFrameCompletedCallback = callback;
        }
        else
        {
            m_onFrameCompletedCallback += callback;
        }
    }

    public override void Enable()
    {
        base.Enable();

        // Example: 30 gives a step of about 0.0333 s. A rate of zero or less has no valid step, so
        // the custom rate is switched off instead.
        if (m_customFrameRate > 0.0f)
        {
            m_customTimeStep = 1.0f / m_customFrameRate;
        }
        else if (m_useCustomFrameRate)
        {
            m_useCustomFrameRate = false;
        }

        if (m_animatedCameraController == null)
        {
            m_animatedCameraController = m_cameraController as AnimatedCameraController;
        }

        m_currentWayPoint = m_animatedCameraController.Selected;

        // With nothing selected, playback starts from waypoint 0 and marks it selected.
        if (m_currentWayPoint == null)
        {
            m_animatedCameraController.Selected = m_animatedCameraController.GetAnimWayPoint(0);
            m_currentWayPoint = m_animatedCameraController.Selected;
        }

        if (m_currentWayPoint != null)
        {
            // The first segment starts wherever the camera currently is, captured as an unnamed
            // waypoint.
            m_lastWayPoint = new CameraWayPoint(
                string.Empty,
                m_transform.position,
                m_transform.rotation,
                m_cameraController.HorizontalFov,
                m_cameraController.Camera.nearClipPlane);

            InitInterpolationMode();
        }
    }

    /// <summary>
    /// Moves toward the target at the eased speed, then derives rotation, FOV and near plane from
    /// the share of the segment covered. Example with defaults and a 10-unit segment: the speed is
    /// 0.1 at the start, Lerp(0.1, 3, 0.5) = 1.55 at 1.5 units in, and 3 in the middle.
    /// </summary>
    private void InterpolatePosition()
    {
        UnityEngine.Vector3 cameraPos = m_transform.position;

        UnityEngine.Vector3 dist = m_currentWayPoint.position - cameraPos;
        float distMagnitude = dist.magnitude;

        float origDistSqrMagnitude = (m_currentWayPoint.position - m_lastWayPoint.position).sqrMagnitude;
        float origDistMagnitude = (m_currentWayPoint.position - m_lastWayPoint.position).magnitude;

        if (distMagnitude > UnityEngine.Mathf.Epsilon)
        {
            dist /= distMagnitude;

            float cameraLinearSpeed = m_maxCameraLinearSpeed;

            float moveDist = (cameraPos - m_lastWayPoint.position).magnitude;

            // Uses the nearer end, whether distance done or distance left, so the speed eases both
            // out of the last waypoint and into the next.
            float minDist = UnityEngine.Mathf.Min(distMagnitude, moveDist);

            if (minDist <= m_slowDownStartDistance)
            {
                cameraLinearSpeed = UnityEngine.Mathf.Lerp(
                    origDistMagnitude * m_minCameraLinearSpeed,
                    m_maxCameraLinearSpeed,
                    minDist / m_slowDownStartDistance);
            }

            float deltaTime = m_useCustomFrameRate ? m_customTimeStep : UnityEngine.Time.smoothDeltaTime;

            float moveAmount = cameraLinearSpeed * deltaTime;

            // A step that would reach or pass the target is not taken. GoToNextWaypoint snaps
            // exactly onto the waypoint instead.
            if (moveAmount < distMagnitude)
            {
                m_transform.position += moveAmount * dist;

                // Progress is the distance from the segment start over the segment length,
                // computed through squared lengths.
                float takenPathPercent = UnityEngine.Mathf.Sqrt(
                    (m_transform.position - m_lastWayPoint.position).sqrMagnitude / origDistSqrMagnitude);

                m_transform.rotation = UnityEngine.Quaternion.Slerp(
                    m_lastWayPoint.rotation, m_currentWayPoint.rotation, takenPathPercent);

                m_cameraController.HorizontalFov = UnityEngine.Mathf.Lerp(
                    m_lastWayPoint.fov, m_currentWayPoint.fov, takenPathPercent);

                m_cameraController.Camera.nearClipPlane = UnityEngine.Mathf.Lerp(
                    m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, takenPathPercent);
            }
            else
            {
                GoToNextWaypoint();
            }
        }
        else
        {
            GoToNextWaypoint();
        }
    }

    /// <summary>
    /// Splits the turn into a yaw about world up and a tilt about the camera's local x axis. Both
    /// use the same eased angular speed, scaled so they end together. Position, FOV and near plane
    /// then follow the progress of the larger turn. Here the vectors named forward are each
    /// rotation applied to Vector3.right, and those named up are applied to Vector3.forward.
    /// </summary>
    private void InterpolateRotation()
    {
        UnityEngine.Vector3 origCameraForward = m_lastWayPoint.rotation * UnityEngine.Vector3.right;
        UnityEngine.Vector3 destCameraForward = m_currentWayPoint.rotation * UnityEngine.Vector3.right;
        UnityEngine.Vector3 camCurrCameraForward = m_transform.right;

        UnityEngine.Vector3 origCameraUp = m_lastWayPoint.rotation * UnityEngine.Vector3.forward;
        UnityEngine.Vector3 destCameraUp = m_currentWayPoint.rotation * UnityEngine.Vector3.forward;
        UnityEngine.Vector3 camCurrCameraUp = m_transform.forward;

        // Project vectors in XZ plane
        UnityEngine.Vector3 projOrigCamForward = (new UnityEngine.Vector3(
            origCameraForward.x, 0, origCameraForward.z)).normalized;

        UnityEngine.Vector3 projDestCamForward = (new UnityEngine.Vector3(
            destCameraForward.x, 0, destCameraForward.z)).normalized;

        UnityEngine.Vector3 projCamCurrCamForward = (new UnityEngine.Vector3(
            camCurrCameraForward.x, 0, camCurrCameraForward.z)).normalized;

        // rotate up vectors so forward vectors are alligned
        float rotationDir = UnityEngine.Mathf.Sign(
            UnityEngine.Vector3.Cross(projOrigCamForward, projDestCamForward).y);

        // Yaw angles on the XZ plane: the total from start to target, what is left from the
        // current heading, and what is done since the start.
        float origCameraForwardToDestCameraForwardAngle = UnityEngine.Vector3.Angle(projOrigCamForward, projDestCamForward);

        float camCurrCameraYDelta = UnityEngine.Vector3.Angle(projCamCurrCamForward, projDestCamForward);
        float origCameraCurrCameraYDelta = UnityEngine.Vector3.Angle(projOrigCamForward, projCamCurrCamForward);

        // A vector is rotated by treating it as the pure quaternion (x, y, z, 0) and taking q
        // times v times the inverse of q. This turns the current and start up vectors by the yaw
        // that lines their heading up with the target's, so the angles left between up vectors
        // measure only the tilt.
        UnityEngine.Quaternion rotation = UnityEngine.Quaternion.FromToRotation(projCamCurrCamForward, projDestCamForward);

        UnityEngine.Quaternion localQuat = new UnityEngine.Quaternion(
            camCurrCameraUp.x, camCurrCameraUp.y, camCurrCameraUp.z, 0.0f);

        localQuat = rotation * localQuat * UnityEngine.Quaternion.Inverse(rotation);

        camCurrCameraUp = new UnityEngine.Vector3(localQuat.x, localQuat.y, localQuat.z);

        rotation = UnityEngine.Quaternion.FromToRotation(projOrigCamForward, projDestCamForward);

        localQuat = new UnityEngine.Quaternion(origCameraUp.x, origCameraUp.y, origCameraUp.z, 0.0f);

        localQuat = rotation * localQuat * UnityEngine.Quaternion.Inverse(rotation);

        origCameraUp = new UnityEngine.Vector3(localQuat.x, localQuat.y, localQuat.z);

        // The tilt direction is the sign of the start-to-target up rotation about the target's
        // forward vector.
        float upRotationDir = UnityEngine.Mathf.Sign(
            UnityEngine.Vector3.Dot(UnityEngine.Vector3.Cross(origCameraUp, destCameraUp), destCameraForward));

        float origCameraUpToDestCameraUpAngle = UnityEngine.Vector3.Angle(origCameraUp, destCameraUp);

        float camPosCameraUpToDestCameraUpAngle = UnityEngine.Vector3.Angle(camCurrCameraUp, destCameraUp);

        float origCameraUpToCamPosCameraUpAngle = UnityEngine.Vector3.Angle(origCameraUp, camCurrCameraUp);

        // Tilt speed eases once its remaining or completed angle is under a quarter of the smaller
        // total. Example: yaw 90 and tilt 30 give a 7.5-degree window.
        float absCameraYDelta = UnityEngine.Mathf.Abs(
            UnityEngine.Mathf.Min(origCameraForwardToDestCameraForwardAngle, origCameraUpToDestCameraUpAngle)) / 4.0f;

        float cameraUpToDestCameraUpDelta = UnityEngine.Mathf.Min(
            UnityEngine.Mathf.Abs(camPosCameraUpToDestCameraUpAngle), UnityEngine.Mathf.Abs(origCameraUpToCamPosCameraUpAngle));

        float cameraAngularSpeed = m_maxCameraAngularSpeed;

        if (cameraUpToDestCameraUpDelta <= absCameraYDelta)
            cameraAngularSpeed = UnityEngine.Mathf.Lerp(
                m_minCameraAngularSpeed, m_maxCameraAngularSpeed, cameraUpToDestCameraUpDelta / absCameraYDelta);

        float cameraYDelta = UnityEngine.Mathf.Min(
            UnityEngine.Mathf.Abs(camCurrCameraYDelta), UnityEngine.Mathf.Abs(origCameraCurrCameraYDelta));

        float cameraDestForwardAlignmentSpeed = m_maxCameraAngularSpeed;

        if (cameraYDelta < m_slowDownAngularDelta)
            cameraDestForwardAlignmentSpeed = UnityEngine.Mathf.Lerp(
                m_minCameraAngularSpeed, m_maxCameraAngularSpeed, cameraYDelta / m_slowDownAngularDelta);

        // The slower of the tilt and yaw easings sets the speed for both axes.
        float finalAngularSpeed = UnityEngine.Mathf.Min(cameraAngularSpeed, cameraDestForwardAlignmentSpeed);

        float deltaTime = m_useCustomFrameRate ? m_customTimeStep : UnityEngine.Time.smoothDeltaTime;

        float xRotationAngle = finalAngularSpeed * deltaTime;
        float yRotationAngle = finalAngularSpeed * deltaTime;

        // Scales the smaller turn by the ratio of totals so both finish together. Example: yaw 90,
        // tilt 30, speed 20 and a 0.05 s step give 1 degree of yaw and a third of a degree of tilt
        // per frame, 90 frames each.
        if (origCameraUpToDestCameraUpAngle > origCameraForwardToDestCameraForwardAngle)
            yRotationAngle *= UnityEngine.Mathf.Abs(origCameraForwardToDestCameraForwardAngle / origCameraUpToDestCameraUpAngle);
        else
            xRotationAngle *= UnityEngine.Mathf.Abs(origCameraUpToDestCameraUpAngle / origCameraForwardToDestCameraForwardAngle);

        bool rotatedX = false;
        bool rotatedY = false;

        // Each axis turns only while more than one step remains on it. When neither does, the
        // segment counts as done and snaps to the waypoint.
        if (UnityEngine.Mathf.Abs(camCurrCameraYDelta) > yRotationAngle)
        {
            m_transform.Rotate(UnityEngine.Vector3.up, rotationDir * yRotationAngle, UnityEngine.Space.World);
            rotatedY = true;
        }

        if (UnityEngine.Mathf.Abs(camPosCameraUpToDestCameraUpAngle) > xRotationAngle)
        {
            m_transform.Rotate(UnityEngine.Vector3.right, upRotationDir * xRotationAngle, UnityEngine.Space.Self);
            rotatedX = true;
        }

        if (rotatedX || rotatedY)
        {
            // Progress is the share already covered of whichever total turn is larger.
            float takenPathPercent = 0.0f;

            if (origCameraUpToDestCameraUpAngle > origCameraForwardToDestCameraForwardAngle)
            {
                takenPathPercent = 1.0f - UnityEngine.Mathf.Abs(camPosCameraUpToDestCameraUpAngle / origCameraUpToDestCameraUpAngle);
            }
            else
            {
                takenPathPercent = 1.0f - UnityEngine.Mathf.Abs(camCurrCameraYDelta / origCameraForwardToDestCameraForwardAngle);
            }

            m_transform.position = UnityEngine.Vector3.Lerp(
                m_lastWayPoint.position, m_currentWayPoint.position, takenPathPercent);

            m_cameraController.HorizontalFov = UnityEngine.Mathf.Lerp(
                m_lastWayPoint.fov, m_currentWayPoint.fov, takenPathPercent);

            m_cameraController.Camera.nearClipPlane = UnityEngine.Mathf.Lerp(
                m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, takenPathPercent);
        }
        else
        {
            GoToNextWaypoint();
        }
    }

    /// <summary>
    /// Steps the FOV toward the target by speed times time, then derives position, rotation and
    /// near plane from the FOV's share of the segment. Example with speed 5 and a 0.02 s step: 0.1
    /// degree per frame, and going from 20 to 40 while at 30 gives progress 0.5.
    /// </summary>
    private void InterpolateFov()
    {
        float deltaFov = m_currentWayPoint.fov - m_cameraController.HorizontalFov;

        float deltaTime = m_useCustomFrameRate ? m_customTimeStep : UnityEngine.Time.smoothDeltaTime;

        float delta = UnityEngine.Mathf.Sign(deltaFov) * m_cameraFovInterpolationSpeed * deltaTime;

        // A step that would reach or pass the target is left to GoToNextWaypoint, which sets the
        // exact value.
        if (UnityEngine.Mathf.Abs(deltaFov) > UnityEngine.Mathf.Abs(delta))
        {
            m_cameraController.HorizontalFov += delta;
            float takenPathPercent = UnityEngine.Mathf.Abs(
                (m_cameraController.HorizontalFov - m_lastWayPoint.fov) / (m_currentWayPoint.fov - m_lastWayPoint.fov));

            m_transform.position = UnityEngine.Vector3.Lerp(
                m_lastWayPoint.position, m_currentWayPoint.position, takenPathPercent);

            m_transform.rotation = UnityEngine.Quaternion.Slerp(
                m_lastWayPoint.rotation, m_currentWayPoint.rotation, takenPathPercent);

            m_cameraController.HorizontalFov = UnityEngine.Mathf.Lerp(
                m_lastWayPoint.fov, m_currentWayPoint.fov, takenPathPercent);

            m_cameraController.Camera.nearClipPlane = UnityEngine.Mathf.Lerp(
                m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, takenPathPercent);
        }
        else
        {
            GoToNextWaypoint();
        }
    }

    /// <summary>
    /// Same scheme as InterpolateFov, but driven by the near clip plane at
    /// m_cameraNearInterpolationSpeed per second.
    /// </summary>
    private void InterpolateNearClipPlane()
    {
        float deltaNearClipPlane = (m_currentWayPoint.nearClipPlane - m_cameraController.Camera.nearClipPlane);

        float deltaTime = m_useCustomFrameRate ? m_customTimeStep : UnityEngine.Time.smoothDeltaTime;

        float delta = UnityEngine.Mathf.Sign(deltaNearClipPlane) * m_cameraNearInterpolationSpeed * deltaTime;

        if (UnityEngine.Mathf.Abs(deltaNearClipPlane) > UnityEngine.Mathf.Abs(delta))
        {
            m_cameraController.Camera.nearClipPlane += delta;
            float takenPathPercent = UnityEngine.Mathf.Abs(
                (m_cameraController.Camera.nearClipPlane - m_lastWayPoint.nearClipPlane) /
                (m_currentWayPoint.nearClipPlane - m_lastWayPoint.nearClipPlane));

            m_transform.position = UnityEngine.Vector3.Lerp(
                m_lastWayPoint.position, m_currentWayPoint.position, takenPathPercent);

            m_transform.rotation = UnityEngine.Quaternion.Slerp(
                m_lastWayPoint.rotation, m_currentWayPoint.rotation, takenPathPercent);

            m_cameraController.HorizontalFov = UnityEngine.Mathf.Lerp(
                m_lastWayPoint.fov, m_currentWayPoint.fov, takenPathPercent);
        }
        else
        {
            GoToNextWaypoint();
        }
    }

    /// <summary>
    /// Snaps the camera exactly onto the reached waypoint, makes it the new segment start and asks
    /// the controller for the next one.
    /// </summary>
    public void GoToNextWaypoint()
    {
        Logger.Log("Go to next waypoint\n", null);

        //last updated waypoint values
        m_transform.position = m_currentWayPoint.position;
        m_transform.rotation = m_currentWayPoint.rotation;
        m_cameraController.HorizontalFov = m_currentWayPoint.fov;
        m_cameraController.Camera.nearClipPlane = m_currentWayPoint.nearClipPlane;

        m_lastWayPoint = m_currentWayPoint;
        m_currentWayPoint = m_animatedCameraController.GetNextCamera();

        // At the end of the sequence the current waypoint stays null, so later frames do nothing.
        // The callbacks are told true and selection returns to waypoint 0 for the next run. When
        // reached from Update, the callbacks also get false on the same frame.
        if (m_currentWayPoint == null)
        {
            if (m_onFrameCompletedCallback != null)
            {
                m_onFrameCompletedCallback(true);
            }

            m_animatedCameraController.Selected = m_animatedCameraController.GetAnimWayPoint(0);
            return;
        }

        InitInterpolationMode();
    }

    /// <summary>
    /// Marks the target as selected and picks the interpolation with the largest score. The scores
    /// are: distance in units, rotation angle over 90, FOV change over 90, and near-plane change
    /// over 4. Example: moving 2 units while turning 90 degrees scores 2 and 1, so position drives.
    /// Ties keep the earlier mode, and all zeros leave POSITION.
    /// </summary>
    private void InitInterpolationMode()
    {
        m_animatedCameraController.Selected = m_currentWayPoint;

        float dstDistScalingFactor = 1.0f;
        float angleScalingFactor = 90.0f;

        int numOfInterpolationMethods = 4; //see the InterpolationMode enum

        float rotationAngle = UnityEngine.Quaternion.Angle(m_transform.rotation, m_currentWayPoint.rotation);

        if (rotationAngle > 180.0f)
        {
            rotationAngle = 360.0f - rotationAngle;
        }

        float[] interpolationValues =
        {
            (m_transform.position - m_currentWayPoint.position).magnitude / dstDistScalingFactor,
            rotationAngle / angleScalingFactor,
            UnityEngine.Mathf.Abs((m_cameraController.HorizontalFov - m_currentWayPoint.fov) / angleScalingFactor),
            UnityEngine.Mathf.Abs((m_cameraController.Camera.nearClipPlane - m_currentWayPoint.nearClipPlane) / (4 * dstDistScalingFactor)),
        };

        float maxValue = 0.0f;

        m_interpolationMode = InterpolationMode.POSITION;

        for (int i = 0; i < numOfInterpolationMethods; i++)
        {
            float val = interpolationValues[i];

            if (val > maxValue)
            {
                maxValue = val;
                m_interpolationMode = (InterpolationMode)i;
            }
        }
    }

    /// <summary>
    /// Callbacks get false after every frame, including frames after the sequence has ended.
    /// </summary>
    protected override void Update()
    {
        GoToNextFrame();

        if (m_onFrameCompletedCallback != null)
        {
            m_onFrameCompletedCallback(false);
        }
    }

    /// <summary>
    /// Public so a frame can be stepped by hand. It returns at once when there is no target
    /// waypoint.
    /// </summary>
    public void GoToNextFrame()
    {
        if (m_currentWayPoint == null)
        {
            return;
        }

        switch (m_interpolationMode)
        {
            case InterpolationMode.POSITION:
                InterpolatePosition();
                break;

            case InterpolationMode.ROTATION:
                InterpolateRotation();
                break;

            case InterpolationMode.FOV:
                InterpolateFov();
                break;

            case InterpolationMode.NEAR_CLIP_PLANE:
                InterpolateNearClipPlane();
                break;
        }
    }
}
