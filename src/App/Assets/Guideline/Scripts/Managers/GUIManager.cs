/*
 * Keeps one GUIManager reachable through GetInstance: Awake registers the first instance and logs
 * and destroys any later one, and OnDestroy clears the slot only when it holds this instance.
 */
using UnityEngine;

/// <summary>
/// Holds the user interface of the editor.
/// </summary>
[AddComponentMenu("Guideline3d/Managers/GUI manager")]
public class GUIManager : MonoBehaviour
{
    private static GUIManager m_instance;

    public static GUIManager GetInstance()
    {
        return m_instance;
    }

    protected void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("GUI manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }
}
