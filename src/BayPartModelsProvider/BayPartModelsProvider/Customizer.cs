/*
 * Finds a mesh's front material and its back-and-sides material, then sets textures and colors on
 * them. InitMaterials must run first; until both materials are found, the setters log an error and
 * change nothing.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class Customizer : MonoBehaviour
{
	private Material _front;
	private Material _backAndSides;

    public void InitMaterials()
    {
	    // Once both materials are set, another call only warns and keeps them.
	    if (_front != null && _backAndSides != null)
	    {
		    Logger.LogWarning("Materials are already init on bay part customizer! ", null);
		    return;
	    }
	    
	    var customizable = GetComponent<MeshRenderer>();
	    if (customizable.sharedMaterials.Length != 2)
	    {
		    Logger.LogError("Invalid material setup for bay part customizer, materials count is " + customizable.sharedMaterials.Length, this);
		    return;
	    }

	    // A material whose lowercased name contains "front" becomes _front and the other becomes
	    // _backAndSides. For example, "Front" and "Sides" split cleanly, but "FrontA" and "FrontB"
	    // leave _backAndSides null and log the error below.
	    foreach (var material in customizable.materials)
	    {
		    if (material.name.ToLower().Contains("front"))
		    {
			    _front = material;
		    }
		    else
		    {
			    _backAndSides = material;
		    }
	    }

	    if (_front == null || _backAndSides == null)
	    {
		    Logger.LogError("Could not assign materials for bay part customizer!", this);
	    }
    }

    public void SetTextureStretched(Texture2D texture)
    {
	    if (_front == null)
	    {
		    Logger.LogError("No front material found to set texture to!", null);
		    return;
	    }
	    _front.mainTexture = texture;
    }

    public void SetTextureRepeated(Texture2D texture)
    {
	    if (_front == null || _backAndSides == null)
	    {
		    Logger.LogError("A material is missing on bay part customizer!", null);
		    return;
	    }
	    
	    _front.mainTexture = texture;
	    // Both materials get the object's local scale and _Repeat set to 1. SetTextureStretched
	    // sets neither, so values from an earlier repeated call stay on _front.
	    _front.SetVector("_Scale", transform.localScale);
	    _front.SetFloat("_Repeat", 1);

	    _backAndSides.mainTexture = texture;
	    _backAndSides.SetVector("_Scale", transform.localScale);
	    _backAndSides.SetFloat("_Repeat", 1);
    }

    public void SetColor(Color color)
    {
	    if (_front == null || _backAndSides == null)
	    {
		    Logger.LogError("A material is missing on bay part customizer!", null);
		    return;
	    }
	    
	    _front.color = color;
	    _backAndSides.color = color;
    }
}
