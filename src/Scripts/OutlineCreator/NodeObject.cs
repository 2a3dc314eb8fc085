/*
 * Keeps a node visual's active flag in step with its Renderer, which is looked up once and cached,
 * and passes visibility changes to the layer handling. Subclasses override the axis set-up hook
 * and SetVisibility to add their own behaviour.
 */
using UnityEngine;

/// <summary>
/// Component of a node's visual (pickable, collider): owned by the node for visibility, bounds and picking.
/// </summary>
public class NodeObject : NodeReferrer
{
    private bool m_isActive = true;
    private Renderer m_renderer;

    public virtual bool IsActive
    {
        get { return m_isActive; }
        set
        {
            m_isActive = value;
            if (Renderer != null)
            {
                Renderer.enabled = value;
            }
        }
    }

    public Renderer Renderer
    {
        get
        {
            // If the object has no Renderer, the cache stays null, so every access calls
            // GetComponent again.
            if (m_renderer == null)
            {
                m_renderer = GetComponent<Renderer>();
            }
            return m_renderer;
        }
    }

    public void Render(bool render)
    {
        // Unlike IsActive, this changes only the Renderer and leaves m_isActive unchanged.
        if (Renderer != null)
        {
            Renderer.enabled = render;
        }
    }

    public virtual void OnSetUpAxis()
    {
    }

    public virtual void SetVisibility(bool isRaycastVisible, bool isVisible)
    {
        SetLayerVisibility(isRaycastVisible, isVisible);
    }
}
