/*
 * Gives a component lazy access to the Node found above it in the hierarchy and to that node's
 * Transform. Both getters and Start fill the cache through InitNode on first need, and the Node
 * setter keeps the cached Transform in step with an assigned non-null node.
 */
using UnityEngine;

public class NodeReferrer : LayerVisibility
{
    private Node m_node;
    private Transform m_nodeTransform;

    public Node Node
    {
        get
        {
            if (m_node == null) 
            {
                InitNode();
            }
            return m_node; 
        }
        set 
        { 
            m_node = value;
            if (m_node != null)
            {
                m_nodeTransform = m_node.Transform;
            }
        }
    }
    public bool IsNodeNull()
    {
        return (m_node == null);
    }

    public Transform NodeTransform
    {
        get
        {
            if (m_nodeTransform == null) 
            {
                InitNode();
            }
            return m_nodeTransform;
        }
    }

    /// <summary>
    /// Looks up the parent node from this object's Transform; returns false and leaves the cache as
    /// it was when no node is found.
    /// </summary>
    protected virtual bool InitNode()
    {
        var selfTransform = GetComponent<Transform>();
        if (selfTransform == null) return false;
        
        m_node = Node.FindParentNode(selfTransform);
        
        if (m_node != null)
        {
            m_nodeTransform = m_node.Transform;
            return true;
        }
        return false;
    }

    public virtual void Start()
    {
        if (m_node == null)
        {
            InitNode();
        }
    }
}
