/*
 * Extends CameraController with an ordered, editable list of camera waypoints and one selected
 * waypoint. Index getters return null instead of throwing when the index is out of range. Edits
 * check their indices first and log an error when they refuse. Removing the selected waypoint also
 * clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera controller holding an ordered list of animation waypoints
/// played by AnimCameraMode
/// </summary>
public class AnimatedCameraController : CameraController
{
    protected List<CameraWayPoint> m_animWayPoints = new List<CameraWayPoint>();
    private CameraWayPoint m_selected;

    /// <summary>
    /// Any waypoint or null can be assigned here, even one that is not in the list. In that case
    /// GetNextCamera returns null.
    /// </summary>
    public CameraWayPoint Selected
    {
        get
        {
            return m_selected;
        }
        set
        {
            m_selected = value;
        }
    }

    /// <summary>
    /// Returns the list itself, not a copy, so edits made through it bypass the index checks below.
    /// </summary>
    public List<CameraWayPoint> GetAnimWaypoints()
    {
        return m_animWayPoints;
    }

    public CameraWayPoint GetAnimWayPoint(int index)
    {
        if (index < 0 || index >= m_animWayPoints.Count)
            return null;

        return m_animWayPoints[index];
    }

    public int GetAnimWayPointIndex(CameraWayPoint wayPoint)
    {
        return m_animWayPoints.IndexOf(wayPoint);
    }

    // waypoint following the selected one, null after the last one
    public CameraWayPoint GetNextCamera()
    {
        int index = GetAnimWayPointIndex(m_selected);
        if (index < 0)
            return null;

        return GetAnimWayPoint(index + 1);
    }

    /// <summary>
    /// index may equal Count, which appends. For example, with 3 waypoints the accepted indices are
    /// 0 to 3.
    /// </summary>
    public bool AddAnimWayPoint(string name, Vector3 position, Quaternion rotation, float fov, float nearClipPlane, int index)
    {
        if (index < 0 || index > m_animWayPoints.Count)
        {
            Logger.LogError("Unable to add camera waypoint at index : " + index + "\n");
            return false;
        }

        m_animWayPoints.Insert(index, new CameraWayPoint(name, position, rotation, fov, nearClipPlane));
        return true;
    }

    public bool RemoveAnimWaypoint(int index)
    {
        CameraWayPoint wayPoint = GetAnimWayPoint(index);
        if (wayPoint == null)
        {
            Logger.LogError("Unable to remove camera waypoint at index : " + index + "\n");
            return false;
        }

        m_animWayPoints.RemoveAt(index);

        if (m_selected == wayPoint)
            m_selected = null;

        return true;
    }

    // moves the waypoint at srcIndex before the waypoint at dstIndex (dstIndex == count moves it to the end)
    public void MoveAnimWayPointInList(int srcIndex, int dstIndex)
    {
        if (srcIndex < 0 || srcIndex >= m_animWayPoints.Count || dstIndex < 0 || dstIndex > m_animWayPoints.Count)
        {
            Logger.LogError("Unable to move camera waypoint from " + srcIndex + " to " + dstIndex + "\n");
            return;
        }

        CameraWayPoint wayPoint = m_animWayPoints[srcIndex];
        m_animWayPoints.RemoveAt(srcIndex);

        // Removing the source shifts later entries down by one, so a destination after the source
        // must drop by one too. Example: with A,B,C,D, moving 0 to 3 removes A, dstIndex becomes
        // 2, and the result is B,C,A,D, with A just before D.
        if (dstIndex > srcIndex)
            dstIndex--;

        m_animWayPoints.Insert(dstIndex, wayPoint);
    }

    public void SetAnimWayPointName(CameraWayPoint wayPoint, string name)
    {
        if (wayPoint == null)
            return;

        wayPoint.name = name;
    }
}
