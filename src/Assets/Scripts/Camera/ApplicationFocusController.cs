/*
 * Drops the target frame rate to an idle value after m_idleDelay seconds without input or while
 * the application is unfocused, and restores the active rate on input, on regaining focus or when
 * Refresh is called. Timing uses real time, so it ignores time scale.
 */
using UnityEngine;

/// <summary>
/// Lowers the frame rate while the application is idle or unfocused;
/// Refresh() brings it back to full rate for a while (e.g. while the camera moves).
/// </summary>
public class ApplicationFocusController : MonoBehaviour
{
    private static ApplicationFocusController m_instance;

    public int m_activeFrameRate = 60;
    public int m_idleFrameRate = 10;
    public float m_idleDelay = 2.0f;

    private float m_lastRefreshTime;
    private bool m_hasFocus = true;

    public static ApplicationFocusController GetInstance()
    {
        if (m_instance == null)
        {
            // AddComponent runs Awake at once, which registers the new component as the instance.
            m_instance = new GameObject("ApplicationFocusController").AddComponent<ApplicationFocusController>();
        }
        return m_instance;
    }

    private void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Logger.LogError("Application focus controller must be a singleton!\n");
            // Only the duplicate component is destroyed; its GameObject stays.
            Destroy(this);
            return;
        }
        m_instance = this;
        Refresh();
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        m_hasFocus = hasFocus;
        if (hasFocus)
            Refresh();
    }

    public void Refresh()
    {
        m_lastRefreshTime = Time.realtimeSinceStartup;
        Application.targetFrameRate = m_activeFrameRate;
    }

    private void Update()
    {
        if (Input.anyKey || Mathf.Abs(Input.GetAxis("Mouse X")) > Mathf.Epsilon || Mathf.Abs(Input.GetAxis("Mouse Y")) > Mathf.Epsilon)
        {
            Refresh();
            return;
        }

        // With the last refresh at 10 s and a 2 s delay, the rate drops to m_idleFrameRate on the
        // first frame after 12 s.
        if (!m_hasFocus || Time.realtimeSinceStartup - m_lastRefreshTime > m_idleDelay)
        {
            Application.targetFrameRate = m_idleFrameRate;
        }
    }
}
