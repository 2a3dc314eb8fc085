/*
 * Counts references to a texture along with its mean color and contour; the count starts at one,
 * and when RemoveReference brings it to zero the texture is destroyed through Unity if marked
 * destroyable.
 */
using System.Collections.Generic;
using UnityEngine;


public class Texture2DResource
{
    public Texture2D texture;
    public Color meanColor;
    public bool destroyable;
    public List<Vector2> contour;
    
    private int m_referencesCount;

    public Texture2DResource(Texture2D texture, Color meanColor, bool destroyable, List<Vector2> contour)
    {
        this.texture = texture;
        this.meanColor = meanColor;
        this.destroyable = destroyable;
        this.contour = contour;
        // The creator holds the first reference, so one RemoveReference without any AddReference
        // destroys the resource.
        m_referencesCount = 1;
    }

    public void AddReference()
    {
        m_referencesCount++;
    }
    
    public void RemoveReference() // Currently not thread-safe!
    {
        // At zero the count stays at zero and only an error is logged.
        if (m_referencesCount > 0)
        {
            m_referencesCount--;
            if (m_referencesCount == 0) 
                Destroy();
        }
        else
        {
            Logger.LogError("Trying to remove reference to an already destroyed resource!\n", null);
        }        
    }

    public int GetReferencesCount()
    {
        return m_referencesCount;
    }
    
    private void Destroy()
    {
        if (destroyable && texture != null) 
            Object.Destroy(texture);
    }
    
}
