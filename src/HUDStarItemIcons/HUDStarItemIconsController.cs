using System.Collections.Generic;
using LORREDOR.Displayer.Scene.Document.DocumentStarItemIcons;
using UnityEngine;

/// <summary>
/// Star icons shown over the items marked as new ("starified").
/// </summary>
public class HUDStarItemIconsController : MonoBehaviour
{
    private static HUDStarItemIconsController s_instance;

    /// <summary>
    /// One icon per item reference.
    /// </summary>
    private readonly Dictionary<Item, StarItemIcon> m_icons = new Dictionary<Item, StarItemIcon>();

    public static HUDStarItemIconsController Instance
    {
        get
        {
            // Created on first access. AddComponent runs Awake, which registers the instance.
            if (s_instance == null)
            {
                s_instance = new GameObject("ItemIconsController").AddComponent<HUDStarItemIconsController>();
            }
            return s_instance;
        }
    }

    private void Awake()
    {
        // A second controller removes only its own component, and the first one stays the
        // instance.
        if (s_instance != null && s_instance != this)
        {
            Logger.LogError("Star item icons controller must be a singleton!\n");
            Destroy(this);
            return;
        }
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    public bool IsNodeStarified(Item item)
    {
        return item != null && m_icons.ContainsKey(item);
    }

    public void StarifyNode(Item item)
    {
        // Null and already starred items are ignored, so starring twice keeps a single icon.
        if (item == null || m_icons.ContainsKey(item))
        {
            return;
        }
        m_icons.Add(item, new StarItemIcon { parentId = item.m_id });
    }

    public void UnstarifyNode(Item item)
    {
        if (item != null)
        {
            m_icons.Remove(item);
        }
    }
}
