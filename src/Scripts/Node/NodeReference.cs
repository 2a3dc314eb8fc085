/*
 * Keeps a node together with its numeric id, so the node can be looked up again through
 * SceneManager when the cached object is missing or about to be destroyed.
 */
using System;

[Serializable]
public class NodeReference
{
    private Node m_node;
    private int m_nodeId;

    public Node Node
    {
        get
        {
            if (m_node != null)
            {
                // A node being destroyed is replaced by whatever SceneManager now returns for the
                // same id, which may be null.
                if (m_node.IsAboutToBeDestroyed)
                {
                    m_node = SceneManager.GetInstance().GetNode(m_node.m_id);
                }
                if (m_node != null && m_nodeId != m_node.m_id)
                {
                    m_nodeId = m_node.m_id;
                }
                return m_node;
            }
            else
            {
                // With no cached node, the stored id is resolved again on each read until a node
                // is found.
                m_node = SceneManager.GetInstance().GetNode(m_nodeId);
                if (m_node != null)
                {
                    m_nodeId = m_node.m_id;
                }
                return m_node;
            }
        }
    }

    public NodeReference(Node node)
    {
        m_node = node;
        m_nodeId = node.m_id;
    }


    /// <summary>
    /// Returns the stored id, which is updated only when Node is read.
    /// </summary>
    public override string ToString()
    {
        return m_nodeId.ToString();
    }
}
