/*
 * Keeps one UI mode active at a time. SetCurrentMode finds the mode component of the requested
 * type under this object, or creates it. It then disables the previous mode and enables the new
 * one.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// Switches the current mode of the user interface.
/// </summary>
public abstract class UIModeManager : MonoBehaviour
{
    protected UIMode m_currentUiMode;

    [Inject]
    private DiContainer m_container;

    protected virtual void Start()
    {
        // Resolving here makes the container build its single NextVariantInspectorPanelDisplayer
        // when the manager starts. The result is not kept, and the call is skipped when nothing
        // was injected.
        m_container?.Resolve<NextVariantInspectorPanelDisplayer>();
    }

    public virtual void SetCurrentMode<T>() where T : UIMode
    {
        // Inactive children are searched too, so a mode that was disabled earlier is reused rather
        // than created a second time.
        T uiMode = GetComponentInChildren<T>(true);
        if (uiMode == null)
        {
            GameObject uiModeObject = new GameObject(typeof(T).Name);
            uiModeObject.transform.SetParent(transform, false);
            uiMode = m_container != null ? m_container.InstantiateComponent<T>(uiModeObject) : uiModeObject.AddComponent<T>();
        }

        if (m_currentUiMode != null)
        {
            m_currentUiMode.Disable();
        }
        m_currentUiMode = uiMode;
        m_currentUiMode.Enable();
    }
}
